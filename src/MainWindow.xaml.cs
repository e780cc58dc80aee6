/*
 * Hosts the main view model and the shared license manager. Once loaded, it follows the system
 * theme, initializes the view model, opens the license dialog when the trial has ended, and then
 * checks for an update. The license dialog receives the view model's current state, and its final
 * state is pushed back into the view model after it closes. Dropped files are passed to the view
 * model as paths.
 */
using System.Windows;
using MiniSoft.Licensing;
using ShrinkIt.ViewModels;
using Velopack;
using Velopack.Sources;
using WpfUi = Wpf.Ui.Appearance;

namespace ShrinkIt;

public partial class MainWindow : Wpf.Ui.Controls.FluentWindow
{
    private readonly LicenseManager _licensing;

    public MainWindow(LicenseManager licensing)
    {
        _licensing = licensing;

        InitializeComponent();

        var title = "ShrinkIt " + AppVersion.Current;
        Title = title;
        AppTitleBar.Title = title;
        FooterTitle.Text = title + " - compress PDFs and images";

        DataContext = new MainViewModel(licensing);
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Follow the system dark/light mode and keep it in sync when the user changes it.
        WpfUi.ApplicationThemeManager.Apply(
            WpfUi.ApplicationThemeManager.GetSystemTheme() == WpfUi.SystemTheme.Dark
                ? WpfUi.ApplicationTheme.Dark
                : WpfUi.ApplicationTheme.Light,
            Wpf.Ui.Controls.WindowBackdropType.Mica);
        WpfUi.SystemThemeWatcher.Watch(this, Wpf.Ui.Controls.WindowBackdropType.Mica);

        // Skipped if the DataContext is not a MainViewModel; the update check still runs
        // afterwards.
        if (DataContext is MainViewModel vm)
        {
            await vm.InitializeAsync();
            // Trial ended: open the license dialog.
            if (vm.LicenseKind == LicenseKind.TrialExpired)
            {
                ShowLicenseDialog();
            }
        }

        // Awaited last, so any update prompt appears only after the modal license dialog has been
        // closed.
        await OfferUpdateAsync();
    }

    private void About_Click(object sender, RoutedEventArgs e) => ShowLicenseDialog();

    private void ShowLicenseDialog()
    {
        if (DataContext is not MainViewModel vm)
        {
            return;
        }

        var dialog = new LicenseWindow(_licensing, vm.CurrentLicenseState)
        {
            Owner = this,
        };
        dialog.ShowDialog();
        // Applied even when nothing changed, because the dialog's State is then still the state it
        // was given.
        vm.ApplyLicenseState(dialog.State);
    }

    // Checks for a newer version on launch and offers to download and restart into it.
    private async Task OfferUpdateAsync()
    {
        try
        {
            var source = new SimpleWebSource("https://updates.example/shrinkit");
            var manager = new UpdateManager(source);
            var update = await manager.CheckForUpdatesAsync();
            // Null means no newer release is available.
            if (update is null)
            {
                return;
            }

            var result = MessageBox.Show(
                this,
                $"Version {update.TargetFullRelease.Version} is available. Download and restart now?",
                "Update ShrinkIt",
                MessageBoxButton.YesNo,
                MessageBoxImage.Information);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            await manager.DownloadUpdatesAsync(update);
            // Exits and restarts into the downloaded version, so nothing after this call runs in
            // the current process.
            manager.ApplyUpdatesAndRestart(update);
        }
        catch (Exception)
        {
            // No network, no feed yet, or not installed via Velopack - skip silently.
        }
    }

    private void OnDragEnter(object sender, DragEventArgs e)
    {
        // Only file drops show the copy cursor; any other data is refused.
        e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop)
            ? DragDropEffects.Copy
            : DragDropEffects.None;
        e.Handled = true;
    }

    private void OnFilesDrop(object sender, DragEventArgs e)
    {
        if (DataContext is not MainViewModel vm)
        {
            return;
        }

        if (!e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            return;
        }

        // FileDrop data is an array of full file paths.
        var paths = (string[])e.Data.GetData(DataFormats.FileDrop);

        vm.AddPaths(paths);
        e.Handled = true;
    }
}
