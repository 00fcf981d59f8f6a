/*
 * Sets up a detection model with the electric antenna on both sides; Reset sets a limit of 3 and a
 * 1e8 to 1e10 range but leaves the antenna pair from the constructor untouched.
 */
using System;

namespace CYSARIX;

public class DetectionVCHO_FSTEK
{
    public static DetectionVCHO_FSTEKViewModel ViewModel;
}

public class DetectionVCHO_FSTEKViewModel : DetectionFSTEKViewModel
{
    public DetectionVCHO_FSTEKViewModel()
    {
        TypeAntennaAnalyser = ParnasBaseControls.TypeToolMeasure.Electric;
        TypeAntennaGenerator = ParnasBaseControls.TypeToolMeasure.Electric;
    }

    /// <summary>
    /// Runs base.Reset first so these settings replace its defaults.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        Limit = 3;
        StartFrequencyDetection = 1e8;
        StopFrequencyDetection = 1e10;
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
            // Without a selected analyser CurrentFrequencyHF keeps its previous value.
            CurrentFrequencyHF = AlmeRa.Analysers.Selected.CentralFrequency;
        }
    }
}
