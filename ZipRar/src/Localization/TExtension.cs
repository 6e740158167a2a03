/*
 * Lets XAML write a localized key as a one-way binding to Loc, so the text refreshes whenever the
 * language changes.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace ZipRar.Localization
{
    /// <summary>Resolves a key from <see cref="Loc"/>: <c>{loc:T Compress}</c>.</summary>
    [MarkupExtensionReturnType(typeof(string))]
    public sealed class TExtension : MarkupExtension
    {
        public TExtension(string key) => Key = key;

        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The path "[Key]" binds to Loc's string indexer, so it updates when Loc announces an
            // indexer change.
            var binding = new Binding($"[{Key}]")
            {
                Source = Loc.I,
                Mode = BindingMode.OneWay
            };
            return binding.ProvideValue(serviceProvider);
        }
    }
}
