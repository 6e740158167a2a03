/*
 * Checks ArchiveNaming's default stems and extract folders, and that ArchiveTree nests flat paths
 * and sums sizes into folders.
 */
namespace ZipRar.Core.Tests;

public sealed class NamingAndTreeTests : TempTest
{
    [Fact]
    public void DefaultNamesFollowTheInputs()
    {
        var folder = Directory.CreateDirectory(Path.Combine(Dir, "Downloads")).FullName;
        var file = Path.Combine(Dir, "report.final.pdf");
        File.WriteAllText(file, "");

        Assert.Equal(folder, ArchiveNaming.DefaultStem([folder]));
        Assert.Equal(Path.Combine(Dir, "report.final"), ArchiveNaming.DefaultStem([file]));
        // Several inputs are named after their shared parent folder.
        Assert.Equal(Path.Combine(Dir, Path.GetFileName(Dir)), ArchiveNaming.DefaultStem([folder, file]));
        // Both suffixes of "app.tar.gz" are dropped.
        Assert.Equal(Path.Combine(Dir, "app"), ArchiveNaming.DefaultExtractFolder(Path.Combine(Dir, "app.tar.gz")));
    }

    [Fact]
    public void TreeNestsEntriesAndSumsFolderSizes()
    {
        var root = ArchiveTree.Build(
        [
            new ArchiveEntryInfo("docs/a.txt", false, false, 10, 4, null, false),
            new ArchiveEntryInfo("docs/sub/b.txt", false, false, 5, 3, null, false),
            new ArchiveEntryInfo("c.txt", false, false, 1, 1, null, false),
        ]);

        var docs = root.Find("docs")!;
        Assert.True(docs.IsDirectory);
        // docs sums 10+5 and 4+3, and the root adds c.txt for 16.
        Assert.Equal((15L, 7L), (docs.Size, docs.CompressedSize));
        Assert.Equal(16, root.Size);
        Assert.Equal("docs/sub/b.txt", root.Find("docs/sub/b.txt")!.Path);
        Assert.Null(root.Find("docs/missing"));
    }
}
