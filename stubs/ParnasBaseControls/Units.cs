// Stand-in for the ParnasBaseControls library: measurement units, their UI labels and the
// conversion between power and voltage units at a given load resistance.
using System;

namespace ParnasBaseControls;

/// <summary>
/// Units of a spectrum reading. The callers spell several units more than one way (three
/// generations of names); each unit is declared once and the other spellings are aliases of it,
/// so that a value set under one name compares equal to the others.
/// </summary>
public enum TypeUnitMeasure
{
    // Power, logarithmic.
    /// <summary>dB relative to 1 mW (дБм).</summary>
    dB_mW,
    dBm = dB_mW,
    /// <summary>dB relative to 1 µW (дБмкВт; "dBmkVt" is the transliteration of "мкВт").</summary>
    dB_mkW,
    dBmkVt = dB_mkW,

    // Power, linear.
    /// <summary>Watt.</summary>
    W,
    Watt = W,
    /// <summary>Milliwatt.</summary>
    mW,

    // Voltage, logarithmic.
    /// <summary>dB relative to 1 mV (дБмВ).</summary>
    dB_mV,
    dBmV = dB_mV,
    /// <summary>dB relative to 1 µV (дБмкВ).</summary>
    dB_mkV,
    DbmkV = dB_mkV,
    /// <summary>dB relative to 1 µV/m (дБмкВ/м), field strength; converted numerically like dBµV
    /// (no antenna factor is applied).</summary>
    dBuV_m,
    DBMkVm = dBuV_m,

    // Voltage, linear.
    /// <summary>Volt.</summary>
    V,
    Volt = V,
    v = V,
    /// <summary>Millivolt.</summary>
    mV,
    mVolt = mV,
    m = mV,
    /// <summary>Microvolt (мкВ).</summary>
    mkV,
    uV = mkV,
    mkVolt = mkV,
    u = mkV,
    /// <summary>Nanovolt.</summary>
    nVolt,

    /// <summary>dB relative to the carrier. A relative level: converted numerically like dBm.</summary>
    dBc,
}

/// <summary>
/// The units offered to the user, each with the label shown for it (Item2).
/// </summary>
public static class TupleUnitMeasure
{
    public static readonly Tuple<TypeUnitMeasure, string> dB_mW = Tuple.Create(TypeUnitMeasure.dB_mW, "дБм");
    public static readonly Tuple<TypeUnitMeasure, string> mW = Tuple.Create(TypeUnitMeasure.mW, "мВт");
    public static readonly Tuple<TypeUnitMeasure, string> dB_mkV = Tuple.Create(TypeUnitMeasure.dB_mkV, "дБмкВ");
    public static readonly Tuple<TypeUnitMeasure, string> mkV = Tuple.Create(TypeUnitMeasure.mkV, "мкВ");
    public static readonly Tuple<TypeUnitMeasure, string> dB_mV = Tuple.Create(TypeUnitMeasure.dB_mV, "дБмВ");
    public static readonly Tuple<TypeUnitMeasure, string> mV = Tuple.Create(TypeUnitMeasure.mV, "мВ");
}

/// <summary>
/// Converts readings between units. Power and voltage are linked through the load resistance:
/// P = U² / R (U is the RMS voltage across R ohms).
/// </summary>
public static class ConverterUnitsMeasure
{
    /// <summary>Powers at or below zero are taken as this floor (−270 dBm) before a logarithm.</summary>
    private const double MinimumPowerWatts = 1e-30;

    private enum Kind { LogPower, LinearPower, LogVoltage, LinearVoltage }

    /// <summary>Kind of a unit and its reference (log units) or scale (linear units) in W or V.</summary>
    private static (Kind Kind, double Reference) Describe(TypeUnitMeasure unit) => unit switch
    {
        TypeUnitMeasure.dB_mW => (Kind.LogPower, 1e-3),
        TypeUnitMeasure.dBc => (Kind.LogPower, 1e-3),
        TypeUnitMeasure.dB_mkW => (Kind.LogPower, 1e-6),
        TypeUnitMeasure.W => (Kind.LinearPower, 1),
        TypeUnitMeasure.mW => (Kind.LinearPower, 1e-3),
        TypeUnitMeasure.dB_mV => (Kind.LogVoltage, 1e-3),
        TypeUnitMeasure.dB_mkV => (Kind.LogVoltage, 1e-6),
        TypeUnitMeasure.dBuV_m => (Kind.LogVoltage, 1e-6),
        TypeUnitMeasure.V => (Kind.LinearVoltage, 1),
        TypeUnitMeasure.mV => (Kind.LinearVoltage, 1e-3),
        TypeUnitMeasure.mkV => (Kind.LinearVoltage, 1e-6),
        TypeUnitMeasure.nVolt => (Kind.LinearVoltage, 1e-9),
        _ => throw new ArgumentOutOfRangeException(nameof(unit), unit, "Unknown unit"),
    };

    /// <summary>
    /// Converts <paramref name="value"/> from one unit to another at a load of
    /// <paramref name="ohms"/> (for example 0 dBm at 50 Ω = 223.6 mV = 107 dBµV).
    /// </summary>
    public static double Convert(double value, TypeUnitMeasure from, TypeUnitMeasure to, double ohms = 50)
    {
        if (from == to)
            return value;
        var (kindFrom, refFrom) = Describe(from);
        var (kindTo, refTo) = Describe(to);
        if (kindFrom == kindTo)
        {
            // Same quantity: a scale factor (linear) or a dB offset (logarithmic); keeps the sign.
            return kindFrom switch
            {
                Kind.LogPower => value + 10 * Math.Log10(refFrom / refTo),
                Kind.LogVoltage => value + 20 * Math.Log10(refFrom / refTo),
                _ => value * refFrom / refTo,
            };
        }
        return FromWatts(ToWatts(value, kindFrom, refFrom, ohms), kindTo, refTo, ohms);
    }

    /// <summary>Converts a reading in <paramref name="unit"/> to volts across <paramref name="ohms"/>.</summary>
    public static double ConvertToV(double value, TypeUnitMeasure unit, double ohms = 50)
        => Convert(value, unit, TypeUnitMeasure.V, ohms);

    /// <summary>Converts a voltage across <paramref name="ohms"/> to a reading in <paramref name="unit"/>.</summary>
    public static double ConvertFromV(double volts, TypeUnitMeasure unit, double ohms = 50)
        => Convert(volts, TypeUnitMeasure.V, unit, ohms);

    private static double ToWatts(double value, Kind kind, double reference, double ohms)
    {
        switch (kind)
        {
            case Kind.LogPower:
                return reference * Math.Pow(10, value / 10);
            case Kind.LinearPower:
                return value * reference;
            case Kind.LogVoltage:
                double u = reference * Math.Pow(10, value / 20);
                return u * u / ohms;
            default:
                double volts = value * reference;
                return volts * volts / ohms;
        }
    }

    private static double FromWatts(double watts, Kind kind, double reference, double ohms)
    {
        switch (kind)
        {
            case Kind.LogPower:
                return 10 * Math.Log10(Math.Max(watts, MinimumPowerWatts) / reference);
            case Kind.LinearPower:
                return watts / reference;
            case Kind.LogVoltage:
                return 10 * Math.Log10(Math.Max(watts, MinimumPowerWatts) * ohms / (reference * reference));
            default:
                return Math.Sqrt(Math.Max(watts, 0) * ohms) / reference;
        }
    }
}
