/*
 * Configures a research view model for a current-collector analyser antenna and an inductor
 * generator. The constructor sets both antenna types and then calls Reset. Reset restores the base
 * state, selects the one-third-octave LF list and puts the selected analyser into sweeping mode
 * with fixed span, reference level, units, bandwidths and average detector. The static ViewModel
 * field holds one shared instance and is null until assigned.
 */
using CommunityToolkit.Mvvm.Messaging;
using DynamicData;
using AlmeRa;
using ParnasBaseControls;
using ParnasCharts;
using System;
using static CYSARIX.MethodHFViewModel;

namespace CYSARIX
{
    public class ResearchVCHN_FSB
    {
        #region Свойства

        public static ResearchVCHN_FSBViewModel ViewModel;
        #endregion
        #region Конструкторы/Деструкторы

        public ResearchVCHN_FSB()
        {
        }

        #endregion
    }

    public class ResearchVCHN_FSBViewModel : ResearchFSBViewModel
    {
        #region Конструкторы/Деструкторы

        public ResearchVCHN_FSBViewModel() : base()
        {
            TypeAntennaAnalyser = TypeToolMeasure.CurrentCollector;
            TypeAntennaGenerator = TypeToolMeasure.Inductor;
            Reset();
        }
        #endregion

        #region Методы

        public override void Reset()
        {
            // The base defaults come first, so everything set below overrides them.
            base.Reset();
            TypeListLF = TupleListFreuencyLF.Octave_1_3;
            if (Analysers.Selected != null)
            {
                Analysers.Selected.Mode = TupleModeAnalyser.Sweeping;
                Analysers.Selected.CentralFrequency = 100_000_000;
                Analysers.Selected.Span = 10_000;
                Analysers.Selected.IsAutoRefLevel = false;
                Analysers.Selected.RefLevel = 0;
                Analysers.Selected.UnitMeasure = TupleUnitMeasure.mkV;
                Analysers.Selected.RBW = 10;
                Analysers.Selected.IsAutoRBW = false;
                Analysers.Selected.VBW = 10;
                Analysers.Selected.IsAutoVBW = false;
                Analysers.Selected.Detector = TupleDetectorAnalyser.Average;
                // Copies the central frequency only after it has been assigned above, so
                // CurrentFrequencyHF starts at 100_000_000. With no selected analyser it is left
                // unchanged.
                CurrentFrequencyHF = Analysers.Selected.CentralFrequency;
            }
        }

        #endregion
    }
}
