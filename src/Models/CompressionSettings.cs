namespace ShrinkIt.Models;

/// <summary>
/// Mutable because MainViewModel writes its settings straight into the instance it hands to the
/// orchestrator.
/// </summary>
public sealed class CompressionSettings
{
    /// <summary>JPEG-style 1-100, used for JPEG and WebP files and for the images inside PDFs.</summary>
    public int Quality { get; set; } = 75;

    public int MaxImageDpi { get; set; } = 150;

    public OutputMode OutputMode { get; set; } = OutputMode.SameFolder;

    /// <summary>Read only in CustomFolder mode.</summary>
    public string? CustomOutputFolder { get; set; }
}
