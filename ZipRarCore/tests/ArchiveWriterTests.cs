/*
 * Builds archives with ArchiveWriter in ZIP, 7Z and TAR and reads them back through ArchiveReader,
 * checking counts, paths, bytes and password protection. It also checks that a missing input is
 * reported while the rest is archived, and that a cancelled run leaves an existing target
 * untouched.
 */
namespace ZipRar.Core.Tests;

public sealed class ArchiveWriterTests : TempTest
{
    [Theory]
    [InlineData(CreateFormat.Zip, "mật khẩu")]
    [InlineData(CreateFormat.SevenZip, null)]
    [InlineData(CreateFormat.Tar, null)]
    public void ArchiveReadsBackWithTheSamePathsAndBytes(CreateFormat format, string? password)
    {
        // The name has no extension, so reading back must detect the format from the contents.
        var path = Path.Combine(Dir, "made");

        var result = ArchiveWriter.Create(MakeSource(), path, format, CompressionPreset.Maximum, password);

        // 14 bytes is "alpha", "beta" and "gamma" together.
        Assert.Equal((3, 14L), (result.FilesAdded, result.TotalSize));
        if (password != null)
        {
            // The non-ASCII password also checks that ZIP passwords survive encoding.
            Assert.Throws<PasswordRequiredException>(() => ArchiveReader.Test(path));
        }

        var paths = ArchiveReader.List(path, password).Entries.Select(e => e.Path).Order();
        Assert.Equal(["c.txt", "d", "d/a.txt", "d/empty", "d/sub", "d/sub/b.txt"], paths);
        ArchiveReader.Extract(path, new ExtractOptions(Out) { Password = password });
        Assert.Equal("beta", File.ReadAllText(Path.Combine(Out, "d", "sub", "b.txt")));
    }

    [Fact]
    public void UnreadableInputIsNamedAndTheRestArchived()
    {
        var path = Path.Combine(Dir, "made.zip");
        var gone = Path.Combine(Dir, "gone.txt");

        // MakeSource()[1] is c.txt; gone.txt is never created.
        var result = ArchiveWriter.Create([MakeSource()[1], gone], path, CreateFormat.Zip);

        Assert.Equal([gone], result.Failed);
        Assert.Equal("c.txt", Assert.Single(ArchiveReader.List(path).Entries).Path);
    }

    [Fact]
    public void CancelledRunLeavesTheTargetAsItWas()
    {
        var target = Path.Combine(Directory.CreateDirectory(Out).FullName, "made.zip");
        File.WriteAllText(target, "existing");

        // The token is already cancelled, so the run stops before writing anything.
        Assert.Throws<OperationCanceledException>(
            () => ArchiveWriter.Create(MakeSource(), target, CreateFormat.Zip, token: new CancellationToken(true)));

        Assert.Equal([target], Directory.GetFiles(Out));
        Assert.Equal("existing", File.ReadAllText(target));
    }
}
