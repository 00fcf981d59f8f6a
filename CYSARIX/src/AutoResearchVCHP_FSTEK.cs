/*
 * Runs an automatic measurement in two passes over the HF range: first it records the carrier
 * level through the current collector at each frequency, then it restarts at the start frequency
 * and measures signal-plus-noise and noise through the electric antenna, pairing each point with
 * the carrier stored for the same frequency. IsMeasureCarrier selects the pass, and
 * SetNextFrequencies, UpdateDataAutoSet, UpdateChartsAndTable and CheckStop branch on it.
 * CheckStop flips the flag when the frequency passes the stop value, and
 * ShowMessageAfterMeasurement calls it, then prompts once at the switch between passes.
 * UpdateStartSetting returns to the carrier pass and clears stored carriers for a new run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;

namespace CYSARIX;

public class AutoResearchVCHP_FSTEK
{
    public static AutoResearchVCHP_FSTEKViewModel ViewModel;
}

public partial class AutoResearchVCHP_FSTEKViewModel : AutoResearchFSTEKViewModel
{
    /// <summary>
    /// Carrier levels from the first pass as (frequency, value) pairs, looked up by exact frequency
    /// in the second pass; cleared by UpdateStartSetting.
    /// </summary>
    [ObservableProperty] private List<(double F, double Value)> listMeasureCarrier = [];
    [ObservableProperty] private bool isMeasureCarrier;
    /// <summary>
    /// Value of IsMeasureCarrier seen at the last check, so ShowMessageAfterMeasurement prompts
    /// only on the first switch from the carrier pass to the signal pass.
    /// </summary>
    public bool lastIsMeasureCarrier = true;

    public AutoResearchVCHP_FSTEKViewModel()
    {
        IsVisibleTimeProrgess = false;
        TypeAntennaAnalyser = ParnasBaseControls.TypeToolMeasure.Electric;
        TypeAntennaGenerator = ParnasBaseControls.TypeToolMeasure.CurrentCollector;
        IsMeasureCarrier = true;
    }

    /// <summary>
    /// After base.Reset, sets a 30e6 to 4e8 sweep; the analyser block runs only when an analyser is
    /// selected.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        Limit = 3;
        TypeListLF = TupleListFreuencyLF.Octave_1_1;
        StartFrequencyDetection = 30e6;
        StopFrequencyDetection = 4e8;
        Limit = 3;
        // Switcher
        TypeAntennaAnalyser = ParnasBaseControls.TypeToolMeasure.Electric;
        TypeAntennaGenerator = ParnasBaseControls.TypeToolMeasure.Inductor;
        // Analyser
        if (AlmeRa.Analysers.Selected != null)
        {
            AlmeRa.Analysers.Selected.Mode = AlmeRa.TupleModeAnalyser.Sweeping;
            AlmeRa.Analysers.Selected.CentralFrequency = 1e8;
            AlmeRa.Analysers.Selected.Span = 1e4;
            if (AlmeRa.Analysers.Selected.Type == AlmeRa.TypeAnalyser.EMI_RECEIVER)
            {
                AlmeRa.Analysers.Selected.IsAutoSelectionOutParnasEHO = false;
                AlmeRa.Analysers.Selected.OutParnasEHO =
                    AlmeRa.TupleOutParnasEHO.VCHN_VCHP;
            }
            CurrentFrequencyHF = AlmeRa.Analysers.Selected.CentralFrequency;
        }
    }

    /// <summary>
    /// After the base checks pass, shows a mode-dependent notice: in M1 mode it announces the
    /// carrier pass and the later electric antenna pass, otherwise it asks for the current
    /// collector; a false dialog result aborts.
    /// </summary>
    public override async Task<bool> CheckSwitch()
    {
        if (!await base.CheckSwitch())
        {
            return false;
        }

        if (App.ManagerSwitches.SelectedModeControl.Type == ParnasPeripheralDevices.TypeModeControlSwitch.Types.M1)
        {
            if (!await ParnasBaseControls.MessageBox.MessageBoxWindow.ShowInfo(
                    "Будет произведён замер уровня несущей с использованием токосъёмника,\n" +
                    "после чего автоматически пройдут измерения в эфире\n с помощью электрической антенны."))
            {
                return false;
            }
        }
        else
        {
            if (!await ParnasBaseControls.MessageBox.MessageBoxWindow.ShowInfo(
                    "Чтобы замерить уровень несущей, используйте токосъёмник."))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Checks the switch setup through the base method for both analyser inputs the run uses,
    /// electric antenna then current collector; it stops at the first failure and leaves
    /// TypeAntennaAnalyser at the last value tried.
    /// </summary>
    public override bool CheckCorrectSwitch()
    {
        TypeAntennaAnalyser = ParnasBaseControls.TypeToolMeasure.Electric;

        if (!base.CheckCorrectSwitch())
        {
            return false;
        }

        TypeAntennaAnalyser = ParnasBaseControls.TypeToolMeasure.CurrentCollector;

        if (!base.CheckCorrectSwitch())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Puts the model back into the carrier pass, re-arms the transition prompt and drops carriers
    /// from the previous run.
    /// </summary>
    public override void UpdateStartSetting()
    {
        base.UpdateStartSetting();
        lastIsMeasureCarrier = true;
        IsMeasureCarrier = true;
        ListMeasureCarrier.Clear();
    }

    /// <summary>
    /// During the carrier pass the frequency is stepped here instead of in the base; with
    /// IsAutoStep the step comes from GetStep at the current frequency, so it can change along the
    /// sweep.
    /// </summary>
    public override void SetNextFrequencies()
    {
        if (IsMeasureCarrier)
        {
            if (IsAutoStep)
            {
                StepFrequencyDetection = GetStep(CurrentFrequencyHF);
            }

            CurrentFrequencyHF += StepFrequencyDetection;
            CurrentProgress++;
        }
        else
        {
            base.SetNextFrequencies();
        }
    }

    /// <summary>
    /// Adds the carrier pass to the base count by counting steps while below stop; a fixed step of
    /// 10e6 from 30e6 to 4e8 visits 30e6 up to 390e6, adding 37.
    /// </summary>
    public override void UpdateFullProgress()
    {
        base.UpdateFullProgress();
        // Step
        double step = StepFrequencyDetection;
        for (double i = StartFrequencyDetection; i < StopFrequencyDetection;)
        {
            if (IsAutoStep)
            {
                step = GetStep(i);
            }

            FullProgress++;
            i += step;
        }
    }

    /// <summary>
    /// Returns false without measuring when IsAutoSet is off, and false when any measurement comes
    /// back null.
    /// </summary>
    public override async Task<bool> UpdateDataAutoSet()
    {
        if (IsAutoSet)
        {
            await EnableGeneratorHF();
            if (IsMeasureCarrier)
            {
                // Carrier
                App.ManagerSwitches.SelectedInputTypeToolMeasure = ParnasBaseControls.TypeToolMeasure.CurrentCollector;
                App.ManagerSwitches.SelectedOutputTypeToolMeasure = ParnasBaseControls.TypeToolMeasure.Inductor;
                DisableGeneratorLF();
                MethodHFViewModel.Measurement? measurement = await GetMeasurement(CurrentFrequencyHF, CurrentFrequencyLF, true);
                if (measurement != null)
                {
                    MethodHFViewModel.Measurement measurementValue = measurement.Value;
                    // In log units the carrier is rounded to two decimals, e.g. -37.456 becomes
                    // -37.46; linear values are kept as read, and the value is stored for the
                    // signal pass.
                    ValueCarrier = AlmeRa.Analysers.Selected.IsLog ? Math.Round(measurementValue.ValueCarrier, 2) : measurementValue.ValueCarrier;
                    ListMeasureCarrier.Add((CurrentFrequencyHF, ValueCarrier));
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Signal and Noise
                App.ManagerSwitches.SelectedInputTypeToolMeasure = ParnasBaseControls.TypeToolMeasure.Electric;
                App.ManagerSwitches.SelectedOutputTypeToolMeasure = ParnasBaseControls.TypeToolMeasure.Inductor;
                // Signal and noise are read with the LF generator on, then noise with it off at
                // the same frequencies; CalculateValues derives the results from that pair, so
                // this order is needed.
                EnableGeneratorLF();
                MethodHFViewModel.Measurement? measurementSignalAndNoise = await GetMeasurement(CurrentFrequencyHF, CurrentFrequencyLF, true);

                if (measurementSignalAndNoise != null)
                {
                    // Noise
                    DisableGeneratorLF();
                    MethodHFViewModel.Measurement? measurementNoise = await GetMeasurement(CurrentFrequencyHF, CurrentFrequencyLF, true);
                    if (measurementNoise != null)
                    {
                        CalculateValues(measurementSignalAndNoise.Value, measurementNoise.Value);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        return false;
    }

    public override void UpdateChartsAndTable(bool isAddDataCarrier = true)
    {
        if (IsMeasureCarrier)
        {
            // Добавление данных на график и в таблицу
            TableResult.IsEditing = true;
            // The carrier pass adds the point to the carrier chart and fills only the frequency
            // and carrier cells, editing inside IsEditing and refreshing afterwards.
            ChartResultValueCarrier.Add(CurrentFrequencyHF, ValueCarrier);
            // Rows are matched by frequency in MHz, e.g. 30e6 is looked up as 30; a new row is
            // appended only when none matches, so a second pass over a frequency fills the same
            // row.
            int row = -1;
            for (int i = 0; i < TableResult.Rows.Count; i++)
            {
                if (TableResult.GetValueCellDouble(Column_F_HF, i, out double value) && value == CurrentFrequencyHF / 1e6)
                {
                    row = i;
                    break;
                }
            }

            if (row == -1)
            {
                row = TableResult.Rows.Count;
                TableResult.Rows.Add();
            }

            TableResult.SetValueCell(Column_F_HF, row, CurrentFrequencyHF / 1e6);
            TableResult.SetValueCell(Column_Carrier, row, ValueCarrier);
            TableResult.IsEditing = false;
            TableResult.Update();
        }
        else
        {
            // Получение ранее замеренной несущей
            ValueCarrier = double.NaN;
            // Takes the carrier stored for this exact frequency; if none matches, ValueCarrier
            // stays NaN.
            foreach ((double F, double Value) element in ListMeasureCarrier)
            {
                if (element.F == CurrentFrequencyHF)
                {
                    ValueCarrier = element.Value;
                    break;
                }
            }

            //Добаление данных на график
            if (IsResearch)
            {
                base.UpdateChartsAndTable(false);
            }
            else
            {
                // Добавление данных на график и в таблицу
                int row = -1;
                for (int i = 0; i < TableResult.Rows.Count; i++)
                {
                    if (TableResult.GetValueCellDouble(Column_F_HF, i, out double value) && value == CurrentFrequencyHF / 1e6)
                    {
                        row = i;
                        break;
                    }
                }

                if (row == -1)
                {
                    row = TableResult.Rows.Count;
                    TableResult.Rows.Add();
                }

                TableResult.SetValueCell(Column_F_HF, row, CurrentFrequencyHF / 1e6);
                TableResult.SetValueCell(Column_F_LF, row, CurrentFrequencyLF);
                TableResult.SetValueCell(Column_Carrier, row, ValueCarrier);
                TableResult.SetValueCell(Column_S_N, row, ValueSignalAndNoise);
                TableResult.SetValueCell(Column_N, row, ValueNoise);
                TableResult.SetValueCell(Column_SNR, row, ValueSNR);
                TableResult.SetValueCell(Column_GEN, row, GeneratorHFInfo.IsSelected ? App.ManagerGenerators.Selected?.Level ?? 0 : 0);
                ChartResultValueSignalNoise.Add(CurrentFrequencyHF, ValueSignalAndNoise);
                ChartResultValueNoise.Add(CurrentFrequencyHF, ValueNoise);
                ChartResultValueSNR.Add(CurrentFrequencyHF, ValueSNR);
            }
        }
    }

    /// <summary>
    /// Calls CheckStop first, so its pass switching happens here; a false from it ends the run
    /// without a prompt.
    /// </summary>
    public override async Task<bool> ShowMessageAfterMeasurement()
    {
        if (!CheckStop())
        {
            return false;
        }

        // True only on the first call after the carrier pass ends; the flag is then cleared so the
        // prompt is not repeated, and in M1 mode no prompt is shown.
        if (lastIsMeasureCarrier && !IsMeasureCarrier)
        {
            lastIsMeasureCarrier = IsMeasureCarrier;

            if (App.ManagerSwitches.SelectedModeControl.Type != ParnasPeripheralDevices.TypeModeControlSwitch.Types.M1)
            {
                return await ParnasBaseControls.MessageBox.MessageBoxWindow.ShowInfo(
                    "Чтобы произвести измерения в эфире, используйте электрическую антенну.");
            }
        }

        return true;
    }

    public override bool CheckStop()
    {
        if (IsMeasureCarrier)
        {
            // The test is strict, so a frequency equal to the stop value is still measured; past
            // it the carrier pass restarts at the start frequency as the signal pass and returns
            // true to continue.
            if (CurrentFrequencyHF > StopFrequencyDetection)
            {
                // Restart detection
                CurrentFrequencyHF = StartFrequencyDetection;
                IsMeasureCarrier = false;
            }

            return true;
        }
        else if (!IsResearch)
        {
            // Past the stop value the run ends with false, and the carrier flag is reset for the
            // next run.
            if (CurrentFrequencyHF > StopFrequencyDetection)
            {
                IsMeasureCarrier = true;
                return false;
            }

            return true;
        }
        else // IsResearch
        {
            // Research continues until IndexListLF passes the last LF entry, then both flags
            // return to carrier, non-research; this branch returns true in every case.
            if (IndexListLF >= ListLF.Count)
            {
                IsMeasureCarrier = true;
                IsResearch = false;
            }

            return true;
        }
    }
}
