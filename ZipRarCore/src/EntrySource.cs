/*
 * Picks a backend for an archive by sniffing its first six bytes and wraps each backend in the
 * same shape: a name, a solid flag, a listing delegate, a reading delegate and an optional owner
 * to dispose. A "PK" start goes to SharpZipLib, 7Z and RAR signatures go to SharpCompress
 * archives, and a known compression wrapper is decoded far enough to tell a TAR inside from a lone
 * file. Anything unrecognised is handed to the SharpCompress reader as a TAR. List and Read are
 * lazy, so each call walks the archive again, and the reader-based TAR and single-file paths
 * decode the whole stream for a listing.
 */
namespace ZipRar.Core;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib.Zip;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Compressors.LZMA;
using SharpCompress.Compressors.Xz;
using SharpCompress.Compressors.ZStandard;
using SharpCompress.Readers;

/// <summary>
/// One entry as Read yields it. ExpectedCrc is the stored CRC where the decoder does not
/// check one itself.
/// </summary>
internal sealed class SourceEntry(ArchiveEntryInfo info, uint? expectedCrc, Func<Stream> open)
{
    public ArchiveEntryInfo Info { get; } = info;

    public uint? ExpectedCrc { get; } = expectedCrc;

    public Stream Open() => open();
}

/// <summary>
/// Every known format behind one surface. ZIP goes through SharpZipLib, 7Z and RAR through
/// SharpCompress archives, TAR (bare or compressed) through SharpCompress readers, and a
/// lone compressed file becomes one entry named after the archive less its suffix.
/// Read yields the entries in archive order, so a solid archive decodes once.
/// </summary>
internal sealed class EntrySource(
    string formatName,
    bool isSolid,
    Func<IEnumerable<ArchiveEntryInfo>> list,
    Func<IEnumerable<SourceEntry>> read,
    IDisposable? owner) : IDisposable
{
    public string FormatName { get; } = formatName;

    public bool IsSolid { get; } = isSolid;

    public IEnumerable<ArchiveEntryInfo> List() => list();

    public IEnumerable<SourceEntry> Read() => read();

    public void Dispose() => owner?.Dispose();

    public static EntrySource Open(string path, string? password)
    {
        // Six bytes covers the longest signature checked below; a shorter file leaves the tail
        // zero because end of stream does not throw.
        var magic = new byte[6];
        using (var file = File.OpenRead(path))
        {
            file.ReadAtLeast(magic, magic.Length, throwOnEndOfStream: false);
        }

        // Any file opening with "PK" is taken as ZIP, without further checks.
        if (magic is [(byte)'P', (byte)'K', ..])
        {
            return OpenZip(path, password);
        }

        if (magic is [0x37, 0x7A, 0xBC, 0xAF, 0x27, 0x1C] or [(byte)'R', (byte)'a', (byte)'r', (byte)'!', ..])
        {
            // The archive is passed as owner, so disposing the source closes it, and the CRC is
            // only carried through for 7Z, the sevenZip flag doubling as ReadAll's checkCrc.
            var archive = ArchiveFactory.OpenArchive(path, new ReaderOptions { Password = password });
            var sevenZip = archive.Type == ArchiveType.SevenZip;
            return new EntrySource(
                sevenZip ? "7Z" : "RAR",
                archive.IsSolid,
                () => archive.Entries.Select(Info),
                () => ReadAll(archive.ExtractAllEntries, sevenZip),
                archive);
        }

        // A null result means no compression wrapper was recognised, and the file is then read as
        // a bare TAR.
        var wrapper = magic switch
        {
            [0x1F, 0x8B, ..] => "GZ",
            [(byte)'B', (byte)'Z', (byte)'h', ..] => "BZ2",
            [0xFD, (byte)'7', (byte)'z', (byte)'X', (byte)'Z', 0] => "XZ",
            [(byte)'L', (byte)'Z', (byte)'I', (byte)'P', ..] => "LZ",
            [0x28, 0xB5, 0x2F, 0xFD, ..] => "ZST",
            _ => null,
        };
        // A wrapped file counts as TAR only when its decoded first block carries the ustar mark;
        // otherwise it is one compressed file.
        if (wrapper == null || HoldsTar(path, wrapper))
        {
            // Each call opens a fresh reader, so listing and reading each decode the archive, and
            // no owner is needed because ReadAll disposes its reader.
            IEnumerable<SourceEntry> Tar() => ReadAll(() => ReaderFactory.OpenReader(path, new ReaderOptions()), false);
            // For example, a gzip whose first decoded block holds a ustar header is named
            // "TAR.GZ".
            return new EntrySource(wrapper == null ? "TAR" : "TAR." + wrapper, false, () => Tar().Select(e => e.Info), Tar, null);
        }

        return OpenSingle(path, wrapper);
    }

    private static EntrySource OpenZip(string path, string? password)
    {
        var zip = new ZipFile(path) { Password = password };
        // Each enumeration walks the ZipFile's entries again; the ZipFile itself stays open until
        // the source is disposed.
        IEnumerable<SourceEntry> Read() =>
            zip.Cast<ZipEntry>().Select(e => new SourceEntry(
                new ArchiveEntryInfo(
                    SafePath.NormalizeKey(e.Name),
                    e.IsDirectory,
                    // A Unix-made entry keeps its file type in the high half of the attributes.
                    e.HostSystem == 3 && ((e.ExternalFileAttributes >> 16) & 0xF000) == 0xA000,
                    e.Size,
                    e.CompressedSize,
                    e.DateTime,
                    e.IsCrypted),
                e.HasCrc && e.AESKeySize == 0 ? (uint)e.Crc : null,
                () => zip.GetInputStream(e)));
        return new EntrySource("ZIP", false, () => Read().Select(e => e.Info), Read, zip);
    }

    // A single compressed file: listing it means decoding it once to learn its size.
    private static EntrySource OpenSingle(string path, string wrapper)
    {
        // Each call reopens the file and a new decoder, so the size pass below and a later Read
        // decode independently.
        Stream Open() => Decompress(File.OpenRead(path), wrapper);
        // The uncompressed size is only known by decoding to the end; for a gzip of "hello" this
        // loop sums 5.
        var size = 0L;
        var buffer = new byte[81920];
        using (var stream = Open())
        {
            int read;
            while ((read = stream.Read(buffer)) > 0)
            {
                size += read;
            }
        }

        var info = new ArchiveEntryInfo(
            Path.GetFileNameWithoutExtension(path), false, false, size, new FileInfo(path).Length, File.GetLastWriteTime(path), false);
        return new EntrySource(wrapper, false, () => [info], () => [new SourceEntry(info, null, Open)], null);
    }

    private static bool HoldsTar(string path, string wrapper)
    {
        // A TAR header block is 512 bytes with the ustar mark at offset 257; a shorter decoded
        // stream is not a TAR.
        var header = new byte[512];
        using var stream = Decompress(File.OpenRead(path), wrapper);
        return stream.ReadAtLeast(header, header.Length, throwOnEndOfStream: false) == header.Length
            && header.AsSpan(257, 5).SequenceEqual("ustar"u8);
    }

    /// <summary>
    /// Open only passes the five wrapper names it detects, so "ZST" is the case that reaches the
    /// default arm.
    /// </summary>
    private static Stream Decompress(Stream stream, string wrapper) => wrapper switch
    {
        "GZ" => new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Decompress),
        "BZ2" => new BZip2InputStream(stream),
        "XZ" => new XZStream(stream),
        "LZ" => LZipStream.Create(stream, SharpCompress.Compressors.CompressionMode.Decompress),
        _ => new DecompressionStream(stream, leaveOpen: false),
    };

    /// <summary>
    /// The reader is opened on the first MoveNext and disposed when enumeration ends or is
    /// abandoned, and each entry's Open is bound to the reader's current entry, so it must be
    /// called before the enumeration advances.
    /// </summary>
    private static IEnumerable<SourceEntry> ReadAll(Func<IReader> open, bool checkCrc)
    {
        using var reader = open();
        while (reader.MoveToNextEntry())
        {
            var entry = reader.Entry;
            yield return new SourceEntry(
                Info(entry), checkCrc && !entry.IsDirectory ? (uint)entry.Crc : null, reader.OpenEntryStream);
        }
    }

    /// <summary>
    /// A missing key becomes an empty path, and an entry counts as a link whenever it has a
    /// non-empty link target.
    /// </summary>
    private static ArchiveEntryInfo Info(IEntry entry) =>
        new(
            SafePath.NormalizeKey(entry.Key ?? ""),
            entry.IsDirectory,
            !string.IsNullOrEmpty(entry.LinkTarget),
            entry.Size,
            entry.CompressedSize,
            entry.LastModifiedTime,
            entry.IsEncrypted);
}
