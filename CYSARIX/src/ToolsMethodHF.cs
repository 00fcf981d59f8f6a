/*
 * Supplies helpers for spectrum measurements: removing noise power from a measured level, joining
 * point lists ordered by their first value, building a frequency axis, finding the strongest bin
 * near a frequency, fixed ascending value tables, and frequency step plans. The step plan comes in
 * two matching forms. GetSteps returns the whole plan as (start, stop, step) ranges for a method
 * and a TypeNMD value, and GetStep looks up the step for one frequency with the same thresholds,
 * so a change to one must be copied to the other. GetFreqs and Automatic_Frequency_Adjustment both
 * map bin indexes to frequencies through Tools.GetFrequencyByIndex.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using DynamicData;
using MathNet.Numerics;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra.Complex;
using MathNet.Numerics.Statistics;
using ParnasAudio;
using ParnasBaseControls;
using ParnasCharts;
using System;
using System.Collections.Generic;
using System.Linq;
using static CYSARIX.ToolsMethodHF;

namespace CYSARIX;

public static class ToolsMethodHF
{
    /// <summary>
    /// Members carry explicit values 0 to 2, and GetSteps and GetStep branch on them.
    /// </summary>
    public enum TypeMethod
    {
        //ВЧО
        VCHO = 0,

        //ВЧН
        VCHN = 1,

        //ВЧП
        VCHP = 2
    }

    /// <summary>
    /// Both values are in the same units: dB when logScale is set, linear otherwise. The result is
    /// the signal power with the noise removed.
    /// </summary>
    public static double Psignal(double signalAndNoise, double noise, bool logScale)
    {
        // Powers are converted to linear, subtracted, then converted back. For example, 20 dB and
        // 10 dB give 100 - 10 = 90, which is about 19.54 dB. Equal inputs give -Infinity, and
        // signalAndNoise below noise gives NaN.
        if (logScale)
        {
            //Psn = 10*lg(10^(0.1*Pzn) – 10^(0.1*Pш));
            return 10 * Math.Log10(Math.Pow(10, 0.1 * signalAndNoise) - Math.Pow(10, 0.1 * noise));
        }

        // In linear units the powers are subtracted directly, so 100 and 10 give 90, and noise
        // above signalAndNoise gives a negative result rather than NaN.
        return signalAndNoise - noise;
    }

    /// <summary>
    /// Joins lists of (x, y) points into one array whose x (Item1) never steps back. A null
    /// argument gives an empty array, and a single list is copied as is with no check.
    /// </summary>
    public static (double, double)[] MergeVectors(params List<(double, double)>[]? vectors)
    {
        List<(double, double)> result = new List<(double, double)>();

        if (vectors != null)
        {
            if (vectors.Length == 1)
                return vectors[0].ToArray();

            foreach (List<(double, double)>? vector in vectors)
            {
                // A list is taken whole when the result is empty or when its first x lies strictly
                // after the last x kept. Otherwise it is filtered point by point against the last
                // x kept, which moves as points are added. Example: a result ending at x = 5 and a
                // list with x = 3, 5, 7 drops 3 and keeps 5 and 7, so an equal x can appear twice.
                if (result.Count > 0 && result.Last().Item1 < vector.First().Item1 || result.Count == 0)
                    result.AddRange(vector);
                else
                    for (int i = 0; i < vector.Count; i++)
                        if (result.Last().Item1 <= vector[i].Item1)
                            result.Add(vector[i]);
            }
        }

        return result.ToArray();
    }

    /// <summary>
    /// Builds the frequency of each bin from 0 to valuesCount - 1, and a count of zero gives an
    /// empty array.
    /// </summary>
    public static double[] GetFreqs(int valuesCount, double
        traceStartFrequency, double traceBinSize)
    {
        double[] freqs = new double[valuesCount];
        for (int i = 0; i < valuesCount; i++)
        {
            freqs[i] = Tools.GetFrequencyByIndex(i,
                traceStartFrequency, traceBinSize);
        }

        return freqs;
    }

    /// <summary>
    /// Returns the frequency of the largest spectrum value inside the open window centralFrequency
    /// ± span / 2. When no bin there beats the start value, it returns centralFrequency itself.
    /// </summary>
    public static double Automatic_Frequency_Adjustment(double[] spectrum, double centralFrequency, double startFrequency,
        double binSize, double span = 10_000)
    {
        double startSpan = centralFrequency - span / 2;
        double stopSpan = centralFrequency + span / 2;

        // The search starts from spectrum[0] whatever its frequency, so a bin in the window must
        // be strictly greater than spectrum[0] to be chosen. An empty spectrum throws here.
        double maxValue = spectrum[0];
        double maxValueFreq = centralFrequency;

        double frequency = 0;
        for (int i = 0; i < spectrum.Length; i++)
        {
            frequency = Tools.GetFrequencyByIndex(i, startFrequency, binSize);
            // Strict comparisons drop bins lying exactly on the window edges: with span 10,000 and
            // centralFrequency 1,000,000, only bins strictly between 995,000 and 1,005,000 count.
            // On ties the lowest-index bin wins.
            if ((startSpan < frequency && frequency < stopSpan) && spectrum[i] > maxValue)
            {
                maxValue = spectrum[i];
                maxValueFreq = frequency;
            }
        }

        return maxValueFreq;
    }

    /// <summary>
    /// Each property holds an ascending table. From Octave_1_3 through Octave_1_24, each table
    /// holds every value of the one before it and adds values in between, while Octave_1_1 shares
    /// no value with Octave_1_3. The setters are private, so outside code can read the arrays but
    /// not reassign them.
    /// </summary>
    public struct OctaveListLF
    {
        public static double[] Octave_1_1 { get; private set; } = { 125, 275, 525, 1025, 2075, 4175, 8375 };

        public static double[] Octave_1_3 { get; private set; } =
            [200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000, 10000];

        public static double[] Octave_1_6 { get; private set; } = {
            200, 223, 250, 280, 315, 355, 400, 445, 500, 560, 630, 710, 800, 890, 1000, 1120, 1250, 1400, 1600, 1790, 2000, 2240,
            2500, 2800, 3150, 3550, 4000, 4480, 5000, 5600, 6300, 7050, 8000, 8950, 10000, 11200
        };

        public static double[] Octave_1_12 { get; private set; } =
       [
            190, 200, 212, 223, 236, 250, 265, 280, 300, 315, 335, 355, 375, 400, 425, 445, 475, 500, 530, 560, 600, 630, 670,
            710, 750, 800, 850, 890, 950, 1000, 1060, 1120, 1180, 1250, 1320, 1400, 1500, 1600, 1700, 1790, 1900, 2000, 2120,
            2240, 2360, 2500, 2650, 2800, 3000, 3150, 3350, 3550, 3750, 4000, 4250, 4480, 4750, 5000, 5300, 5600, 6000, 6300,
            6700, 7050, 7500, 8000, 8500, 8950, 9500, 10000, 10600, 11200
        ];

        public static double[] Octave_1_24 { get; private set; } = {
            185, 190, 195, 200, 206, 212, 218, 223, 230, 236, 243, 250, 258, 265, 272, 280, 290, 300, 307, 315,
            325, 335, 345, 355, 365, 375, 387, 400, 412, 425, 437, 445, 462, 475, 487, 500, 515, 530, 545, 560,
            580, 600, 615, 630, 650, 670, 690, 710, 730, 750, 775, 800, 825, 850, 875, 890, 925, 950, 975, 1000,
            1030, 1060, 1090, 1120, 1150, 1180, 1220, 1250, 1280, 1320, 1360, 1400, 1450, 1500, 1550, 1600, 1650, 1700, 1750, 1790,
            1850, 1900, 1950, 2000, 2060, 2120, 2180, 2240, 2300, 2360, 2430, 2500, 2580, 2650, 2720, 2800, 2900, 3000, 3070, 3150,
            3250, 3350, 3450, 3550, 3650, 3750, 3870, 4000, 4120, 4250, 4370, 4480, 4620, 4750, 4870, 5000, 5150, 5300, 5450, 5600,
            5800, 6000, 6150, 6300, 6500, 6700, 6900, 7050, 7300, 7500, 7750, 8000, 8250, 8500, 8750, 8950, 9250, 9500, 9750, 10000,
            10300, 10600, 10900, 11200
        };
    }

    /// <summary>
    /// Returns the plan as (start, stop, step) tuples whose ranges are contiguous, with each stop
    /// being the next start, covering 9,000 to 10,000,000,000. A combination with no branch, such
    /// as FSB with VCHP, returns an empty list.
    /// </summary>
    public static List<(double, double, double)> GetSteps(TypeMethod typeMethod, TypeNMD typeNMD)
    {
        List<(double, double, double)> result = new List<(double, double, double)>();

        double start = 9_000;
        double stop = 10_000_000_000;

        if (typeNMD == TypeNMD.FSB)
        {
            if (typeMethod == TypeMethod.VCHO)
            {
                result.Add((start, 500_000_000, 1_000_000));
                result.Add((500_000_000, 1_000_000_000, 2_000_000));
                result.Add((1_000_000_000, stop, 3_000_000));

                return result;
            }

            if (typeMethod == TypeMethod.VCHN)
            {
                result.Add((start, 100_000, 5_000));
                result.Add((100_000, 10_000_000, 50_000));
                result.Add((10_000_000, 100_000_000, 500_000));
                result.Add((100_000_000, 500_000_000, 1_000_000));
                result.Add((500_000_000, stop, 2_000_000));

                return result;
            }
        }

        if (typeNMD == TypeNMD.FSTEK)
        {
            if (typeMethod == TypeMethod.VCHO)
            {
                result.Add((start, 300_000_000, 10_000_000));
                result.Add((300_000_000, stop, 20_000_000));
                return result;
            }

            if (typeMethod == TypeMethod.VCHP)
            {
                result.Add((start, 100_000_000, 5_000_000));
                result.Add((100_000_000, 300_000_000, 10_000_000));
                result.Add((300_000_000, stop, 20_000_000));
                return result;
            }

            if (typeMethod == TypeMethod.VCHN)
            {
                result.Add((start, 100_000, 30_000));
                result.Add((100_000, 1_000_000, 300_000));
                result.Add((1_000_000, 10_000_000, 3_000_000));
                result.Add((10_000_000, 100_000_000, 5_000_000));
                result.Add((100_000_000, 300_000_000, 10_000_000));
                result.Add((300_000_000, stop, 20_000_000));
                return result;
            }
        }

        return result;
    }

    /// <summary>
    /// Gives the step for one frequency using the thresholds of GetSteps, where each range includes
    /// its start and excludes its stop. Example: FSB, VCHN and 100,000,000 fail the 100,000,000
    /// test and return 1,000,000, as in the range starting there. Frequencies below 9,000 or above
    /// 10,000,000,000 still get the first or last step.
    /// </summary>
    public static double GetStep(double freq, TypeMethod typeMethod, TypeNMD typeNMD)
    {
        if (typeNMD == TypeNMD.FSB)
        {
            if (typeMethod == TypeMethod.VCHO)
            {
                if (freq < 500_000_000)
                    return 1_000_000;

                if (freq < 1_000_000_000)
                    return 2_000_000;

                if (freq >= 1_000_000_000)
                    return 3_000_000;
            }

            if (typeMethod == TypeMethod.VCHN)
            {
                if (freq < 100_000)
                    return 5_000;

                if (freq < 10_000_000)
                    return 50_000;

                if (freq < 100_000_000)
                    return 500_000;

                if (freq < 500_000_000)
                    return 1_000_000;

                if (freq >= 500_000_000)
                    return 2_000_000;
            }
        }

        if (typeNMD == TypeNMD.FSTEK)
        {
            if (typeMethod == TypeMethod.VCHO)
            {
                if (freq < 300_000_000)
                    return 10_000_000;

                if (freq >= 300_000_000)
                    return 20_000_000;
            }

            if (typeMethod == TypeMethod.VCHP)
            {
                if (freq < 100_000_000)
                    return 5_000_000;

                if (freq < 300_000_000)
                    return 10_000_000;

                if (freq >= 300_000_000)
                    return 20_000_000;
            }

            if (typeMethod == TypeMethod.VCHN)
            {
                if (freq < 100_000)
                    return 30_000;

                if (freq < 1_000_000)
                    return 300_000;

                if (freq < 10_000_000)
                    return 3_000_000;

                if (freq < 100_000_000)
                    return 5_000_000;

                if (freq < 300_000_000)
                    return 10_000_000;

                if (freq >= 300_000_000)
                    return 20_000_000;
            }
        }

        // This line is reached for the combinations that GetSteps leaves empty. It is also reached
        // for a NaN frequency, because NaN fails every comparison.
        return 0;
    }
}
