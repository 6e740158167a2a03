namespace ZipRar.Core;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// One entry of an archive's listing. Path is "/"-separated as the archive stores it.
/// </summary>
public sealed record ArchiveEntryInfo(
    string Path,
    bool IsDirectory,
    bool IsLink,
    long Size,
    long CompressedSize,
    DateTime? Modified,
    bool IsEncrypted);

public sealed record ArchiveContents(string FormatName, bool IsSolid, IReadOnlyList<ArchiveEntryInfo> Entries)
{
    public bool HasEncryptedEntries => Entries.Any(static e => e.IsEncrypted);

    public long TotalSize => Entries.Where(static e => !e.IsDirectory).Sum(static e => e.Size);
}

public sealed record ExtractOptions(string Destination)
{
    public string? Password { get; init; }

    /// <summary>
    /// Paths as listed; null extracts everything.
    /// </summary>
    public IReadOnlyCollection<string>? Selection { get; init; }

    /// <summary>
    /// A leading folder removed from the extracted paths.
    /// </summary>
    public string? StripPrefix { get; init; }

    public OverwriteMode Overwrite { get; init; }
}

public sealed record ExtractResult(
    int Extracted, int Skipped, long BytesWritten, IReadOnlyList<string> Blocked, IReadOnlyList<string> Outputs);

public sealed record TestResult(int FilesTested, long BytesTested);

/// <summary>
/// What happens when an extracted file already exists.
/// </summary>
public enum OverwriteMode
{
    Rename, // keep both: the new file gets a free name beside the old one
    Overwrite,
    Skip,
}

public enum CreateFormat
{
    Zip,
    SevenZip,
    Tar,
}

public enum CompressionPreset
{
    Store,
    Fast,
    Normal,
    Maximum,
}

public sealed class PasswordRequiredException(Exception inner)
    : Exception("The archive is encrypted and needs a password.", inner);

public sealed class WrongPasswordException(Exception inner)
    : Exception("The password is wrong.", inner);

public sealed class ArchiveCorruptException(string message, Exception inner) : Exception(message, inner);

public sealed record CompressResult(int FilesAdded, long TotalSize, long ArchiveSize, IReadOnlyList<string> Failed);
