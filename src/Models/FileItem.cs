using System.IO;

namespace ShrinkIt.Models;

public sealed class FileItem
{
    private FileItem(string fullPath, FileKind kind, long originalSizeBytes)
    {
        FullPath = fullPath;
        Kind = kind;
        OriginalSizeBytes = originalSizeBytes;
    }

    public string FullPath { get; }
    public string FileName => Path.GetFileName(FullPath);
    public string Directory => Path.GetDirectoryName(FullPath) ?? string.Empty;
    public FileKind Kind { get; }
    public long OriginalSizeBytes { get; }

    /// <summary>
    /// Throws for an unsupported extension or a file that can't be read; MainViewModel.TryAdd
    /// skips such paths.
    /// </summary>
    public static FileItem FromPath(string path)
    {
        var info = new FileInfo(path);
        if (!FileKindExtensions.IsSupported(path))
            throw new NotSupportedException($"Unsupported file type: {info.Name}");

        var kind = string.Equals(info.Extension, ".pdf", StringComparison.OrdinalIgnoreCase)
            ? FileKind.Pdf
            : FileKind.Image;
        // Length throws FileNotFoundException for a missing file.
        return new FileItem(info.FullName, kind, info.Length);
    }
}
