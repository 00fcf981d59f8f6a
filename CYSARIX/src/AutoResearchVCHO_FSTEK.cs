/*
 * Sets up an automatic research model using the electric antenna on both sides; Reset also points
 * the global switch manager's input and output at Electric, so the change reaches shared switch
 * state beyond this model.
 */
using System;

namespace CYSARIX;

public class AutoResearchVCHO_FSTEK
{
    public static AutoResearchVCHO_FSTEKViewModel ViewModel;
}

public class AutoResearchVCHO_FSTEKViewModel : AutoResearchFSTEKViewModel
{
    public AutoResearchVCHO_FSTEKViewModel()
    {
        TypeAntennaAnalyser = ParnasBaseControls.TypeToolMeasure.Electric;
        TypeAntennaGenerator = ParnasBaseControls.TypeToolMeasure.Electric;
    }

    /// <summary>
    /// Runs base.Reset first so the limit of 3, the 1e8 to 1e10 range and the LF list set here
    /// replace the base defaults.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        App.ManagerSwitches.SelectedInputTypeToolMeasure = ParnasBaseControls.TypeToolMeasure.Electric;
        App.ManagerSwitches.SelectedOutputTypeToolMeasure = ParnasBaseControls.TypeToolMeasure.Electric;
        TypeListLF = TupleListFreuencyLF.Octave_1_1;
        Limit = 3;
        StartFrequencyDetection = 1e8;
        StopFrequencyDetection = 1e10;
        // Switcher
        TypeAntennaAnalyser = ParnasBaseControls.TypeToolMeasure.Electric;
        TypeAntennaGenerator = ParnasBaseControls.TypeToolMeasure.Electric;
        // Analyser
        if (AlmeRa.Analysers.Selected != null)
        {
            AlmeRa.Analysers.Selected.Mode = AlmeRa.TupleModeAnalyser.Sweeping;
            AlmeRa.Analysers.Selected.CentralFrequency = 1e8;
            AlmeRa.Analysers.Selected.Span = 1e4;
            AlmeRa.Analysers.Selected.UnitMeasure = ParnasBaseControls.TupleUnitMeasure.dB_mW;
            // Only an EMI_RECEIVER gets OutParnasEHO pinned to VCHO; without a selected analyser
            // this whole block is skipped.
            if (AlmeRa.Analysers.Selected.Type == AlmeRa.TypeAnalyser.EMI_RECEIVER)
            {
                AlmeRa.Analysers.Selected.IsAutoSelectionOutParnasEHO = false;
                AlmeRa.Analysers.Selected.OutParnasEHO =
                    AlmeRa.TupleOutParnasEHO.VCHO;
            }
            // Starts the HF frequency at the analyser's central frequency, 1e8 as set above.
            CurrentFrequencyHF = AlmeRa.Analysers.Selected.CentralFrequency;
        }
    }
}
