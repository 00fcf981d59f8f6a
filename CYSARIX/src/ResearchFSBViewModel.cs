/*
 * Extends the FSTEK research model with FSB-specific result handling and a signal-to-noise
 * calculation. The constructor swaps the result table's file extensions for "rfsb" import and
 * export and drops the SNR column. CalculateValues reads the selected analyser's log flag and
 * passes it to the static calculation, which compares the left and right carriers and keeps the
 * one with the better ratio.
 */
using CommunityToolkit.Mvvm.Messaging;
using DynamicData;
using AlmeRa;
using ParnasBaseControls;
using ParnasCharts;
using System;
using System.Collections.Generic;
using System.Linq;
using static CYSARIX.MethodHFViewModel;

namespace CYSARIX
{
    public class ResearchFSBViewModel : ResearchFSTEKViewModel
    {
        #region Construct/Destruct

        public ResearchFSBViewModel() : base()
        {
            TableResult.ResetExtensions();
            TableResult.AddImportXml("rfsb");
            TableResult.AddExportXml("rfsb");
            TableResult.Columns.Remove(Column_SNR);
        }

        #endregion

        #region Methods

        public override void CalculateValues(Measurement measureSignalAndNoise, Measurement measureNoise)
        {
            // Expects Analysers.Selected to be set, because IsLog is read without a null check.
            bool isLog = Analysers.Selected.IsLog;
            CalculateValuesResearchFSB(measureSignalAndNoise, measureNoise, isLog, out double signal, out double noise, out double snr);
            ValueSignalAndNoise = signal; ValueNoise = noise; ValueSNR = snr;
        }

        public static void CalculateValuesResearchFSB(Measurement measureSignalAndNoise, Measurement measureNoise, bool isLog, out double signal, out double noise, out double snr)
        {
            // Each side's ratio comes from the signal-plus-noise reading and the noise-only
            // reading of the same carrier.
            double snrLeft = GetSNR(measureSignalAndNoise.ValueCarrierLeft, measureNoise.ValueCarrierLeft, isLog);
            double snrRight = GetSNR(measureSignalAndNoise.ValueCarrierRight, measureNoise.ValueCarrierRight, isLog);

            double[] sourceDB = { snrLeft, snrRight };

            // Picks the first index holding the maximum, so a tie goes to the left carrier. For
            // example, left 12.3 and right 15.7 give index 1, and the right carrier's readings and
            // 15.7 are returned.
            switch (sourceDB.IndexOf(sourceDB.Max()))
            {
                case 0: { signal = measureSignalAndNoise.ValueCarrierLeft; noise = measureNoise.ValueCarrierLeft; snr = snrLeft; break; }
                case 1: { signal = measureSignalAndNoise.ValueCarrierRight; noise = measureNoise.ValueCarrierRight; snr = snrRight; break; }
                // Reached only if the index is neither 0 nor 1, and it zeroes all three outputs.
                default: { signal = 0; noise = 0; snr = 0; break; }
            }
            // Signal and noise are rounded to two decimals only in log mode, while snr is always
            // rounded.
            signal = (isLog ? Math.Round(signal, 2) : signal);
            noise = (isLog ? Math.Round(noise, 2) : noise);
            snr = Math.Round(snr, 2);
        }

        #endregion
    }
}
