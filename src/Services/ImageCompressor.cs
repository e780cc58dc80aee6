using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Formats.Webp;
using SixLabors.ImageSharp.Metadata;
using SixLabors.ImageSharp.Processing;
using ShrinkIt.Models;

namespace ShrinkIt.Services;

internal static class ImageCompressor
{
    /// <summary>Re-encodes the image in its own format, scaled down to MaxImageDpi first.</summary>
    public static async Task CompressAsync(
        string source, string target, CompressionSettings settings, CancellationToken token)
    {
        await using var stream = File.OpenRead(source);
        var (image, format) = await Image.LoadWithFormatAsync(stream, token);
        using (image)
        {
            LimitResolution(image, settings.MaxImageDpi);
            await image.SaveAsync(target, GetEncoder(format, settings.Quality), token);
        }
    }

    /// <summary>
    /// Each axis stored above maxDpi shrinks by maxDpi/dpi, so the printed size stays the same.
    /// An image with no physical resolution (aspect ratio only) is left as it is.
    /// </summary>
    private static void LimitResolution(Image image, int maxDpi)
    {
        var metadata = image.Metadata;
        var dpiX = ToDpi(metadata.HorizontalResolution, metadata.ResolutionUnits);
        var dpiY = ToDpi(metadata.VerticalResolution, metadata.ResolutionUnits);
        if (dpiX <= maxDpi && dpiY <= maxDpi) return;

        var scaleX = Math.Min(1, maxDpi / dpiX);
        var scaleY = Math.Min(1, maxDpi / dpiY);
        var width = Math.Max(1, (int)Math.Round(image.Width * scaleX));
        var height = Math.Max(1, (int)Math.Round(image.Height * scaleY));
        image.Mutate(x => x.Resize(width, height));

        metadata.ResolutionUnits = PixelResolutionUnit.PixelsPerInch;
        metadata.HorizontalResolution = dpiX * scaleX;
        metadata.VerticalResolution = dpiY * scaleY;
    }

    private static double ToDpi(double value, PixelResolutionUnit unit) => unit switch
    {
        PixelResolutionUnit.PixelsPerInch => value,
        PixelResolutionUnit.PixelsPerCentimeter => value * 2.54,
        PixelResolutionUnit.PixelsPerMeter => value * 0.0254,
        _ => 0,
    };

    private static IImageEncoder GetEncoder(IImageFormat format, int quality) => format switch
    {
        JpegFormat => new JpegEncoder { Quality = quality },
        WebpFormat => new WebpEncoder { Quality = quality },
        PngFormat => new PngEncoder { CompressionLevel = PngCompressionLevel.BestCompression },
        // TIFF, BMP and GIF have no quality setting: their own encoders as configured.
        _ => Configuration.Default.ImageFormatsManager.FindEncoder(format),
    };
}
