using ShrinkIt.Models;

namespace ShrinkIt.Tests;

public sealed class FileItemTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("shrinkit-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Fact]
    public void Supported_unsupported_and_missing_paths()
    {
        var photo = Path.Combine(_dir, "Photo.JPG");
        var document = Path.Combine(_dir, "report.pdf");
        var notes = Path.Combine(_dir, "notes.txt");
        File.WriteAllBytes(photo, new byte[10]);
        File.WriteAllBytes(document, new byte[3]);
        File.WriteAllText(notes, "text");

        Assert.True(FileKindExtensions.IsSupported(photo));
        var item = FileItem.FromPath(photo);
        Assert.Equal((FileKind.Image, 10L, "Photo.JPG", _dir), (item.Kind, item.OriginalSizeBytes, item.FileName, item.Directory));
        Assert.Equal(FileKind.Pdf, FileItem.FromPath(document).Kind);

        Assert.False(FileKindExtensions.IsSupported(notes));
        Assert.Throws<NotSupportedException>(() => FileItem.FromPath(notes));

        Assert.Throws<FileNotFoundException>(() => FileItem.FromPath(Path.Combine(_dir, "missing.png")));
    }
}
