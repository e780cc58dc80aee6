// Stand-in for the MiniSoft.Licensing library. The EULA acceptance and the trial's start are kept
// per product under the user's local application data; the licence server can't be had, so this
// stand-in refuses every key and never answers Licensed.
using System.Globalization;

namespace MiniSoft.Licensing;

public enum LicenseKind
{
    Trial,
    TrialExpired,
    Licensed,
}

public sealed record LicenseState(LicenseKind Kind, DateTimeOffset? ExpiresAt, string StatusText);

public sealed record LicenseResult(bool Success, string? Error, LicenseState State);

public sealed class LicenseManager
{
    private static readonly TimeSpan TrialLength = TimeSpan.FromDays(14);

    private readonly string _folder;

    private LicenseManager(string folder)
    {
        _folder = folder;
    }

    private string EulaFile => Path.Combine(_folder, "eula-accepted");
    private string TrialFile => Path.Combine(_folder, "trial-start");

    public static LicenseManager Create(string product) =>
        new(Path.Combine(
            // Create: without it a missing folder gives "" and the files would land in the working folder.
            Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            product));

    public bool IsEulaAccepted() => File.Exists(EulaFile);

    public void AcceptEula()
    {
        Directory.CreateDirectory(_folder);
        File.WriteAllText(EulaFile, DateTimeOffset.Now.ToString("o", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// The trial runs from the first call on this PC. Completes at once, so a caller may block on
    /// it from the UI thread.
    /// </summary>
    public Task<LicenseState> GetStateAsync() => Task.FromResult(GetState());

    /// <summary>No key is ever accepted, so no licence is ever stored.</summary>
    public bool HasStoredLicense() => false;

    public Task<LicenseResult> ValidateAsync() =>
        Task.FromResult(new LicenseResult(false, "No license is activated on this PC.", GetState()));

    public Task<LicenseResult> ActivateAsync(string key) =>
        Task.FromResult(new LicenseResult(
            false,
            string.IsNullOrWhiteSpace(key)
                ? "Enter a license key."
                : "The license server refused this key.",
            GetState()));

    public Task<LicenseResult> DeactivateAsync() =>
        Task.FromResult(new LicenseResult(false, "No license is activated on this PC.", GetState()));

    private LicenseState GetState()
    {
        var now = DateTimeOffset.Now;
        if (!File.Exists(TrialFile))
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllText(TrialFile, now.ToString("o", CultureInfo.InvariantCulture));
        }

        // An unreadable start date counts as an ended trial rather than a new one.
        var start = DateTimeOffset.TryParse(
            File.ReadAllText(TrialFile), CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)
            ? parsed
            : DateTimeOffset.MinValue;
        var expiresAt = start + TrialLength;

        if (now >= expiresAt)
            return new LicenseState(LicenseKind.TrialExpired, expiresAt, "Trial ended. Enter a license key to compress.");

        var daysLeft = (int)Math.Ceiling((expiresAt - now).TotalDays);
        return new LicenseState(LicenseKind.Trial, expiresAt, $"Trial: {daysLeft} day(s) left.");
    }
}
