/*
 * Turns a numeric byte count into a readable size string for WPF binding, dividing by 1024 until
 * the value fits a unit up to TB; null or non-numeric input gives an empty string, and converting
 * back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ShrinkIt.Converters;

public sealed class ByteSizeConverter : IValueConverter
{
    private static readonly string[] Units = ["B", "KB", "MB", "GB", "TB"];

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is null) return string.Empty;

        double v;
        try
        {
            v = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
        catch
        {
            return string.Empty;
        }

        if (v <= 0) return "0 B";

        int i = 0;
        // Example: 1536 divides once to 1.5 and prints "1.5 KB", while 500 stays at B and prints
        // "500 B" with no decimals; at TB the loop stops, so larger values just grow.
        while (v >= 1024 && i < Units.Length - 1)
        {
            v /= 1024;
            i++;
        }

        return i == 0 ? $"{v:0} {Units[i]}" : $"{v:0.##} {Units[i]}";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
