namespace ZipRar.Core;

using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Default names for new archives and extraction folders.
/// </summary>
public static class ArchiveNaming
{
    private static readonly string[] CompoundSuffixes =
        [".tar.gz", ".tar.bz2", ".tar.xz", ".tar.zst", ".tar.lz"];

    /// <summary>
    /// The path, without extension, for a new archive. A single directory gives its own
    /// name (Downloads gives Downloads), a single file its stem, and several inputs are
    /// named after their common parent.
    /// </summary>
    public static string DefaultStem(IReadOnlyList<string> inputs)
    {
        var first = inputs[0].TrimEnd(Path.DirectorySeparatorChar);
        var parent = Path.GetDirectoryName(first);
        if (parent is null)
        {
            // Root of a drive: never write into a drive root.
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Archive");
        }

        if (inputs.Count > 1)
        {
            var parentName = Path.GetFileName(parent);
            return Path.Combine(parent, parentName.Length > 0 ? parentName : "Archive");
        }

        return Path.Combine(parent, Directory.Exists(first)
            ? Path.GetFileName(first)
            : StripExtension(Path.GetFileName(first)));
    }

    /// <summary>
    /// The "extract here" folder for an archive: app.zip extracts into an app folder
    /// beside the archive. Compound suffixes strip whole, app.tar.gz -> app.
    /// </summary>
    public static string DefaultExtractFolder(string archivePath) =>
        Path.Combine(
            Path.GetDirectoryName(archivePath)!,
            StripExtension(Path.GetFileName(archivePath)));

    private static string StripExtension(string name)
    {
        foreach (var suffix in CompoundSuffixes)
        {
            if (name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                return name[..^suffix.Length];
            }
        }

        return Path.GetFileNameWithoutExtension(name);
    }
}
