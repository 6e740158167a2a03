/*
 * The one dialog for every message, list and two-way question: a text, an optional list of
 * items, and one or two buttons.
 */
using System.Windows;
using ZipRar.Localization;

namespace ZipRar.Views;

public partial class MessageDialog : Window
{
    private MessageDialog(Window? owner, string title, string text, IEnumerable<string>? items, string yes, string? no)
    {
        InitializeComponent();
        // A window that was never shown cannot own a dialog.
        Owner = owner is { IsVisible: true } ? owner : null;
        Title = title;
        Message.Text = text;
        if (items != null)
        {
            Items.ItemsSource = items;
            Items.Visibility = Visibility.Visible;
        }
        Yes.Content = yes;
        No.Content = no;
        No.Visibility = no == null ? Visibility.Collapsed : Visibility.Visible;
    }

    public static void Show(Window? owner, string title, string text, IEnumerable<string>? items = null) =>
        new MessageDialog(owner, title, text, items, Loc.T("OK"), null).ShowDialog();

    /// <summary>True when the first choice was taken.</summary>
    public static bool Ask(Window? owner, string title, string text, string yes, string no) =>
        new MessageDialog(owner, title, text, null, yes, no).ShowDialog() == true;

    private void OnYes(object sender, RoutedEventArgs e) => DialogResult = true;
}
