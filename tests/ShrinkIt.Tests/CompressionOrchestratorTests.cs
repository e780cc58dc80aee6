using System.Text;
using ShrinkIt.Models;
using ShrinkIt.Services;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Metadata;
using SixLabors.ImageSharp.PixelFormats;

namespace ShrinkIt.Tests;

public sealed class CompressionOrchestratorTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("shrinkit-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Fact]
    public async Task Jpeg_and_pdf_come_out_smaller_beside_the_originals()
    {
        var jpeg = MakeImage("photo.jpg", 300);
        var pdf = MakePdf("scan.pdf");

        var reports = await RunAsync(new CompressionSettings(), jpeg, pdf);

        Assert.Equal(
            [(jpeg, JobState.Running), (jpeg, JobState.Completed), (pdf, JobState.Running), (pdf, JobState.Completed)],
            reports.Select(r => (r.Item, r.State)));
        var image = reports[1].Result!;
        Assert.Equal(Path.Combine(_dir, "photo-compressed.jpg"), image.OutputPath);
        Assert.InRange(image.SavingsRatio, 0.01, 1);
        using (var output = Image.Load(image.OutputPath))
        {
            // 600 px at 300 dpi scaled to the default 150 dpi.
            Assert.Equal(300, output.Width);
            Assert.Equal(150, output.Metadata.HorizontalResolution, 1);
        }
        var document = reports[3].Result!;
        Assert.Equal(Path.Combine(_dir, "scan-compressed.pdf"), document.OutputPath);
        Assert.Equal(new FileInfo(document.OutputPath!).Length, document.CompressedBytes);
        Assert.True(document.CompressedBytes < pdf.OriginalSizeBytes);
    }

    [Fact]
    public async Task Custom_folder_is_created_and_gets_the_original_name()
    {
        var jpeg = MakeImage("photo.jpg", 300);
        var folder = Path.Combine(_dir, "out", "nested");
        var settings = new CompressionSettings { OutputMode = OutputMode.CustomFolder, CustomOutputFolder = folder };

        var reports = await RunAsync(settings, jpeg);

        Assert.Equal(Path.Combine(folder, "photo.jpg"), reports[^1].Result!.OutputPath);
        Assert.True(File.Exists(Path.Combine(folder, "photo.jpg")));
        Assert.Equal(jpeg.OriginalSizeBytes, new FileInfo(jpeg.FullPath).Length);
    }

    [Fact]
    public async Task Overwrite_replaces_the_original_and_leaves_no_temporary_file()
    {
        // PNG stores its resolution per metre, so this also covers the unit conversion.
        var png = MakeImage("diagram.png", 600);
        var settings = new CompressionSettings { OutputMode = OutputMode.Overwrite };

        var reports = await RunAsync(settings, png);

        Assert.Equal(JobState.Completed, reports[^1].State);
        Assert.Equal(png.FullPath, reports[^1].Result!.OutputPath);
        Assert.Equal(["diagram.png"], Directory.GetFiles(_dir).Select(Path.GetFileName));
        Assert.True(new FileInfo(png.FullPath).Length < png.OriginalSizeBytes);
        using var output = Image.Load(png.FullPath);
        Assert.Equal(150, output.Width);
    }

    [Fact]
    public async Task Damaged_file_fails_with_ghostscript_text_and_the_next_file_completes()
    {
        // Ghostscript repairs a damaged PDF, but fails on a file that is no PDF at all.
        File.WriteAllText(Path.Combine(_dir, "broken.pdf"), "this is not a document\n");
        var broken = FileItem.FromPath(Path.Combine(_dir, "broken.pdf"));
        var jpeg = MakeImage("photo.jpg", 300);

        var reports = await RunAsync(new CompressionSettings(), broken, jpeg);

        var failed = Assert.Single(reports, r => r.State == JobState.Failed);
        Assert.Same(broken, failed.Item);
        Assert.Contains("Error", failed.Result!.ErrorMessage);
        Assert.Null(failed.Result.OutputPath);
        Assert.False(File.Exists(Path.Combine(_dir, "broken-compressed.pdf")));
        Assert.Equal((jpeg, JobState.Completed), (reports[^1].Item, reports[^1].State));
    }

    [Fact]
    public async Task Cancelling_reports_unfinished_files_cancelled_and_throws()
    {
        var first = MakeImage("first.jpg", 300);
        var second = MakeImage("second.jpg", 300);
        using var cts = new CancellationTokenSource();
        var reports = new List<JobProgress>();
        var progress = new Recorder(reports, r =>
        {
            if (r.State == JobState.Completed) cts.Cancel();
        });

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
            new CompressionOrchestrator().RunAsync([first, second], new CompressionSettings(), progress, cts.Token));

        Assert.Equal(
            [(first, JobState.Running), (first, JobState.Completed), (second, JobState.Cancelled)],
            reports.Select(r => (r.Item, r.State)));
        Assert.False(File.Exists(Path.Combine(_dir, "second-compressed.jpg")));
    }

    private static async Task<List<JobProgress>> RunAsync(CompressionSettings settings, params FileItem[] files)
    {
        var reports = new List<JobProgress>();
        await new CompressionOrchestrator().RunAsync(files, settings, new Recorder(reports), CancellationToken.None);
        return reports;
    }

    /// <summary>A gradient with noise, 600 px square, stored at the given dpi in its own format.</summary>
    private FileItem MakeImage(string name, int dpi)
    {
        using var image = MakePixels(600);
        image.Metadata.ResolutionUnits = PixelResolutionUnit.PixelsPerInch;
        image.Metadata.HorizontalResolution = dpi;
        image.Metadata.VerticalResolution = dpi;
        var path = Path.Combine(_dir, name);
        if (name.EndsWith(".jpg")) image.Save(path, new JpegEncoder { Quality = 100 });
        else image.Save(path);
        return FileItem.FromPath(path);
    }

    /// <summary>One 2-inch page holding an 800 px JPEG, so its image is at 400 dpi.</summary>
    private FileItem MakePdf(string name)
    {
        using var image = MakePixels(800);
        using var jpeg = new MemoryStream();
        image.Save(jpeg, new JpegEncoder { Quality = 100 });
        var content = "q 144 0 0 144 0 0 cm /Im0 Do Q";
        List<byte[]> objects =
        [
            Encoding.ASCII.GetBytes("<< /Type /Catalog /Pages 2 0 R >>"),
            Encoding.ASCII.GetBytes("<< /Type /Pages /Kids [3 0 R] /Count 1 >>"),
            Encoding.ASCII.GetBytes("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 144 144] " +
                "/Resources << /XObject << /Im0 5 0 R >> >> /Contents 4 0 R >>"),
            Encoding.ASCII.GetBytes($"<< /Length {content.Length} >>\nstream\n{content}\nendstream"),
            [
                .. Encoding.ASCII.GetBytes("<< /Type /XObject /Subtype /Image /Width 800 /Height 800 " +
                    $"/ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length {jpeg.Length} >>\nstream\n"),
                .. jpeg.ToArray(),
                .. Encoding.ASCII.GetBytes("\nendstream"),
            ],
        ];

        var path = Path.Combine(_dir, name);
        using (var file = File.Create(path))
        {
            var offsets = new List<long>();
            file.Write(Encoding.ASCII.GetBytes("%PDF-1.4\n"));
            for (var i = 0; i < objects.Count; i++)
            {
                offsets.Add(file.Position);
                file.Write(Encoding.ASCII.GetBytes($"{i + 1} 0 obj\n"));
                file.Write(objects[i]);
                file.Write(Encoding.ASCII.GetBytes("\nendobj\n"));
            }
            var xref = file.Position;
            var table = new StringBuilder($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets) table.Append($"{offset:D10} 00000 n \n");
            table.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            file.Write(Encoding.ASCII.GetBytes(table.ToString()));
        }
        return FileItem.FromPath(path);
    }

    private static Image<Rgb24> MakePixels(int size)
    {
        var random = new Random(7);
        var image = new Image<Rgb24>(size, size);
        image.ProcessPixelRows(rows =>
        {
            for (var y = 0; y < size; y++)
            {
                var row = rows.GetRowSpan(y);
                for (var x = 0; x < size; x++)
                    row[x] = new Rgb24((byte)(x * 255 / size), (byte)(y * 255 / size), (byte)random.Next(256));
            }
        });
        return image;
    }

    /// <summary>Records on the reporting thread, unlike Progress, so the order is the order of the calls.</summary>
    private sealed class Recorder(List<JobProgress> reports, Action<JobProgress>? onReport = null) : IProgress<JobProgress>
    {
        public void Report(JobProgress value)
        {
            reports.Add(value);
            onReport?.Invoke(value);
        }
    }
}
