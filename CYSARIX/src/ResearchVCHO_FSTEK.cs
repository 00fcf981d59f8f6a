/*
 * Sets up a research model with the electric antenna on both sides; Reset keeps the base frequency
 * range and only sets the LF list and analyser.
 */
using System;

namespace CYSARIX;

public class ResearchVCHO_FSTEK
{
    public static ResearchVCHO_FSTEKViewModel ViewModel;
}

public class ResearchVCHO_FSTEKViewModel : ResearchFSTEKViewModel
{
    public ResearchVCHO_FSTEKViewModel()
    {
        TypeAntennaAnalyser = ParnasBaseControls.TypeToolMeasure.Electric;
        TypeAntennaGenerator = ParnasBaseControls.TypeToolMeasure.Electric;
    }

    /// <summary>
    /// Runs base.Reset first so the settings below override it.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        TypeListLF = TupleListFreuencyLF.Octave_1_1;
        // Analyser
        if (AlmeRa.Analysers.Selected != null)
        {
            AlmeRa.Analysers.Selected.Mode = AlmeRa.TupleModeAnalyser.Sweeping;
            AlmeRa.Analysers.Selected.CentralFrequency = 1e8;
            AlmeRa.Analysers.Selected.Span = 1e4;
            AlmeRa.Analysers.Selected.UnitMeasure = ParnasBaseControls.TupleUnitMeasure.dB_mW;
            // Only an EMI_RECEIVER gets OutParnasEHO pinned to VCHO.
            if (AlmeRa.Analysers.Selected.Type == AlmeRa.TypeAnalyser.EMI_RECEIVER)
            {
                AlmeRa.Analysers.Selected.IsAutoSelectionOutParnasEHO = false;
                AlmeRa.Analysers.Selected.OutParnasEHO =
                    AlmeRa.TupleOutParnasEHO.VCHO;
            }
            // Reached only with a selected analyser; the HF frequency then starts at 1e8.
            CurrentFrequencyHF = AlmeRa.Analysers.Selected.CentralFrequency;
        }
    }
}
