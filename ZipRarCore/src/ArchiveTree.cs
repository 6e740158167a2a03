namespace ZipRar.Core;

using System;
using System.Collections.Generic;

/// <summary>
/// A presentation node for the archive tree, built from the archive's flat path
/// listing.
/// </summary>
public sealed class ArchiveNode(string name, string path, ArchiveNode? parent)
{
    private readonly Dictionary<string, ArchiveNode> _children =
        new(StringComparer.Ordinal);

    public string Name { get; } = name;

    // "/" separated, rooted like the archive listing.
    public string Path { get; } = path;

    public ArchiveNode? Parent { get; } = parent;

    public bool IsDirectory { get; internal set; }

    public long Size { get; internal set; }

    public long CompressedSize { get; internal set; }

    public DateTime? Modified { get; internal set; }

    public bool IsEncrypted { get; internal set; }

    public IReadOnlyCollection<ArchiveNode> Children => _children.Values;

    internal ArchiveNode GetOrAdd(string childName)
    {
        if (_children.TryGetValue(childName, out var existing))
        {
            return existing;
        }

        var childPath = Path.Length == 0 ? childName : Path + "/" + childName;
        return _children[childName] = new ArchiveNode(childName, childPath, this);
    }

    /// <summary>
    /// Exact child walk by full archive path ("docs/report.pdf").
    /// </summary>
    public ArchiveNode? Find(string path)
    {
        var node = this;
        foreach (var part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            if (!node._children.TryGetValue(part, out var next))
            {
                return null;
            }

            node = next;
        }

        return node;
    }

    /// <summary>
    /// A directory's size and compressed size are the sums of its children.
    /// </summary>
    internal void Aggregate()
    {
        if (!IsDirectory)
        {
            return;
        }

        Size = 0;
        CompressedSize = 0;
        foreach (var child in _children.Values)
        {
            child.Aggregate();
            Size += child.Size;
            CompressedSize += child.CompressedSize;
        }
    }
}

public static class ArchiveTree
{
    /// <summary>
    /// Paths arrive forward-slashed; empty segments are ignored.
    /// </summary>
    public static ArchiveNode Build(IEnumerable<ArchiveEntryInfo> entries)
    {
        var root = new ArchiveNode("", "", null) { IsDirectory = true };

        foreach (var entry in entries)
        {
            var parts = entry.Path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            var node = root;
            for (var i = 0; i < parts.Length; i++)
            {
                node = node.GetOrAdd(parts[i]);
                if (i < parts.Length - 1)
                {
                    // Any non-final segment is a directory, even when the archive
                    // omits its entry.
                    node.IsDirectory = true;
                }
            }

            if (node == root)
            {
                continue; // A path with no segments names the root itself.
            }

            node.IsDirectory |= entry.IsDirectory;
            node.Modified = entry.Modified ?? node.Modified;
            node.IsEncrypted |= entry.IsEncrypted;
            if (!entry.IsDirectory)
            {
                node.Size = entry.Size;
                node.CompressedSize = entry.CompressedSize;
            }
        }

        root.Aggregate();
        return root;
    }
}
