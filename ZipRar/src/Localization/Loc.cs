using System.ComponentModel;
using System.Windows.Data;

namespace ZipRar.Localization
{
    /// <summary>
    /// Holds every localised string and tells the UI when the language changes.
    /// Views bind to the indexer, so switching language updates them live.
    /// </summary>
    public sealed class Loc : INotifyPropertyChanged
    {
        public static Loc I { get; } = new Loc();

        private string _language = "vi";

        public event PropertyChangedEventHandler? PropertyChanged;

        public string Language
        {
            get => _language;
            set
            {
                if (_language == value)
                {
                    return;
                }

                _language = value;
                // The indexer changed: refresh every localised binding at once.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Binding.IndexerName));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Language)));
            }
        }

        public string this[string key] =>
            Strings.All.TryGetValue(key, out var pair)
                ? (_language == "vi" ? pair.Vi : pair.En)
                : key;

        public static string T(string key) => I[key];

        public static string T(string key, params object[] args) => string.Format(I[key], args);
    }
}
