namespace ZipRar.Core;

using System;
using System.IO;

/// <summary>
/// Maps archive paths onto the file system without leaving the destination.
/// </summary>
internal static class SafePath
{
    /// <summary>
    /// The full path of an entry under the destination, or null when the entry path is
    /// rooted or climbs out of the destination ("../x").
    /// </summary>
    public static string? Resolve(string destination, string entryPath)
    {
        var relative = entryPath.Replace('/', Path.DirectorySeparatorChar);
        if (Path.IsPathRooted(relative))
        {
            return null;
        }

        var root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(destination)) + Path.DirectorySeparatorChar;
        var full = Path.GetFullPath(Path.Combine(root, relative));
        return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? full : null;
    }

    /// <summary>
    /// A free name beside the original: "name (2).ext", then "name (3).ext", and so on.
    /// </summary>
    public static string MakeUnique(string path)
    {
        var folder = Path.GetDirectoryName(path)!;
        var stem = Path.GetFileNameWithoutExtension(path);
        var extension = Path.GetExtension(path);
        for (var i = 2; ; i++)
        {
            var candidate = Path.Combine(folder, $"{stem} ({i}){extension}");
            if (!File.Exists(candidate) && !Directory.Exists(candidate))
            {
                return candidate;
            }
        }
    }

    /// <summary>
    /// A path in the listing's form: "/"-separated, with no trailing slash.
    /// </summary>
    public static string NormalizeKey(string path) => path.Replace('\\', '/').TrimEnd('/');
}
