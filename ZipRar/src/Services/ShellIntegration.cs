/*
 * Adds a ZipRar submenu to Explorer's right-click menu for the current user only. All files and
 * folders get the compress verbs; each archive type gets open, extract and test through
 * SystemFileAssociations, so the default apps stay as they are. Uninstall removes the same keys.
 */
using Microsoft.Win32;
using ZipRar.Core;
using ZipRar.Localization;

namespace ZipRar.Services;

public sealed class ShellIntegration(string exePath)
{
    private const string Classes = @"Software\Classes\";
    private const string Menu = @"\shell\ZipRar";
    private static readonly string[] ItemRoots = ["*", "Directory"];
    private static IEnumerable<string> ArchiveRoots => ArchiveReader.KnownExtensions.Select(e => @"SystemFileAssociations\" + e);

    public static bool IsInstalled
    {
        get
        {
            using var key = Registry.CurrentUser.OpenSubKey(Classes + "*" + Menu);
            return key != null;
        }
    }

    public void Install()
    {
        foreach (var root in ItemRoots)
            Write(root, [("Compress", "--compress"), ("AddZip", "--add-zip"), ("Add7z", "--add-7z")]);
        foreach (var root in ArchiveRoots)
            Write(root,
                [("Open", ""), ("Extract", "--extract-dialog"), ("ExtractHere", "--extract-here"),
                 ("ExtractFolder", "--extract-folder"), ("Test", "--test")]);
    }

    public void Uninstall()
    {
        foreach (var root in ItemRoots.Concat(ArchiveRoots))
            Registry.CurrentUser.DeleteSubKeyTree(Classes + root + Menu, throwOnMissingSubKey: false);
    }

    private void Write(string root, (string Label, string Flag)[] verbs)
    {
        using var menu = Registry.CurrentUser.CreateSubKey(Classes + root + Menu);
        menu.SetValue("MUIVerb", "ZipRar");
        menu.SetValue("Icon", exePath);
        // An empty SubCommands value makes the entry a submenu of the verbs under its own shell key.
        menu.SetValue("SubCommands", "");
        for (var i = 0; i < verbs.Length; i++)
        {
            // Explorer orders the verbs by key name, so the index leads it.
            using var verb = menu.CreateSubKey($@"shell\{i}{verbs[i].Label}");
            verb.SetValue("MUIVerb", Loc.T(verbs[i].Label));
            using var command = verb.CreateSubKey("command");
            // Open has no flag: the path alone opens it.
            command.SetValue("", $"\"{exePath}\" {verbs[i].Flag} \"%1\"");
        }
    }
}
