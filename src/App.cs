/*
 * Runs the Velopack hook handler, then starts the WPF app, which requires EULA acceptance before
 * it creates the main window with a shared license manager.
 */
using System.Windows;
using MiniSoft.Licensing;
using Velopack;

namespace ShrinkIt;

public partial class App : Application
{
    [STAThread]
    public static void Main()
    {
        // This runs before any WPF object exists, so Velopack's install and update hooks are
        // handled first.
        VelopackApp.Build().Run();

        var app = new App();
        app.InitializeComponent();
        app.Run();
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        var licensing = LicenseManager.Create("ShrinkIt");

        if (!licensing.IsEulaAccepted())
        {
            if (new EulaWindow().ShowDialog() != true)
            {
                Shutdown();
                return;
            }
            licensing.AcceptEula();
        }

        var window = new MainWindow(licensing);
        MainWindow = window;
        // OnExplicitShutdown in App.xaml keeps the app alive while the EULA dialog closes.
        ShutdownMode = ShutdownMode.OnMainWindowClose;
        window.Show();
    }
}
