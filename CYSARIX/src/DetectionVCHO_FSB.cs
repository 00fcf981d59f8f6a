/*
 * Sets up a detection view model that uses electric antennas on both the analyser and generator
 * sides, and gives it a higher detection band than the inductive variant. Construction sets the
 * antenna types and then calls Reset. Reset restores base defaults and then applies the fixed
 * range, limit, step and AM demodulation settings to the selected analyser. The static ViewModel
 * field exposes a single shared instance and is null until assigned.
 */
using CommunityToolkit.Mvvm.Messaging;
using AlmeRa;
using ParnasBaseControls;
using ParnasCharts;
using ParnasPeripheralDevices;
using System;
using static CYSARIX.MethodHFViewModel;

namespace CYSARIX
{
    public class DetectionVCHO_FSB
    {
        #region Свойства

        public static DetectionVCHO_FSBViewModel ViewModel;

        #endregion
        #region Конструкторы/Деструкторы

        public DetectionVCHO_FSB()
        {
        }

        #endregion
    }

    public class DetectionVCHO_FSBViewModel : DetectionFSBViewModel
    {
        #region Конструкторы/Деструкторы

        public DetectionVCHO_FSBViewModel() : base()
        {
            TypeAntennaAnalyser = TypeToolMeasure.Electric;
            TypeAntennaGenerator = TypeToolMeasure.Electric;
            Reset();
        }

        #endregion

        #region Методы

        public override void Reset()
        {
            // Called before the overrides so the values below win over any base defaults for the
            // same properties.
            base.Reset();
            StartFrequencyDetection = 100_000_000;
            StopFrequencyDetection = 4_000_000_000;
            Limit = 10;
            SpanSNR = 100;
            StepFrequencyDetection = 1_000_000;
            IsEnableAPCH = true;
            // With no selected analyser, the detection parameters above still apply; only the
            // per-analyser settings are skipped.
            if (Analysers.Selected != null)
            {
                Analysers.Selected.Mode = TupleModeAnalyser.Demodulation;
                Analysers.Selected.CentralFrequency = 430_000_000;
                Analysers.Selected.Span = 5_000;
                Analysers.Selected.IsAutoRefLevel = false;
                Analysers.Selected.RefLevel = 0;
                Analysers.Selected.Resolution = 2;
                Analysers.Selected.UnitMeasure = TupleUnitMeasure.dB_mW;
                Analysers.Selected.TypeDemodulation = TupleDemodulationAnalyser.AM;
                Analysers.Selected.UnitMeasureDemodulation = TupleUnitMeasure.dB_mW;
            }
        }

        #endregion
    }
}
