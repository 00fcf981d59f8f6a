/*
 * Sets up a detection model that reads through the current collector and drives the inductor;
 * Reset reapplies that pair after the base defaults, along with a limit of 3 and a 1e4 to 4e8
 * range.
 */
using System;

namespace CYSARIX;

public class DetectionVCHN_FSTEK
{
    public static DetectionVCHN_FSTEKViewModel ViewModel;
}

public class DetectionVCHN_FSTEKViewModel : DetectionFSTEKViewModel
{
    public DetectionVCHN_FSTEKViewModel()
    {
        TypeAntennaAnalyser = ParnasBaseControls.TypeToolMeasure.CurrentCollector;
        TypeAntennaGenerator = ParnasBaseControls.TypeToolMeasure.Inductor;
    }

    /// <summary>
    /// Calls base.Reset first so the values below win over the base defaults.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        Limit = 3;
        StartFrequencyDetection = 1e4;
        StopFrequencyDetection = 4e8;
        TypeAntennaAnalyser = ParnasBaseControls.TypeToolMeasure.CurrentCollector;
        TypeAntennaGenerator = ParnasBaseControls.TypeToolMeasure.Inductor;
        // Analyser
        if (AlmeRa.Analysers.Selected != null)
        {
            AlmeRa.Analysers.Selected.Mode = AlmeRa.TupleModeAnalyser.Sweeping;
            AlmeRa.Analysers.Selected.CentralFrequency = 1e8;
            AlmeRa.Analysers.Selected.Span = 1e4;
            AlmeRa.Analysers.Selected.UnitMeasure = ParnasBaseControls.TupleUnitMeasure.dB_mW;
            // Only an EMI_RECEIVER gets OutParnasEHO pinned to VCHN_VCHP; the whole block is
            // skipped when no analyser is selected.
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
