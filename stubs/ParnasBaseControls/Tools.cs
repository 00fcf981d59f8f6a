// Stand-in for the ParnasBaseControls library: trace index/frequency maths, the SNR of a test
// tone, running averaging of traces and number <-> text helpers.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ParnasBaseControls;

public static class Tools
{
    /// <summary>
    /// Index of the trace bin nearest to <paramref name="frequency"/> in a trace whose bin 0 is at
    /// <paramref name="traceStart"/> and whose bins are <paramref name="binSize"/> apart. Not
    /// clamped: a frequency outside the trace gives an index outside it.
    /// </summary>
    public static int GetIndexByFrequency(double frequency, double traceStart, double binSize)
        => (int)Math.Round((frequency - traceStart) / binSize);

    /// <summary>Frequency of trace bin <paramref name="index"/>: traceStart + index · binSize.</summary>
    public static double GetFrequencyByIndex(int index, double traceStart, double binSize)
        => traceStart + index * binSize;

    /// <summary>
    /// Signal-to-noise ratio, in dB, of the test tone in a demodulated (LF) spectrum.
    /// How the caller (DetectionFSBViewModel.GetMeasure) is read:
    /// <list type="bullet">
    /// <item><paramref name="spectrum_mkV"/> is the one-sided amplitude spectrum of the demodulated
    /// signal in µV; bin i lies at i · <paramref name="resolution"/> Hz (bin 0 is DC), the same
    /// indexing the caller uses for its own "signal and noise" reading.</item>
    /// <item><paramref name="fLF"/> is the tone; <paramref name="spanSNR"/> (Hz) is the width of the
    /// band around it in which noise is measured, the band its span marker shows centred on the
    /// tone, i.e. fLF ± spanSNR/2 (at least two bins each side).</item>
    /// <item>Signal = largest bin within ±1 bin of the tone (the tone may fall between bins);
    /// noise = RMS of the other bins of the band (DC excluded). Result = 20·log10(signal/noise),
    /// which the caller stores in its "С/Ш, дБ" column and clamps at 0.</item>
    /// </list>
    /// Throws <see cref="ArgumentOutOfRangeException"/> when the tone lies outside the spectrum
    /// (the caller treats any exception as a failed measurement).
    /// </summary>
    public static double SNR(double[] spectrum_mkV, double fLF, double spanSNR, double resolution)
    {
        if (spectrum_mkV == null || spectrum_mkV.Length == 0 || resolution <= 0)
            throw new ArgumentException("Empty spectrum or resolution not positive");
        int k = (int)Math.Round(fLF / resolution);
        if (k < 0 || k >= spectrum_mkV.Length)
            throw new ArgumentOutOfRangeException(nameof(fLF), fLF, "The tone lies outside the spectrum");

        double signal = 0;
        for (int i = Math.Max(0, k - 1); i <= Math.Min(spectrum_mkV.Length - 1, k + 1); i++)
            signal = Math.Max(signal, Math.Abs(spectrum_mkV[i]));

        int half = Math.Max(2, (int)Math.Round(spanSNR / 2 / resolution));
        double sumSquares = 0;
        int count = 0;
        for (int i = Math.Max(1, k - half); i <= Math.Min(spectrum_mkV.Length - 1, k + half); i++)
        {
            if (Math.Abs(i - k) <= 1)
                continue;
            sumSquares += spectrum_mkV[i] * spectrum_mkV[i];
            count++;
        }
        if (count == 0 || signal <= 0)
            return 0;
        double noise = Math.Max(Math.Sqrt(sumSquares / count), 1e-12);
        return 20 * Math.Log10(signal / noise);
    }

    /// <summary>
    /// Running average of traces. <paramref name="previous"/> is the average of
    /// <paramref name="count"/> traces so far; the new trace gets weight 1/(n+1) with
    /// n = min(count, max − 1): a plain mean until <paramref name="max"/> traces have been
    /// averaged, then an exponential average over about <paramref name="max"/> traces. A previous
    /// trace of another length (span or mode changed) is dropped and the new trace returned.
    /// </summary>
    public static List<double> AveragingArray(List<double> previous, double[] next, int count, int max)
    {
        next ??= Array.Empty<double>();
        int n = Math.Min(count, Math.Max(max - 1, 0));
        if (previous == null || previous.Count != next.Length || n <= 0)
            return new List<double>(next);
        var result = new List<double>(next.Length);
        for (int i = 0; i < next.Length; i++)
            result.Add((previous[i] * n + next[i]) / (n + 1));
        return result;
    }

    /// <summary>
    /// Text of a reading for a marker: two decimals, or three significant digits in exponent form
    /// for very small linear values (current culture).
    /// </summary>
    public static string ValueToString(double value)
    {
        if (double.IsNaN(value) || double.IsInfinity(value))
            return value.ToString(CultureInfo.CurrentCulture);
        return value == 0 || Math.Abs(value) >= 0.01
            ? value.ToString("0.##", CultureInfo.CurrentCulture)
            : value.ToString("0.##E+0", CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// Parses a number written with either '.' or ',' as the decimal separator (spaces allowed as
    /// digit-group separators). Usable as <c>Tools.ValueToDouble(s, out v)</c> or <c>s.ValueToDouble(out v)</c>.
    /// </summary>
    public static bool ValueToDouble(this string text, out double value)
    {
        value = 0;
        if (string.IsNullOrWhiteSpace(text))
            return false;
        string normalized = text.Trim().Replace(" ", "").Replace("\u00A0", "").Replace(',', '.');
        return double.TryParse(normalized, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }
}
