/*
 * Modal dialog for activating or deactivating a license key. Each button runs its license call
 * through RunAsync, which locks the controls while it waits and then shows the returned state. The
 * caller reads State after the dialog closes to pick up any change.
 */
using System.Windows;
using MiniSoft.Licensing;

namespace ShrinkIt;

public partial class LicenseWindow : Window
{
    private readonly LicenseManager _licensing;

    /// <summary>
    /// Holds the last state shown. It starts as the state passed in and is replaced by every state
    /// given to ApplyState.
    /// </summary>
    public LicenseState State { get; private set; }

    public LicenseWindow(LicenseManager licensing, LicenseState state)
    {
        InitializeComponent();
        _licensing = licensing;
        State = state;
        ProductTitle.Text = "ShrinkIt";
        VersionText.Text = "Version " + AppVersion.Current;
        KeyBox.Text = string.Empty;
        ApplyState(state);
    }

    private async void Activate_Click(object sender, RoutedEventArgs e)
    {
        await RunAsync(() => _licensing.ActivateAsync(KeyBox.Text));
    }

    private async void Deactivate_Click(object sender, RoutedEventArgs e)
    {
        await RunAsync(() => _licensing.DeactivateAsync());
    }

    private async Task RunAsync(Func<Task<LicenseResult>> action)
    {
        ActivateButton.IsEnabled = false;
        DeactivateButton.IsEnabled = false;
        KeyBox.IsEnabled = false;
        try
        {
            var result = await action();
            // On failure the error text replaces the status line, but the returned state is still
            // applied.
            var detail = result.Success ? null : result.Error;
            ApplyState(result.State, detail);
        }
        finally
        {
            // This runs even if the call throws, and it re-enables the buttons from the last
            // applied State.
            KeyBox.IsEnabled = true;
            var active = State.Kind == LicenseKind.Licensed;
            ActivateButton.IsEnabled = !active;
            DeactivateButton.IsEnabled = active;
        }
    }

    private void ApplyState(LicenseState state, string? detail = null)
    {
        State = state;
        // An ended trial gets a fixed prompt instead of the state's own status text.
        StatusText.Text = detail
            ?? (state.Kind == LicenseKind.TrialExpired
                ? "Trial ended. Enter a license key to compress."
                : state.StatusText);

        // Only Licensed counts as active; any other kind offers activation and hides
        // deactivation.
        var active = state.Kind == LicenseKind.Licensed;
        ActivateButton.IsEnabled = !active;
        DeactivateButton.IsEnabled = active;
    }
}
