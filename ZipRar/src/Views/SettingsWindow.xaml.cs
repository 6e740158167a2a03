using System.Windows;
using ZipRar.Localization;
using ZipRar.Services;
using ZipRar.ViewModels;

namespace ZipRar.Views;

/// <summary>Language, the Explorer menu and updates; App saves the settings on exit.</summary>
public partial class SettingsWindow : Window
{
    private readonly MainViewModel _viewModel;

    public SettingsWindow(MainViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        ExplorerBox.IsChecked = ShellIntegration.IsInstalled;
        AutoUpdateBox.IsChecked = App.Settings.AutoUpdate;
    }

    private void OnLanguage(object sender, RoutedEventArgs e) =>
        Loc.I.Language = App.Settings.Language = Loc.I.Language == "vi" ? "en" : "vi";

    private void OnExplorer(object sender, RoutedEventArgs e)
    {
        var shell = new ShellIntegration(Environment.ProcessPath!);
        if (ExplorerBox.IsChecked == true)
            shell.Install();
        else
            shell.Uninstall();
    }

    private void OnAutoUpdate(object sender, RoutedEventArgs e) => App.Settings.AutoUpdate = AutoUpdateBox.IsChecked == true;

    private async void OnCheckNow(object sender, RoutedEventArgs e)
    {
        CheckStatus.Text = Loc.T("Checking");
        CheckStatus.Text = await _viewModel.CheckForUpdatesAsync();
    }
}
