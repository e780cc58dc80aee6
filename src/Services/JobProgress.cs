using ShrinkIt.Models;

namespace ShrinkIt.Services;

/// <summary>
/// SavingsRatio is 1 - compressed/original, negative when the file grew. A failed file has only
/// ErrorMessage.
/// </summary>
public sealed record CompressionResult(
    long CompressedBytes,
    double SavingsRatio,
    string? OutputPath,
    string? ErrorMessage);

/// <summary>Result is set for Completed and Failed.</summary>
public sealed record JobProgress(FileItem Item, JobState State, CompressionResult? Result = null);
