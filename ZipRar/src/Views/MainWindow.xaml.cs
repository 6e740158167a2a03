using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZipRar.ViewModels;

namespace ZipRar.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        DataContext = ViewModel;
    }

    public MainViewModel ViewModel { get; } = new();

    /// <summary>For a command-line task: only the progress panel shows, and the window closes when done.</summary>
    public void EnterTaskMode()
    {
        ViewModel.TaskMode = true;
        StatusLine.Visibility = Visibility.Collapsed;
        Width = 420;
        SizeToContent = SizeToContent.Height;
        ResizeMode = ResizeMode.CanMinimize;
    }

    private async void OnDrop(object sender, DragEventArgs e)
    {
        if (e.Data.GetData(DataFormats.FileDrop) is string[] paths)
            await ViewModel.DropAsync(paths);
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e) =>
        ViewModel.Select(Entries.SelectedItems.Cast<ItemRow>());

    private void OnDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (Entries.SelectedItem is ItemRow row)
            ViewModel.OpenItemCommand.Execute(row);
    }
}
