/*
 * Drives ArchiveReader's List, Extract and Test over archives built on the spot, mostly from
 * TempTest's sample folder. ZIP, TAR and TAR.GZ come from the .NET writers and 7Z from
 * ArchiveWriter, so reading is checked against output it did not make. The tests cover path
 * escapes and links, the three overwrite modes, a prefix-stripped selection, cancellation, a
 * corrupted entry and password handling for three kinds of encryption.
 */
namespace ZipRar.Core.Tests;

using System.Formats.Tar;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;

public sealed class ArchiveReaderTests : TempTest
{
    /// <summary>
    /// ZIP and TAR are built from the "src" folder without the base directory, so entries are
    /// "d/..." and "c.txt"; any other format goes through ArchiveWriter with the two inputs.
    /// </summary>
    private string Make(string format)
    {
        var inputs = MakeSource();
        var source = Path.Combine(Dir, "src");
        var path = Path.Combine(Dir, "test." + format);
        switch (format)
        {
            case "zip":
                System.IO.Compression.ZipFile.CreateFromDirectory(source, path);
                break;
            case "tar":
                TarFile.CreateFromDirectory(source, path, false);
                break;
            case "tar.gz":
                // The gzip stream must be disposed before returning so its trailer is written.
                using (var gzip = new GZipStream(File.Create(path), CompressionLevel.Fastest))
                {
                    TarFile.CreateFromDirectory(source, gzip, false);
                }

                break;
            default:
                ArchiveWriter.Create(inputs, path, CreateFormat.SevenZip);
                break;
        }

        return path;
    }

    [Theory]
    [InlineData("zip")]
    [InlineData("7z")]
    [InlineData("tar")]
    [InlineData("tar.gz")]
    public void ListExtractAndTestGiveTheEntriesAndBytes(string format)
    {
        var path = Make(format);

        // Folder entries are dropped because some formats store them and others do not.
        var files = ArchiveReader.List(path).Entries.Where(e => !e.IsDirectory).Select(e => e.Path).Order();
        Assert.Equal(["c.txt", "d/a.txt", "d/sub/b.txt"], files);
        // Three files are written: a.txt, b.txt and c.txt; the empty folder is not counted.
        Assert.Equal(3, ArchiveReader.Extract(path, new ExtractOptions(Out)).Extracted);
        Assert.Equal("beta", File.ReadAllText(Path.Combine(Out, "d", "sub", "b.txt")));
        Assert.Equal(3, ArchiveReader.Test(path).FilesTested);
    }

    [Fact]
    public void GzipOfOneFileListsItUnderTheArchiveName()
    {
        var path = Path.Combine(Dir, "notes.txt.gz");
        using (var gzip = new GZipStream(File.Create(path), CompressionLevel.Fastest))
        {
            gzip.Write("hello"u8);
        }

        var entry = Assert.Single(ArchiveReader.List(path).Entries);
        // Five is the byte count of "hello".
        Assert.Equal(("notes.txt", 5L), (entry.Path, entry.Size));
        ArchiveReader.Extract(path, new ExtractOptions(Out));
        Assert.Equal("hello", File.ReadAllText(Path.Combine(Out, "notes.txt")));
    }

    [Fact]
    public void EscapingPathsAndLinksAreBlockedNotWritten()
    {
        var path = Path.Combine(Dir, "evil.tar");
        using (var tar = new TarWriter(File.Create(path)))
        {
            // "../x" climbs out of the destination, "link" points at an absolute path, and only
            // "ok" should land on disk.
            tar.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, "../x") { DataStream = new MemoryStream("x"u8.ToArray()) });
            tar.WriteEntry(new PaxTarEntry(TarEntryType.SymbolicLink, "link") { LinkName = "/etc/passwd" });
            tar.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, "ok") { DataStream = new MemoryStream("ok"u8.ToArray()) });
        }

        var result = ArchiveReader.Extract(path, new ExtractOptions(Out));

        Assert.Equal(["../x", "link"], result.Blocked);
        Assert.Equal([Path.Combine(Out, "ok")], result.Outputs);
        // Out is Dir/out, so an escaped "../x" would have become Dir/x.
        Assert.False(File.Exists(Path.Combine(Dir, "x")));
    }

    [Theory]
    [InlineData(OverwriteMode.Rename, "old", "alpha")]
    [InlineData(OverwriteMode.Overwrite, "alpha", null)]
    [InlineData(OverwriteMode.Skip, "old", null)]
    public void ExistingFilesFollowTheOverwriteMode(OverwriteMode mode, string kept, string? beside)
    {
        var path = Make("zip");
        Directory.CreateDirectory(Path.Combine(Out, "d"));
        File.WriteAllText(Path.Combine(Out, "d", "a.txt"), "old");

        var result = ArchiveReader.Extract(path, new ExtractOptions(Out) { Overwrite = mode });

        // The first name MakeUnique tries is index 2.
        var copy = Path.Combine(Out, "d", "a (2).txt");
        Assert.Equal(kept, File.ReadAllText(Path.Combine(Out, "d", "a.txt")));
        Assert.Equal(beside, File.Exists(copy) ? File.ReadAllText(copy) : null);
        // Only d/a.txt collides, so Skip counts exactly one.
        Assert.Equal(mode == OverwriteMode.Skip ? 1 : 0, result.Skipped);
    }

    [Fact]
    public void SelectedFolderExtractsWithoutTheStrippedPrefix()
    {
        // Selecting "d/sub" with "d" stripped places b.txt at Out/sub/b.txt rather than
        // Out/d/sub/b.txt.
        var options = new ExtractOptions(Out) { Selection = ["d/sub"], StripPrefix = "d" };

        Assert.Equal([Path.Combine(Out, "sub", "b.txt")], ArchiveReader.Extract(Make("zip"), options).Outputs);
    }

    [Fact]
    public void CancelledExtractLeavesNoFileBehind()
    {
        var path = Make("zip");
        using var cancel = new CancellationTokenSource();

        // CancelOnReport cancels on the first progress report; ThrowsAny also accepts derived
        // cancellation exceptions.
        Assert.ThrowsAny<OperationCanceledException>(() => ArchiveReader.Extract(
            path, new ExtractOptions(Out), new CancelOnReport(cancel), cancel.Token));

        Assert.Empty(Directory.GetFiles(Out, "*", SearchOption.AllDirectories));
    }

    [Fact]
    public void DamagedEntryFailsTheTest()
    {
        var path = Path.Combine(Dir, "bad.zip");
        File.WriteAllText(Path.Combine(Dir, "c.txt"), "stored content");
        // The Store preset keeps the text uncompressed, so its bytes can be found and altered
        // below.
        ArchiveWriter.Create([Path.Combine(Dir, "c.txt")], path, CreateFormat.Zip, CompressionPreset.Store);
        var bytes = File.ReadAllBytes(path);
        // XOR with 0xFF flips the first stored byte, so the entry no longer matches its CRC.
        bytes[bytes.AsSpan().IndexOf("stored content"u8)] ^= 0xFF;
        File.WriteAllBytes(path, bytes);

        Assert.Throws<ArchiveCorruptException>(() => ArchiveReader.Test(path));
    }

    [Theory]
    [InlineData("zipcrypto")]
    [InlineData("aes")]
    [InlineData("7z")]
    public void EncryptedArchivesNeedTheRightPassword(string kind)
    {
        // The 7z case uses a prepared file from the test output's data folder, the aes case goes
        // through ArchiveWriter, and the zipcrypto case through SharpZipLib with a password and no
        // AES key size.
        var path = Path.Combine(Dir, kind + ".zip");
        if (kind == "7z")
        {
            path = Path.Combine(AppContext.BaseDirectory, "data", "secret.7z");
        }
        else if (kind == "aes")
        {
            Directory.CreateDirectory(Path.Combine(Dir, "d"));
            File.WriteAllText(Path.Combine(Dir, "d", "a.txt"), "hello");
            ArchiveWriter.Create([Path.Combine(Dir, "d")], path, CreateFormat.Zip, password: "secret");
        }
        else
        {
            // The using ends with the else block, so the ZIP is finished before extraction starts.
            using var zip = new ZipOutputStream(File.Create(path)) { Password = "secret" };
            zip.PutNextEntry(new ZipEntry("d/a.txt"));
            zip.Write("hello"u8);
        }

        // No password, then a wrong one, then the right one, each against the same archive.
        Assert.Throws<PasswordRequiredException>(() => ArchiveReader.Extract(path, new ExtractOptions(Out)));
        Assert.Throws<WrongPasswordException>(
            () => ArchiveReader.Extract(path, new ExtractOptions(Out) { Password = "wrong" }));
        ArchiveReader.Extract(path, new ExtractOptions(Out) { Password = "secret" });
        Assert.Equal("hello", File.ReadAllText(Path.Combine(Out, "d", "a.txt")));
    }

    // Cancels as soon as the first entry starts, while its file is being written.
    private sealed class CancelOnReport(CancellationTokenSource cancel) : IProgress<OperationProgress>
    {
        public void Report(OperationProgress value) => cancel.Cancel();
    }
}
