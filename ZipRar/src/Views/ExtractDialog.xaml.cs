using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using ZipRar.Core;

namespace ZipRar.Views;

/// <summary>Where to extract and what to do with existing files; the choices are saved to Settings.</summary>
public partial class ExtractDialog : Window
{
    private readonly RadioButton[] _modes;

    public ExtractDialog(string archivePath)
    {
        InitializeComponent();
        // In the order of OverwriteMode.
        _modes = [Rename, Overwrite, Skip];
        _modes[(int)App.Settings.Overwrite].IsChecked = true;
        OpenAfter.IsChecked = App.Settings.OpenAfterExtract;
        Destination.Text = ArchiveNaming.DefaultExtractFolder(archivePath);
    }

    public string Folder => Destination.Text;

    private void OnBrowse(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFolderDialog { Title = Title };
        if (dialog.ShowDialog(this) == true)
            Destination.Text = dialog.FolderName;
    }

    private void OnOk(object sender, RoutedEventArgs e)
    {
        App.Settings.Overwrite = (OverwriteMode)Array.FindIndex(_modes, m => m.IsChecked == true);
        App.Settings.OpenAfterExtract = OpenAfter.IsChecked == true;
        DialogResult = true;
    }
}
