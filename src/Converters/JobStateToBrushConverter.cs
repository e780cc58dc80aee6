/*
 * Picks one shared brush per job state for WPF binding, so each state gets its own colour in the
 * view; any value that is not a JobState, including null, gets the pending brush, as does any
 * state not listed in the switch.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using ShrinkIt.Services;

namespace ShrinkIt.Converters;

public sealed class JobStateToBrushConverter : IValueConverter
{
    private static readonly Brush PendingBrush  = new SolidColorBrush(Color.FromRgb(139, 139, 139));
    private static readonly Brush RunningBrush  = new SolidColorBrush(Color.FromRgb(0, 120, 212));
    private static readonly Brush CompletedBrush = new SolidColorBrush(Color.FromRgb(16, 124, 16));
    private static readonly Brush FailedBrush   = new SolidColorBrush(Color.FromRgb(196, 43, 28));
    private static readonly Brush CancelledBrush = new SolidColorBrush(Color.FromRgb(176, 111, 0));

    /// <summary>
    /// Freezing makes the static brushes immutable, which lets WPF share these single instances
    /// across all bindings and threads without change tracking.
    /// </summary>
    static JobStateToBrushConverter()
    {
        PendingBrush.Freeze();
        RunningBrush.Freeze();
        CompletedBrush.Freeze();
        FailedBrush.Freeze();
        CancelledBrush.Freeze();
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not JobState state) return PendingBrush;

        // Pending has no arm of its own and falls through to the default.
        return state switch
        {
            JobState.Running   => RunningBrush,
            JobState.Completed => CompletedBrush,
            JobState.Failed    => FailedBrush,
            JobState.Cancelled => CancelledBrush,
            _                  => PendingBrush
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
