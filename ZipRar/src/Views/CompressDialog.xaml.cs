using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using ZipRar.Core;
using ZipRar.Localization;

namespace ZipRar.Views;

/// <summary>
/// Target, format, level and password for a new archive. Level and password apply to ZIP only;
/// the chosen format and level are saved to Settings.
/// </summary>
public partial class CompressDialog : Window
{
    private readonly string _stem;
    private string _extension = "";

    public CompressDialog(IReadOnlyList<string> inputs)
    {
        InitializeComponent();
        _stem = ArchiveNaming.DefaultStem(inputs);
        ItemsText.Text = Loc.T("CompressItems", inputs.Count);
        FormatBox.SelectedIndex = (int)App.Settings.Format;
        LevelBox.SelectedIndex = (int)App.Settings.Preset;
    }

    public string Target => Path.GetFullPath(Output.Text);
    public CreateFormat Format => (CreateFormat)FormatBox.SelectedIndex;
    public CompressionPreset Preset => (CompressionPreset)LevelBox.SelectedIndex;
    public string? Password => Format == CreateFormat.Zip && PasswordBox.Password.Length > 0 ? PasswordBox.Password : null;

    public static string Extension(CreateFormat format) => format switch
    {
        CreateFormat.SevenZip => ".7z",
        CreateFormat.Tar => ".tar",
        _ => ".zip",
    };

    /// <summary>True when the path is free or the user agrees to replace the file there.</summary>
    public static bool ConfirmReplace(Window? owner, string path) =>
        !File.Exists(path)
        || MessageDialog.Ask(owner, Loc.T("OverwriteTitle"), Loc.T("OverwriteText") + "\n" + path, Loc.T("Replace"), Loc.T("Cancel"));

    // The name follows the format: the old extension gives way to the new one.
    private void OnFormatChanged(object sender, SelectionChangedEventArgs e)
    {
        var stem = Output.Text.Length == 0 ? _stem
            : Output.Text.EndsWith(_extension, StringComparison.OrdinalIgnoreCase) ? Output.Text[..^_extension.Length] : Output.Text;
        _extension = Extension(Format);
        Output.Text = stem + _extension;
        ZipOnly.IsEnabled = Format == CreateFormat.Zip;
    }

    private void OnPasswordChanged(object sender, RoutedEventArgs e) =>
        AccentHint.Visibility = PasswordBox.Password.Any(c => c > 127) ? Visibility.Visible : Visibility.Collapsed;

    private void OnBrowse(object sender, RoutedEventArgs e)
    {
        var dialog = new SaveFileDialog
        {
            FileName = Path.GetFileName(Output.Text),
            InitialDirectory = Path.GetDirectoryName(Target),
            Filter = $"*{_extension}|*{_extension}",
            OverwritePrompt = false,
        };
        if (dialog.ShowDialog(this) == true)
            Output.Text = dialog.FileName;
    }

    private void OnOk(object sender, RoutedEventArgs e)
    {
        if (PasswordBox.Password != ConfirmBox.Password && Format == CreateFormat.Zip)
        {
            MessageDialog.Show(this, Loc.T("CompressTitle"), Loc.T("PasswordMismatch"));
            return;
        }
        if (!ConfirmReplace(this, Target))
            return;
        App.Settings.Format = Format;
        App.Settings.Preset = Preset;
        DialogResult = true;
    }
}
