// Stand-in for WPF-UI's theme support: light or dark window colours that follow Windows' setting.
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using Wpf.Ui.Controls;

namespace Wpf.Ui.Appearance;

public enum ApplicationTheme
{
    Light,
    Dark,
}

public enum SystemTheme
{
    Light,
    Dark,
}

public static class ApplicationThemeManager
{
    /// <summary>Gives every open window the theme's background and text colour.</summary>
    public static void Apply(ApplicationTheme theme, WindowBackdropType backdrop)
    {
        var dark = theme == ApplicationTheme.Dark;
        var background = new SolidColorBrush(dark ? Color.FromRgb(32, 32, 32) : Color.FromRgb(243, 243, 243));
        var foreground = dark ? Brushes.White : Brushes.Black;
        foreach (Window window in Application.Current.Windows)
        {
            window.Background = background;
            window.Foreground = foreground;
        }
    }

    /// <summary>Windows' AppsUseLightTheme setting: 0 means dark; missing means light.</summary>
    public static SystemTheme GetSystemTheme() =>
        Registry.GetValue(
            @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Themes\Personalize",
            "AppsUseLightTheme",
            1) is 0
            ? SystemTheme.Dark
            : SystemTheme.Light;
}

public static class SystemThemeWatcher
{
    /// <summary>Applies the system theme again whenever the user's settings change, until the window closes.</summary>
    public static void Watch(Window window, WindowBackdropType backdrop)
    {
        UserPreferenceChangedEventHandler handler = (_, _) => window.Dispatcher.Invoke(() =>
            ApplicationThemeManager.Apply(
                ApplicationThemeManager.GetSystemTheme() == SystemTheme.Dark
                    ? ApplicationTheme.Dark
                    : ApplicationTheme.Light,
                backdrop));
        SystemEvents.UserPreferenceChanged += handler;
        // SystemEvents is static, so the handler would otherwise keep the closed window alive.
        window.Closed += (_, _) => SystemEvents.UserPreferenceChanged -= handler;
    }
}
