using System.Windows;
using ZipRar.Localization;

namespace ZipRar.Views;

/// <summary>Asks for an archive's password; after a wrong one the prompt says so.</summary>
public partial class PasswordDialog : Window
{
    private PasswordDialog() => InitializeComponent();

    /// <summary>The password entered, or null when the dialog was cancelled.</summary>
    public static string? Ask(Window? owner, bool wrong)
    {
        var dialog = new PasswordDialog { Owner = owner };
        dialog.Prompt.Text = Loc.T(wrong ? "PasswordWrong" : "PasswordPrompt");
        if (dialog.ShowDialog() != true)
            return null;
        return dialog.ShowBox.IsChecked == true ? dialog.Shown.Text : dialog.Hidden.Password;
    }

    private void OnShow(object sender, RoutedEventArgs e)
    {
        var show = ShowBox.IsChecked == true;
        if (show)
            Shown.Text = Hidden.Password;
        else
            Hidden.Password = Shown.Text;
        Shown.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        Hidden.Visibility = show ? Visibility.Collapsed : Visibility.Visible;
    }

    private void OnOk(object sender, RoutedEventArgs e) => DialogResult = true;
}
