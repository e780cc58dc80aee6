using System.IO;
using ShrinkIt.Models;

namespace ShrinkIt.Services;

public sealed class CompressionOrchestrator
{
    /// <summary>
    /// Compresses the files one by one. A failed file is reported and the run goes on; on
    /// cancellation every unfinished file is reported Cancelled and OperationCanceledException is
    /// thrown.
    /// </summary>
    public async Task RunAsync(
        IReadOnlyList<FileItem> files,
        CompressionSettings settings,
        IProgress<JobProgress> progress,
        CancellationToken token)
    {
        for (var i = 0; i < files.Count; i++)
        {
            var file = files[i];
            try
            {
                token.ThrowIfCancellationRequested();
                progress.Report(new JobProgress(file, JobState.Running));

                var outputPath = GetOutputPath(file, settings);
                // Off the calling thread, so the UI stays responsive during a long file.
                await Task.Run(() => CompressToAsync(file, outputPath, settings, token), token);

                var compressed = new FileInfo(outputPath).Length;
                var ratio = 1 - (double)compressed / file.OriginalSizeBytes;
                progress.Report(new JobProgress(file, JobState.Completed,
                    new CompressionResult(compressed, ratio, outputPath, null)));
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                for (var j = i; j < files.Count; j++)
                    progress.Report(new JobProgress(files[j], JobState.Cancelled));
                throw;
            }
            catch (Exception ex)
            {
                progress.Report(new JobProgress(file, JobState.Failed,
                    new CompressionResult(0, 0, null, ex.Message)));
            }
        }
    }

    private static string GetOutputPath(FileItem file, CompressionSettings settings) =>
        settings.OutputMode switch
        {
            OutputMode.Overwrite => file.FullPath,
            OutputMode.CustomFolder => Path.Combine(
                Directory.CreateDirectory(settings.CustomOutputFolder!).FullName, file.FileName),
            _ => Path.Combine(file.Directory,
                Path.GetFileNameWithoutExtension(file.FileName) + "-compressed" + Path.GetExtension(file.FileName)),
        };

    /// <summary>
    /// Writes a temporary file beside the output and moves it into place only when complete, so an
    /// original is never replaced by a partial or failed result.
    /// </summary>
    private static async Task CompressToAsync(
        FileItem file, string outputPath, CompressionSettings settings, CancellationToken token)
    {
        var temp = outputPath + ".tmp";
        try
        {
            if (file.Kind == FileKind.Pdf)
                await PdfCompressor.CompressAsync(file.FullPath, temp, settings, token);
            else
                await ImageCompressor.CompressAsync(file.FullPath, temp, settings, token);

            File.Move(temp, outputPath, overwrite: true);
        }
        finally
        {
            File.Delete(temp);
        }
    }
}
