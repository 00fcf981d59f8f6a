/*
 * Configures a research view model with electric antennas for both the analyser and the generator.
 * The constructor sets both antenna types and then calls Reset. Reset restores base defaults,
 * chooses the one-third-octave LF list and, when an analyser is selected, switches it to sweeping
 * with manual reference level, RBW and VBW, microvolt units and an average detector. The static
 * ViewModel field gives shared access to one instance and stays null until assigned.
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
    public class ResearchVCHO_FSB
    {
        #region Свойства

        public static ResearchVCHO_FSBViewModel ViewModel;
        #endregion
        #region Конструкторы/Деструкторы

        public ResearchVCHO_FSB()
        {
        }

        #endregion
    }

    public class ResearchVCHO_FSBViewModel : ResearchFSBViewModel
    {
        #region Конструкторы/Деструкторы

        public ResearchVCHO_FSBViewModel() : base()
        {
            TypeAntennaAnalyser = TypeToolMeasure.Electric;
            TypeAntennaGenerator = TypeToolMeasure.Electric;
            Reset();
        }

        #endregion

        #region Методы

        public override void Reset()
        {
            // The base reset must run first; otherwise it could overwrite the settings applied
            // here.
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
                Analysers.Selected.IsAutoRBW = false;
                Analysers.Selected.RBW = 10;
                Analysers.Selected.IsAutoVBW = false;
                Analysers.Selected.VBW = 10;
                Analysers.Selected.Detector = TupleDetectorAnalyser.Average;
                // This line has to follow the CentralFrequency assignment so that the HF frequency
                // matches the analyser's new center. It is skipped when no analyser is selected.
                CurrentFrequencyHF = Analysers.Selected.CentralFrequency;
            }
        }

        #endregion
    }
}
