/*
 * Wraps one FileItem for display, passing its fixed file details through and holding observable
 * compression state and results. Callers set State themselves; ApplyResult copies result values in
 * but leaves State untouched, and Reset returns everything to Pending with empty results so the
 * item can run again.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ShrinkIt.Models;
using ShrinkIt.Services;

namespace ShrinkIt.ViewModels;

/// <summary>
/// View model for a single <see cref="FileItem"/> displayed in the file list.
/// Exposes observable job state and result values for the file's compression.
/// </summary>
public partial class FileItemViewModel : ObservableObject
{
    /// <summary>
    /// Changing State also raises change notifications for StatusText and IsCompleted, since both
    /// are computed from it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(IsCompleted))]
    private JobState _state;

    [ObservableProperty]
    private long _compressedSizeBytes;

    [ObservableProperty]
    private double _savingsRatio;

    [ObservableProperty]
    private string? _outputPath;

    [ObservableProperty]
    private string? _errorMessage;

    public FileItemViewModel(FileItem file)
    {
        File = file;
    }

    /// <summary>
    /// FileName, Directory, FullPath, Kind and OriginalSizeBytes read from this object and raise no
    /// change notifications of their own.
    /// </summary>
    public FileItem File { get; }

    // Convenience passthrough properties so bindings read cleanly.
    public string FileName => File.FileName;
    public string Directory => File.Directory;
    public string FullPath => File.FullPath;
    public FileKind Kind => File.Kind;
    public long OriginalSizeBytes => File.OriginalSizeBytes;

    public string KindLabel => File.Kind switch
    {
        FileKind.Image => "Image",
        FileKind.Pdf => "PDF",
        _ => "Unknown",
    };

    public string StatusText => State switch
    {
        JobState.Pending => "Pending",
        JobState.Running => "Compressing...",
        JobState.Completed => "Done",
        JobState.Failed => "Failed",
        JobState.Cancelled => "Cancelled",
        _ => "?",
    };

    public bool IsCompleted => State == JobState.Completed;

    /// <summary>
    /// Every field is overwritten, so a null ErrorMessage in the result clears any earlier error.
    /// </summary>
    public void ApplyResult(CompressionResult result)
    {
        CompressedSizeBytes = result.CompressedBytes;
        SavingsRatio = result.SavingsRatio;
        OutputPath = result.OutputPath;
        ErrorMessage = result.ErrorMessage;
    }

    public void Reset()
    {
        State = JobState.Pending;
        CompressedSizeBytes = 0;
        SavingsRatio = 0;
        OutputPath = null;
        ErrorMessage = null;
    }
}
