/*
 * Turns command-line arguments into a startup command and runs it when the application starts.
 * Parse maps a leading flag to an action and collects the paths that follow, or reads them from a
 * temp list file. OnStartup loads settings, then either registers or removes the shell entries and
 * exits, or shows the main window and hands the command to its view model. OnExit saves settings,
 * cleans temp files and may install an update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using ZipRar.Core;
using ZipRar.Localization;
using ZipRar.Services;
using ZipRar.ViewModels;
using ZipRar.Views;

namespace ZipRar;

public sealed record StartupCommand(StartupAction Action, IReadOnlyList<string> Paths)
{
    /// <summary>
    /// Only None and Open count as non-tasks, so every quick-add, extract, test or compress command
    /// puts the window into task mode.
    /// </summary>
    public bool IsTask => Action is not StartupAction.None and not StartupAction.Open;

    public static StartupCommand Parse(string[] args)
    {
        if (args.Length == 0)
            return new StartupCommand(StartupAction.None, []);
        // Any unknown first argument, a plain file path included, means Open.
        var action = args[0] switch
        {
            "--compress" => StartupAction.Compress,
            "--add-zip" => StartupAction.QuickZip,
            "--add-7z" => StartupAction.Quick7z,
            "--extract-dialog" => StartupAction.ExtractDialog,
            "--extract-here" => StartupAction.ExtractHere,
            "--extract-folder" => StartupAction.ExtractFolder,
            "--test" => StartupAction.Test,
            "--register-shell" => StartupAction.RegisterShell,
            "--unregister-shell" => StartupAction.UnregisterShell,
            _ => StartupAction.Open
        };
        if (action is StartupAction.RegisterShell or StartupAction.UnregisterShell)
            return new StartupCommand(action, []);
        // Open keeps args[0] because it is itself a path, while the other actions drop their flag.
        var raw = action == StartupAction.Open ? args : args[1..];
        var files = raw.Length == 2 && raw[0] == "--list"
            ? ReadList(raw[1])
            : raw.Select(Path.GetFullPath).ToList();
        // A flag with no paths, such as "--compress" alone or a rejected list file, falls back to
        // None.
        if (files.Count != 0)
            return new StartupCommand(action, files);
        return new StartupCommand(StartupAction.None, []);
    }

    private static List<string> ReadList(string file)
    {
        var name = Path.GetFileName(file);
        // The separator is appended so the directory compares in the trailing-separator form that
        // GetTempPath returns.
        if (!string.Equals(Path.GetFullPath(Path.GetDirectoryName(file)! + Path.DirectorySeparatorChar), Path.GetTempPath(), StringComparison.OrdinalIgnoreCase)
            || !name.StartsWith("ZipRar-", StringComparison.Ordinal) || !File.Exists(file))
            return [];
        // Blank lines are skipped, and the file is deleted after it is read, so each list is used
        // only once.
        var files = File.ReadAllLines(file).Where(l => l.Length > 0).Select(Path.GetFullPath).ToList();
        File.Delete(file);
        return files;
    }
}

public partial class App : Application
{
    public static AppSettings Settings { get; private set; } = new();

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        DispatcherUnhandledException += OnUnhandledException;
        Settings = AppSettings.Load();
        Loc.I.Language = Settings.Language;
        Settings.Save();
        var cmd = StartupCommand.Parse(e.Args);
        if (cmd.Action is StartupAction.RegisterShell or StartupAction.UnregisterShell)
        {
            // The shell actions end the process without creating a window.
            var shell = new ShellIntegration(Environment.ProcessPath!);
            if (cmd.Action == StartupAction.RegisterShell)
                shell.Install();
            else
                shell.Uninstall();
            Shutdown();
            return;
        }
        var win = new MainWindow();
        MainWindow = win;
        if (cmd.IsTask)
            win.EnterTaskMode();
        win.Show();
        // The task is not awaited, so OnStartup returns and the dispatcher keeps running while the
        // command proceeds.
        _ = win.ViewModel.RunStartupAsync(cmd);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        Settings.Save();
        MainViewModel.CleanTempFiles();
        if (Settings.AutoUpdate)
            UpdateService.InstallOnExit();
        base.OnExit(e);
    }

    private void OnUnhandledException(object? sender, DispatcherUnhandledExceptionEventArgs e)
    {
        // Marking the exception handled keeps the application running after the dialog.
        e.Handled = true;
        MessageDialog.Show(MainWindow, Loc.T("ErrorTitle"), e.Exception.Message);
    }
}
