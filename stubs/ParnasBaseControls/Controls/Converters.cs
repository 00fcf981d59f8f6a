// Stand-in for the ParnasBaseControls library: value converters used by the views.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Data.Converters;

namespace ParnasBaseControls;

/// <summary>Multi-value converter: true when every bool among the values is true (non-bools are ignored).</summary>
public class IsVisibleConverter : IMultiValueConverter
{
    public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
        => values.OfType<bool>().All(b => b);
}

/// <summary>
/// Divides a frequency by ConverterParameter (default 1e6, Hz → MHz) and multiplies it back.
/// </summary>
public class ValueFrequencyConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (!TryGetNumber(value, out double number))
            return value;
        double result = number / Divisor(parameter);
        return targetType == typeof(string) ? result.ToString(culture) : result;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (!TryGetNumber(value, out double number))
            return value;
        return number * Divisor(parameter);
    }

    private static double Divisor(object parameter)
        => TryGetNumber(parameter, out double divisor) && divisor != 0 ? divisor : 1e6;

    private static bool TryGetNumber(object value, out double number)
    {
        switch (value)
        {
            case null:
                number = 0;
                return false;
            case string text:
                return Tools.ValueToDouble(text, out number);
            case IConvertible convertible:
                try
                {
                    number = convertible.ToDouble(CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException)
                {
                    number = 0;
                    return false;
                }
            default:
                number = 0;
                return false;
        }
    }
}
