/*
 * Backs the main window: it holds the queue of file items, the compression settings and the
 * license state, and exposes commands to add, remove, clear, compress, cancel and open files. A
 * compression run hands the queued files to CompressionOrchestrator and takes per-file updates
 * through an IProgress callback, which sets item state, overall progress and the summary. Derived
 * values such as HasFiles and SummaryText are not stored; they are recomputed from Files and
 * raised by hand when the collection or item states change. Command availability depends on
 * IsBusy, the file count and the license kind, and is refreshed when any of these change.
 */
using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using MiniSoft.Licensing;
using ShrinkIt.Models;
using ShrinkIt.Services;
using System.Diagnostics;

namespace ShrinkIt.ViewModels;

public partial class MainViewModel : ObservableObject
{
    private readonly LicenseManager _licensing;
    private readonly CompressionOrchestrator _orchestrator = new();
    /// <summary>
    /// Set only while a run is active: CompressAsync creates it and disposes and nulls it in its
    /// finally block, so Cancel does nothing outside a run.
    /// </summary>
    private CancellationTokenSource? _cts;

    public ObservableCollection<FileItemViewModel> Files { get; } = new();
    public CompressionSettings Settings { get; } = new();

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private double _overallProgress;

    [ObservableProperty]
    private string _statusMessage = "Add PDFs or images to get started.";

    [ObservableProperty]
    private LicenseKind _licenseKind = LicenseKind.TrialExpired;

    public LicenseState CurrentLicenseState { get; private set; } =
        new(LicenseKind.TrialExpired, null, "Trial ended. Enter a license key to compress.");

    public MainViewModel(LicenseManager licensing)
    {
        _licensing = licensing;
        // Blocks on the license lookup so that the license kind, status message and Compress
        // availability are already set when the constructor returns.
        ApplyLicense(licensing.GetStateAsync().GetAwaiter().GetResult());

        // The count-based properties cannot signal changes on their own, so every add, remove or
        // clear raises them again and re-evaluates Compress and Clear, whose CanExecute depend on
        // the count.
        Files.CollectionChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(HasFiles));
            OnPropertyChanged(nameof(TotalOriginalSize));
            OnPropertyChanged(nameof(TotalCompressedSize));
            OnPropertyChanged(nameof(HasCompletedResults));
            OnPropertyChanged(nameof(SummaryText));
            CompressCommand.NotifyCanExecuteChanged();
            ClearCommand.NotifyCanExecuteChanged();
        };
    }

    /// <summary>
    /// Forwards to Settings so bindings see changes through this view model; the equality check
    /// keeps an unchanged value from raising a change.
    /// </summary>
    public int Quality
    {
        get => Settings.Quality;
        set
        {
            if (Settings.Quality == value) return;
            Settings.Quality = value;
            OnPropertyChanged();
        }
    }

    public int MaxImageDpi
    {
        get => Settings.MaxImageDpi;
        set
        {
            if (Settings.MaxImageDpi == value) return;
            Settings.MaxImageDpi = value;
            OnPropertyChanged();
        }
    }

    public OutputMode OutputMode
    {
        get => Settings.OutputMode;
        set
        {
            if (Settings.OutputMode == value) return;
            Settings.OutputMode = value;
            OnPropertyChanged();
            // The mode decides both flags, so they are raised along with OutputMode.
            OnPropertyChanged(nameof(IsCustomFolderMode));
            OnPropertyChanged(nameof(WillOverwrite));
        }
    }

    public string? CustomOutputFolder
    {
        get => Settings.CustomOutputFolder;
        set
        {
            if (Settings.CustomOutputFolder == value) return;
            Settings.CustomOutputFolder = value;
            OnPropertyChanged();
        }
    }

    public bool IsCustomFolderMode => Settings.OutputMode == OutputMode.CustomFolder;
    public bool WillOverwrite => Settings.OutputMode == OutputMode.Overwrite;

    public bool HasFiles => Files.Count > 0;

    public bool HasCompletedResults =>
        Files.Any(f => f.State == JobState.Completed);

    public long TotalOriginalSize => Files.Sum(f => f.OriginalSizeBytes);

    /// <summary>
    /// Only completed items count, so sizes left on pending, failed or cancelled items do not enter
    /// the total.
    /// </summary>
    public long TotalCompressedSize =>
        Files
            .Where(f => f.State == JobState.Completed)
            .Sum(f => f.CompressedSizeBytes);

    public string SummaryText
    {
        get
        {
            // Example: five queued and none finished gives "5 file(s) queued."; after 3 complete
            // and 1 fails it gives "3 completed, 1 failed, 5 total.", with cancelled items showing
            // only in the total.
            if (Files.Count == 0) return "No files queued.";

            var done = Files.Count(f => f.State == JobState.Completed);
            var failed = Files.Count(f => f.State == JobState.Failed);
            if (done == 0 && failed == 0)
                return $"{Files.Count} file(s) queued.";

            return $"{done} completed, {failed} failed, {Files.Count} total.";
        }
    }

    [RelayCommand(CanExecute = nameof(CanModifyQueue))]
    private void AddFiles()
    {
        var dlg = new OpenFileDialog
        {
            Multiselect = true,
            Filter = "Supported files (*.pdf;*.jpg;*.jpeg;*.png;*.webp;*.tif;*.tiff;*.bmp;*.gif)|*.pdf;*.jpg;*.jpeg;*.png;*.webp;*.tif;*.tiff;*.bmp;*.gif|PDF files (*.pdf)|*.pdf|Image files|*.jpg;*.jpeg;*.png;*.webp;*.tif;*.tiff;*.bmp;*.gif|All files (*.*)|*.*"
        };

        if (dlg.ShowDialog() == true)
            AddPaths(dlg.FileNames);
    }

    [RelayCommand(CanExecute = nameof(CanClear))]
    private void Clear()
    {
        Files.Clear();
        StatusMessage = "Cleared. Add PDFs or images to get started.";
        OverallProgress = 0;
    }

    [RelayCommand]
    private void BrowseOutputFolder()
    {
        var dlg = new OpenFolderDialog
        {
            Title = "Choose output folder"
        };

        if (!string.IsNullOrWhiteSpace(CustomOutputFolder) && Directory.Exists(CustomOutputFolder))
            dlg.InitialDirectory = CustomOutputFolder;

        if (dlg.ShowDialog() == true)
            CustomOutputFolder = dlg.FolderName;
    }

    [RelayCommand(CanExecute = nameof(CanCompress))]
    private async Task CompressAsync()
    {
        // CanCompress also requires files; this check covers a call that bypasses it.
        if (Files.Count == 0) return;

        if (OutputMode == OutputMode.CustomFolder && string.IsNullOrWhiteSpace(CustomOutputFolder))
        {
            StatusMessage = "Please choose an output folder first.";
            return;
        }

        // Reset clears results from an earlier run so they do not mix into this run's counts and
        // totals.
        foreach (var f in Files)
            f.Reset();

        _cts = new CancellationTokenSource();
        IsBusy = true;
        OverallProgress = 0;
        StatusMessage = "Compressing...";
        NotifyCommandStates();

        var completedCount = 0;

        var progress = new Progress<JobProgress>(update =>
        {
            // Items are matched by path ignoring case, the same rule TryAdd uses to reject
            // duplicates; an update for an item no longer in Files is dropped.
            var vm = Files.FirstOrDefault(x =>
                string.Equals(x.FullPath, update.Item.FullPath, StringComparison.OrdinalIgnoreCase));
            if (vm == null) return;

            // IProgress already marshals to the captured sync context — just update directly
            vm.State = update.State;
            if (update.Result is not null)
                vm.ApplyResult(update.Result);

            if (update.State is JobState.Completed or JobState.Failed or JobState.Cancelled)
            {
                // Counts items that reached a final state; example: with 4 files, the third such
                // update sets progress to 0.75.
                completedCount++;
                OverallProgress = (double)completedCount / Files.Count;
            }

            OnPropertyChanged(nameof(TotalCompressedSize));
            OnPropertyChanged(nameof(HasCompletedResults));
            OnPropertyChanged(nameof(SummaryText));
        });

        try
        {
            // The orchestrator gets a list of the underlying file models rather than the
            // observable collection itself.
            var files = Files.Select(f => f.File).ToList();
            await _orchestrator.RunAsync(files, Settings, progress, _cts.Token);

            // Savings are clamped at zero per file, so a file that grew does not reduce the total:
            // 1000 to 600 bytes adds 400, 1000 to 1200 adds 0.
            var totalSaved = Files
                .Where(f => f.State == JobState.Completed)
                .Sum(f => Math.Max(0, f.OriginalSizeBytes - f.CompressedSizeBytes));

            StatusMessage = $"Done. Saved ~{FormatBytes(totalSaved)} across {Files.Count(f => f.State == JobState.Completed)} file(s).";
        }
        catch (OperationCanceledException)
        {
            StatusMessage = "Cancelled.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Error: " + ex.Message;
        }
        finally
        {
            // Runs after success, cancellation and error alike, so the busy flag clears and the
            // commands are refreshed again.
            IsBusy = false;
            _cts?.Dispose();
            _cts = null;
            NotifyCommandStates();
        }
    }

    [RelayCommand(CanExecute = nameof(CanCancel))]
    private void Cancel()
    {
        // Only requests cancellation; the running CompressAsync reports the outcome and releases
        // the source.
        _cts?.Cancel();
        StatusMessage = "Cancelling...";
    }

    [RelayCommand]
    private void OpenFile(FileItemViewModel item)
    {
        // Prefers the output file and falls back to the source only when OutputPath is null; if
        // the chosen file is missing, nothing opens.
        var path = item?.OutputPath ?? item?.FullPath;
        if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;

        try
        {
            // With UseShellExecute the file opens in its associated program; any launch error is
            // swallowed.
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
        catch { /* ignore */ }
    }

    [RelayCommand]
    private void RevealInExplorer(FileItemViewModel item)
    {
        var path = item?.OutputPath ?? item?.FullPath;
        if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;

        try
        {
            // The /select switch makes Explorer open the containing folder with the file selected;
            // the quotes keep paths with spaces intact.
            Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{path}\"") { UseShellExecute = true });
        }
        catch { /* ignore */ }
    }

    [RelayCommand]
    private void RemoveFile(FileItemViewModel item)
    {
        if (item is null) return;
        Files.Remove(item);
    }

    /// <summary>
    /// Folders are searched recursively and every file found goes through TryAdd; example: 3 added
    /// and 2 rejected gives "Added 3 file(s), skipped 2 unsupported.", and when nothing is added or
    /// skipped the status stays as it was.
    /// </summary>
    public void AddPaths(IEnumerable<string> paths)
    {
        var added = 0;
        var skipped = 0;

        foreach (var path in paths)
        {
            if (Directory.Exists(path))
            {
                foreach (var file in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories))
                {
                    if (TryAdd(file)) added++; else skipped++;
                }
                continue;
            }

            if (TryAdd(path)) added++; else skipped++;
        }

        if (added > 0)
            StatusMessage = skipped > 0
                ? $"Added {added} file(s), skipped {skipped} unsupported."
                : $"Added {added} file(s).";
        else if (skipped > 0)
            StatusMessage = $"Skipped {skipped} unsupported file(s).";
    }

    /// <summary>
    /// Rejects missing files, unsupported types and paths already queued (compared ignoring case),
    /// so "skipped" counts all of these; an exception while building the item also counts as a
    /// rejection.
    /// </summary>
    private bool TryAdd(string path)
    {
        if (!File.Exists(path)) return false;
        if (!FileKindExtensions.IsSupported(path)) return false;

        if (Files.Any(f => string.Equals(f.FullPath, path, StringComparison.OrdinalIgnoreCase)))
            return false;

        try
        {
            Files.Add(new FileItemViewModel(FileItem.FromPath(path)));
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Without a stored license the state set by the constructor stays; otherwise the license is
    /// validated, its state applied, and a validation error, when present, replaces the status
    /// text.
    /// </summary>
    public async Task InitializeAsync()
    {
        if (!_licensing.HasStoredLicense())
        {
            if (LicenseKind == LicenseKind.TrialExpired)
                StatusMessage = "Trial ended. Enter a license key to compress.";
            return;
        }

        var validation = await _licensing.ValidateAsync();
        ApplyLicense(validation.State);

        if (!validation.Success && validation.Error is not null)
        {
            StatusMessage = validation.Error;
        }
        else if (LicenseKind == LicenseKind.TrialExpired)
        {
            StatusMessage = "Trial ended. Enter a license key to compress.";
        }
    }

    public void ApplyLicenseState(LicenseState state)
    {
        ApplyLicense(state);
    }

    /// <summary>
    /// Every license change overwrites the status message: an expired trial gets the fixed prompt,
    /// and any other kind shows the state's own text. Setting LicenseKind also runs
    /// OnLicenseKindChanged, which refreshes Compress.
    /// </summary>
    private void ApplyLicense(LicenseState state)
    {
        CurrentLicenseState = state;
        LicenseKind = state.Kind;

        if (state.Kind == LicenseKind.TrialExpired)
        {
            StatusMessage = "Trial ended. Enter a license key to compress.";
        }
        else
        {
            StatusMessage = state.StatusText;
        }
    }

    private bool CanModifyQueue() => !IsBusy;
    // Clearing mid-run would drop the running files' updates and leave an empty summary.
    private bool CanClear() => CanModifyQueue() && HasFiles;
    /// <summary>
    /// Compress needs an idle view model, at least one file and any license kind except an expired
    /// trial.
    /// </summary>
    private bool CanCompress() => !IsBusy && Files.Count > 0 && LicenseKind != LicenseKind.TrialExpired;
    private bool CanCancel() => IsBusy;

    private void NotifyCommandStates()
    {
        AddFilesCommand.NotifyCanExecuteChanged();
        ClearCommand.NotifyCanExecuteChanged();
        CompressCommand.NotifyCanExecuteChanged();
        CancelCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// IsBusy feeds the CanExecute of all four commands, so every change to it refreshes them.
    /// </summary>
    partial void OnIsBusyChanged(bool value) => NotifyCommandStates();

    partial void OnLicenseKindChanged(LicenseKind value) => CompressCommand.NotifyCanExecuteChanged();

    /// <summary>
    /// Uses the same 1024-step scaling as ByteSizeConverter but stops at GB; example: 3,221,225,472
    /// bytes divides three times and prints "3 GB".
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        string[] units = ["B", "KB", "MB", "GB"];
        double value = bytes;
        int i = 0;

        while (value >= 1024 && i < units.Length - 1)
        {
            value /= 1024;
            i++;
        }

        return i == 0 ? $"{value:0} {units[i]}" : $"{value:0.##} {units[i]}";
    }
}
