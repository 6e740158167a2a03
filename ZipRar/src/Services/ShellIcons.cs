/*
 * Turns a file name or folder flag into a small Windows shell icon as a frozen WPF image, caching
 * one result per extension for the life of the process. For builds the cache key and a made-up
 * path. Load then queries the shell by attributes only, so no real file has to exist, converts the
 * result and releases the native icon handle.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZipRar.Services;

/// <summary>Resolves Windows shell icons by extension; cached per process.</summary>
public static class ShellIcons
{
    private const uint Icon = 0x000000100, SmallIcon = 0x000000001, UseFileAttributes = 0x000000010;
    private const uint AttributeDirectory = 0x000000010, AttributeNormal = 0x000000080;
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct ShFileInfo
    {
        public nint hIcon;
        public int iIcon;
        public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)] public string szTypeName;
    }
    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern nint SHGetFileInfo(string path, uint attributes, ref ShFileInfo info, uint size, uint flags);
    [DllImport("user32.dll")] private static extern bool DestroyIcon(nint icon);
    /// <summary>
    /// Case-insensitive keys let ".TXT" and ".txt" share one entry; failed lookups are stored as
    /// null and never retried.
    /// </summary>
    private static readonly ConcurrentDictionary<string, ImageSource?> Cache = new(StringComparer.OrdinalIgnoreCase);

    public static ImageSource? For(string name, bool isDirectory)
    {
        // A name without an extension gives the empty key, which maps to the plain path "file".
        var key = isDirectory ? "<dir>" : Path.GetExtension(name);
        // For "a.PDF" the key is ".PDF" and the shell is asked about "file.PDF"; when calls run at
        // the same time, the factory may run more than once for one key.
        return Cache.GetOrAdd(key, _ => Load(isDirectory ? "folder" : "file" + key, isDirectory));
    }

    private static ImageSource? Load(string name, bool isDirectory)
    {
        var file = new ShFileInfo();
        var attr = isDirectory ? AttributeDirectory : AttributeNormal;
        // Passing the struct size lets the shell fill the record; a zero return or an empty handle
        // means there is no icon.
        if (SHGetFileInfo(name, attr, ref file, (uint)Marshal.SizeOf<ShFileInfo>(),
                Icon | SmallIcon | UseFileAttributes) == nint.Zero || file.hIcon == 0) return null;
        // The try ensures the native handle is destroyed even if conversion throws.
        try
        {
            var image = Imaging.CreateBitmapSourceFromHIcon(file.hIcon, Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
            // Freezing makes the image usable from threads other than the one that loaded it.
            image.Freeze();
            return image;
        }
        finally { DestroyIcon(file.hIcon); }
    }
}
