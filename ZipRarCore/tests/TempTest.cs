namespace ZipRar.Core.Tests;

/// <summary>
/// Gives each test a folder of its own, removed afterwards.
/// </summary>
public abstract class TempTest : IDisposable
{
    protected string Dir { get; } = Directory.CreateTempSubdirectory("ziprar-").FullName;

    protected string Out => Path.Combine(Dir, "out");

    // A folder "d" holding a.txt, sub/b.txt and an empty folder, beside a loose c.txt.
    protected string[] MakeSource()
    {
        var d = Path.Combine(Dir, "src", "d");
        Directory.CreateDirectory(Path.Combine(d, "sub"));
        Directory.CreateDirectory(Path.Combine(d, "empty"));
        File.WriteAllText(Path.Combine(d, "a.txt"), "alpha");
        File.WriteAllText(Path.Combine(d, "sub", "b.txt"), "beta");
        File.WriteAllText(Path.Combine(Dir, "src", "c.txt"), "gamma");
        return [d, Path.Combine(Dir, "src", "c.txt")];
    }

    public void Dispose() => Directory.Delete(Dir, recursive: true);
}
