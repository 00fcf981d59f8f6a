/*
 * Sets up a detection view model that uses a current-collector analyser antenna and an inductor
 * generator, and gives it fixed detection and analyser defaults. The constructor sets both antenna
 * types and then calls Reset. Reset lets the base class restore its own state first, then
 * overrides the sweep range, limit, SNR span, step and the selected analyser's demodulation
 * settings. The static ViewModel field holds one instance that is reachable through the class and
 * stays null until something assigns it.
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
    public class DetectionVCHN_FSB
    {
        #region Свойства

        public static DetectionVCHN_FSBViewModel ViewModel;

        #endregion
        #region Конструкторы/Деструкторы

        public DetectionVCHN_FSB()
        {
        }

        #endregion
    }

    public class DetectionVCHN_FSBViewModel : DetectionFSBViewModel
    {
        #region Конструкторы/Деструкторы

        public DetectionVCHN_FSBViewModel() : base()
        {
            TypeAntennaAnalyser = TypeToolMeasure.CurrentCollector;
            TypeAntennaGenerator = TypeToolMeasure.Inductor;
            Reset();
        }

        #endregion

        #region Методы

        public override void Reset()
        {
            // Base defaults run first, so every assignment below replaces whatever base.Reset set
            // for the same property.
            base.Reset();
            StartFrequencyDetection = 10_000;
            StopFrequencyDetection = 400_000_000;
            Limit = 10;
            SpanSNR = 100;
            StepFrequencyDetection = 1_000_000;
            IsEnableAPCH = true;
            // When no analyser is selected, only the detection range and limits are reset and the
            // analyser keeps its settings.
            if (Analysers.Selected != null)
            {
                Analysers.Selected.Mode = TupleModeAnalyser.Demodulation;
                Analysers.Selected.CentralFrequency = 10_000_000;
                Analysers.Selected.Span = 5_000;
                Analysers.Selected.Resolution = 2;
                Analysers.Selected.IsAutoRefLevel = false;
                Analysers.Selected.RefLevel = 0;
                Analysers.Selected.UnitMeasure = TupleUnitMeasure.dB_mW;
                Analysers.Selected.TypeDemodulation = TupleDemodulationAnalyser.AM;
                Analysers.Selected.UnitMeasureDemodulation = TupleUnitMeasure.dB_mW;
            }
        }

        #endregion
    }
}
