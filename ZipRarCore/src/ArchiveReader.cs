namespace ZipRar.Core;

using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.Hashing;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using SharpCompress.Common;
using ICSharpCode.SharpZipLib;

/// <summary>
/// Read side of the archive pipeline. List walks the archive's entries, Extract
/// verifies and extracts one entry at a time with zip-slip and link defenses, Test
/// decodes without writing. Every public method is synchronous and cancellable.
/// </summary>
public static class ArchiveReader
{
    private const int BufferSize = 1_048_576;
    internal const string TempSuffix = ".zrtmp";

    /// <summary>
    /// File extensions recognized as archives. Numbered volume parts (.001 / .r00 / .z01)
    /// are matched separately in LooksLikeArchive.
    /// </summary>
    public static readonly IReadOnlyList<string> KnownExtensions =
    [
        ".zip", ".rar", ".7z", ".tar", ".gz", ".tgz", ".bz2", ".tbz", ".tbz2",
        ".xz", ".txz", ".lz", ".tlz", ".zst", ".tzst", ".cbz", ".cbr", ".jar",
    ];

    /// <summary>
    /// Cheap check by file name only; the file is not opened.
    /// </summary>
    public static bool LooksLikeArchive(string path) =>
        KnownExtensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase)
        || Regex.IsMatch(path, @"\.(r\d{2}|z\d{2}|\d{3})$", RegexOptions.IgnoreCase);

    public static ArchiveContents List(
        string path,
        string? password = null,
        CancellationToken token = default) =>
        Guard(password, false, () =>
        {
            using var source = EntrySource.Open(path, password);
            var entries = new List<ArchiveEntryInfo>();
            foreach (var entry in source.List())
            {
                token.ThrowIfCancellationRequested();
                if (entry.Path.Length > 0)
                {
                    entries.Add(entry);
                }
            }

            return new ArchiveContents(source.FormatName, source.IsSolid, entries);
        });

    /// <summary>
    /// Lists the archive first to size the progress, verifies a gzip wrapper's CRC, then
    /// opens the archive again and extracts the selected entries.
    /// </summary>
    public static ExtractResult Extract(
        string path,
        ExtractOptions options,
        IProgress<OperationProgress>? progress = null,
        CancellationToken token = default)
    {
        var contents = List(path, options.Password, token);
        var selection = BuildSelection(options.Selection);
        var total = contents.Entries
            .Where(e => !e.IsDirectory && IsSelected(e, selection))
            .Sum(static e => e.Size);
        var throttle = new ProgressThrottle(progress, total);
        var zone = ReadZoneIdentifier(path);

        Guard(options.Password, false, () => VerifyGzip(path, token));

        var extracted = 0;
        var skipped = 0;
        var written = 0L;
        var blocked = new List<string>();
        var outputs = new List<string>();

        Guard(options.Password, contents.HasEncryptedEntries, () =>
        {
            Directory.CreateDirectory(options.Destination);

            using var source = EntrySource.Open(path, options.Password);
            foreach (var entry in source.Read())
            {
                token.ThrowIfCancellationRequested();
                var info = entry.Info;
                if (info.Path.Length == 0 || !IsSelected(info, selection))
                {
                    continue;
                }

                // Links could point outside the destination, so they are refused.
                if (info.IsLink)
                {
                    blocked.Add(info.Path);
                    continue;
                }

                var stripped = Strip(info.Path, options.StripPrefix);
                if (stripped.Length == 0)
                {
                    continue;
                }

                var target = SafePath.Resolve(options.Destination, stripped);
                if (target == null)
                {
                    blocked.Add(info.Path);
                    continue;
                }

                if (info.IsDirectory)
                {
                    Directory.CreateDirectory(target);
                    continue;
                }

                if (File.Exists(target))
                {
                    if (options.Overwrite == OverwriteMode.Skip)
                    {
                        skipped++;
                        throttle.Add(info.Size);
                        continue;
                    }

                    if (options.Overwrite == OverwriteMode.Rename)
                    {
                        target = SafePath.MakeUnique(target);
                    }
                }

                throttle.SetCurrent(info.Path);
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                written += WriteEntry(entry, target, throttle, token);

                if (info.Modified is { } modified)
                {
                    TrySetTime(target, modified);
                }

                if (zone != null)
                {
                    WriteZoneIdentifier(target, zone);
                }

                outputs.Add(target);
                extracted++;
            }

            return 0;
        });

        return new ExtractResult(extracted, skipped, written, blocked, outputs);
    }

    /// <summary>
    /// Decodes every file entry without writing it, checking per-entry CRCs and the
    /// gzip CRC.
    /// </summary>
    public static TestResult Test(
        string path,
        string? password = null,
        IProgress<OperationProgress>? progress = null,
        CancellationToken token = default)
    {
        var contents = List(path, password, token);
        var throttle = new ProgressThrottle(progress, contents.TotalSize);
        var tested = 0;

        Guard(password, false, () => VerifyGzip(path, token));

        Guard(password, contents.HasEncryptedEntries, () =>
        {
            using var source = EntrySource.Open(path, password);
            foreach (var entry in source.Read())
            {
                if (entry.Info is { IsDirectory: false, IsLink: false })
                {
                    throttle.SetCurrent(entry.Info.Path);
                    Pump(entry, null, throttle, token);
                    tested++;
                }
            }

            return 0;
        });

        return new TestResult(tested, throttle.Processed);
    }

    // Writes to a temporary file and moves it into place, so the destination is never
    // left half-written.
    private static long WriteEntry(
        SourceEntry entry, string target, ProgressThrottle throttle, CancellationToken token)
    {
        var temp = target + TempSuffix;
        try
        {
            long written;
            using (var output = new FileStream(
                       temp, FileMode.Create, FileAccess.Write, FileShare.None, 64 * 1024))
            {
                written = Pump(entry, output, throttle, token);
            }

            File.Move(temp, target, overwrite: true);
            return written;
        }
        catch
        {
            // A failed write deletes its temporary output, leaving no published file.
            TryDelete(temp);
            throw;
        }
    }

    private static long Pump(
        SourceEntry entry, Stream? output, ProgressThrottle throttle, CancellationToken token)
    {
        var crc = entry.ExpectedCrc == null ? null : new Crc32();
        var buffer = ArrayPool<byte>.Shared.Rent(BufferSize);
        try
        {
            long total = 0;
            using (var stream = entry.Open())
            {
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    token.ThrowIfCancellationRequested();
                    output?.Write(buffer, 0, read);
                    crc?.Append(buffer.AsSpan(0, read));
                    total += read;
                    throttle.Add(read);
                }
            }

            if (crc != null)
            {
                var actual = crc.GetCurrentHashAsUInt32();
                var stored = entry.ExpectedCrc!.Value;
                if (actual != stored)
                {
                    throw new InvalidDataException("CRC mismatch in " + entry.Info.Path);
                }
            }

            return total;
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }
    }

    /// <summary>
    /// gzip content verification the listing never does: decoding and discarding proves
    /// the whole stream, including the trailer CRC and length. Files that are not gzip
    /// are left alone.
    /// </summary>
    private static int VerifyGzip(string path, CancellationToken token)
    {
        using var stream = File.OpenRead(path);
        if (stream.ReadByte() != 0x1f || stream.ReadByte() != 0x8b)
        {
            return 0;
        }

        stream.Position = 0;
        using var gzip = new GZipStream(stream, CompressionMode.Decompress);
        var buffer = ArrayPool<byte>.Shared.Rent(BufferSize);
        try
        {
            while (gzip.Read(buffer, 0, buffer.Length) > 0)
            {
                token.ThrowIfCancellationRequested();
            }
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }

        return 0;
    }

    // Selection holds paths as displayed, without any root strip. Each entry matches
    // itself or its ancestors, so selecting a folder selects everything in it.
    private static HashSet<string>? BuildSelection(IReadOnlyCollection<string>? selection) =>
        selection == null
            ? null
            : new HashSet<string>(selection.Select(SafePath.NormalizeKey), StringComparer.Ordinal);

    private static bool IsSelected(ArchiveEntryInfo entry, HashSet<string>? selection)
    {
        if (selection == null)
        {
            return true;
        }

        var path = entry.Path;
        while (true)
        {
            if (selection.Contains(path))
            {
                return true;
            }

            var slash = path.LastIndexOf('/');
            if (slash < 0)
            {
                return false;
            }

            path = path[..slash];
        }
    }

    // Removes a leading folder from entry paths; entries outside that folder keep their
    // path. An exact match means the entry was the folder itself.
    private static string Strip(string path, string? prefix)
    {
        if (string.IsNullOrEmpty(prefix))
        {
            return path;
        }

        var normalized = SafePath.NormalizeKey(prefix);
        if (path == normalized)
        {
            return "";
        }

        return path.StartsWith(normalized + "/", StringComparison.Ordinal)
            ? path[(normalized.Length + 1)..]
            : path;
    }

    // The archive's own timestamp is wanted, but one that cannot be set is not worth
    // failing over.
    private static void TrySetTime(string path, DateTime time)
    {
        try
        {
            File.SetLastWriteTime(path, time);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentOutOfRangeException)
        {
        }
    }

    private static void TryDelete(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
        }
    }

    // The archive's download zone mark is carried over to every extracted file.
    private static string? ReadZoneIdentifier(string path)
    {
        try
        {
            return File.ReadAllText(path + ":Zone.Identifier");
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or NotSupportedException)
        {
            return null;
        }
    }

    private static void WriteZoneIdentifier(string path, string zone)
    {
        try
        {
            File.WriteAllText(path + ":Zone.Identifier", zone);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or NotSupportedException)
        {
        }
    }

    // Most content fails as a framework exception from deep inside a decoder; the
    // classification lives here so every consumer can rely on the exception contract.
    private static T Guard<T>(string? password, bool encrypted, Func<T> action)
    {
        var hadPassword = !string.IsNullOrEmpty(password);
        try
        {
            return action();
        }
        catch (Exception e) when (e is OperationCanceledException or PasswordRequiredException
                                        or WrongPasswordException or ArchiveCorruptException)
        {
            throw;
        }
        catch (Exception e) when (IsCryptoFailure(e))
        {
            Exception error = !hadPassword ? new PasswordRequiredException(e) : new WrongPasswordException(e);
            throw error;
        }
        catch (Exception e) when (IsFormatFailure(e))
        {
            // In an archive with encrypted entries, garbled data most likely means a
            // missing or wrong password.
            if (encrypted)
            {
                Exception error = !hadPassword ? new PasswordRequiredException(e) : new WrongPasswordException(e);
                throw error;
            }

            throw new ArchiveCorruptException(e.Message, e);
        }
    }

    private static bool IsCryptoFailure(Exception e) =>
        e is SharpCompress.Common.CryptographicException or System.Security.Cryptography.CryptographicException;

    private static bool IsFormatFailure(Exception e) =>
        e is SharpCompressException
            or SharpZipBaseException
            or EndOfStreamException
            or InvalidDataException
            or IndexOutOfRangeException
            or ArgumentException
            or InvalidOperationException
            or NotSupportedException
            or OverflowException
            or NullReferenceException;
}
