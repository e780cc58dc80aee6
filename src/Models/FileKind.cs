using System.IO;

namespace ShrinkIt.Models;

public enum FileKind
{
    Pdf,
    Image,
}

public static class FileKindExtensions
{
    // The extensions of AddFiles' dialog filter; anything else is skipped when queued.
    private static readonly HashSet<string> Supported = new(StringComparer.OrdinalIgnoreCase)
    {
        ".pdf", ".jpg", ".jpeg", ".png", ".webp", ".tif", ".tiff", ".bmp", ".gif",
    };

    public static bool IsSupported(string path) => Supported.Contains(Path.GetExtension(path));
}
