/*
 * Sets up an automatic research model that reads through the current collector and drives the
 * inductor, and whose Reset restores its frequency range, LF list and analyser settings after the
 * base defaults.
 */
using System;

namespace CYSARIX;

public class AutoResearchVCHN_FSTEK
{
    public static AutoResearchVCHN_FSTEKViewModel ViewModel;
}

public class AutoResearchVCHN_FSTEKViewModel : AutoResearchFSTEKViewModel
{
    public AutoResearchVCHN_FSTEKViewModel()
    {
        TypeAntennaAnalyser = ParnasBaseControls.TypeToolMeasure.CurrentCollector;
        TypeAntennaGenerator = ParnasBaseControls.TypeToolMeasure.Inductor;
    }

    /// <summary>
    /// Runs base.Reset first, so every value set below overrides the base defaults.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        StartFrequencyDetection = 1e4;
        StopFrequencyDetection = 4e8;
        TypeListLF = TupleListFreuencyLF.Octave_1_1;
        // Switcher
        TypeAntennaAnalyser = ParnasBaseControls.TypeToolMeasure.CurrentCollector;
        TypeAntennaGenerator = ParnasBaseControls.TypeToolMeasure.Inductor;
        // Analyser
        if (AlmeRa.Analysers.Selected != null)
        {
            // Reached only with a selected analyser; without one, CurrentFrequencyHF keeps its
            // previous value.
            AlmeRa.Analysers.Selected.Mode = AlmeRa.TupleModeAnalyser.Sweeping;
            AlmeRa.Analysers.Selected.CentralFrequency = 1e8;
            AlmeRa.Analysers.Selected.Span = 1e4;
            AlmeRa.Analysers.Selected.UnitMeasure = ParnasBaseControls.TupleUnitMeasure.dB_mW;
            // Only an EMI_RECEIVER gets its OutParnasEHO pinned to VCHN_VCHP; other analyser types
            // keep their own output setting.
            if (AlmeRa.Analysers.Selected.Type == AlmeRa.TypeAnalyser.EMI_RECEIVER)
            {
                AlmeRa.Analysers.Selected.IsAutoSelectionOutParnasEHO = false;
                AlmeRa.Analysers.Selected.OutParnasEHO =
                    AlmeRa.TupleOutParnasEHO.VCHN_VCHP;
            }
            CurrentFrequencyHF = AlmeRa.Analysers.Selected.CentralFrequency;
        }
    }
}
