/*
 * Sweeps the HF range twice and records the results per frequency. The first pass uses the current
 * collector to measure only the carrier level at each step. The second pass restarts at the start
 * frequency and uses the electric antenna, measuring once with the kHz generator on (signal plus
 * noise) and once with it off (noise). IsMeasureCarrier selects the pass in UpdateDataAutoSet,
 * UpdateCurrentProgress and UpdateChartsAndTable. CheckStop switches to the second pass, or ends
 * auto mode once the second pass is done. Both passes write into the same table row, found by its
 * MHz value, and GetDataToResearch later picks the rows whose SNR reaches Limit.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Eremex.AvaloniaUI.Controls;
using System;
using System.Collections.Generic;
using CYSARIX.Services.ExportImport;
using static CYSARIX.Services.ExportImport.ExtensionsAnalyzer;
using System.Threading.Tasks;
using AlmeRa;
using ParnasCharts;
using ParnasData;
using ParnasBaseControls;
using ParnasBaseControls.MessageBox;

using MessageBoxControl = ParnasBaseControls.MessageBox.MessageBoxWindow;
using ParnasPeripheralDevices;

namespace CYSARIX
{
    public partial class DetectionVCHP_FSTEKViewModel : DetectionFSTEKViewModel
    {
        #region Properties
        /// <summary>
        /// True during the carrier pass and false during the signal-and-noise pass. CheckStop flips
        /// it when the sweep passes the stop frequency.
        /// </summary>
        [ObservableProperty] private bool isMeasureCarrier = false;

        /// <summary>
        /// Holds (frequency in Hz, carrier level) pairs chosen by GetDataToResearch.
        /// IsEnableResearch refreshes it before it asks to start research.
        /// </summary>
        [ObservableProperty] private List<(double, double)> dataToResearchVCHP = new();
        #endregion

        #region Variables

        /// <summary>
        /// Remembers the pass seen at the previous check, so ShowMessageAfterMeasurement prompts
        /// only on the change from the carrier pass to the signal-and-noise pass.
        /// UpdateStartSetting sets it back to true for each auto run.
        /// </summary>
        public bool lastIsMeasureCarrier = true;

        #endregion

        #region Constructors and Destructor

        public DetectionVCHP_FSTEKViewModel()
        {
            IsVisibleTimeProrgess = false;

            TypeAntennaAnalyser = TypeToolMeasure.Electric;
            TypeAntennaGenerator = TypeToolMeasure.Inductor;
        }
        #endregion

        #region Methods

        /// <summary>
        /// The detection defaults are applied after base.Reset, so they replace whatever the base
        /// sets. The analyser is configured only when one is selected, and CurrentFrequencyHF then
        /// follows its central frequency.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            Limit = 3; //дБ
            StartFrequencyDetection = 30 * MHzToHz;
            StopFrequencyDetection = 400 * MHzToHz;

            TypeAntennaAnalyser = TypeToolMeasure.Electric;
            TypeAntennaGenerator = TypeToolMeasure.Inductor;

            if (Analysers.Selected != null)
            {
                Analysers.Selected.Mode = TupleModeAnalyser.Sweeping;
                Analysers.Selected.CentralFrequency = 100 * MHzToHz;
                Analysers.Selected.Span = 10_000; // Hz

                Analysers.Selected.UnitMeasure = TupleUnitMeasure.dB_mkV;

                // Only this analyser type has its output fixed. Automatic output selection is
                // turned off so it cannot replace the fixed output.
                if (Analysers.Selected.Type == TypeAnalyser.Parnas_R4_169_AU)
                {
                    Analysers.Selected.IsAutoSelectionOutParnasEHO = false;
                    Analysers.Selected.OutParnasEHO = TupleOutParnasEHO.VCHN_VCHP;
                }

                CurrentFrequencyHF = Analysers.Selected.CentralFrequency;
            }
        }

        /// <summary>
        /// Research is offered only when the table has rows, at least one row qualifies, and the
        /// user confirms. Every other path returns false without starting research.
        /// </summary>
        public async override Task<bool> IsEnableResearch()
        {
            if (TableResult.Rows.Count == 0) return false;

            DataToResearchVCHP = GetDataToResearch();
            if (DataToResearchVCHP.Count == 0)
            {
                // действие при отсутствии опасных частот
                await ShowMessageNoFoundFrequenciesToResearch();
                return false;
            }

            if (!await ShowMessageToResearch()) //спросить пользователя, нужно ли запускать сразу исследование
                return false;

            return true;
        }

        /// <summary>
        /// Tripling matches UpdateCurrentProgress, which adds 1 per carrier step and 2 per
        /// signal-and-noise step. A frequency covered by both passes therefore counts 3.
        /// </summary>
        public override void UpdateFullProgress()
        {
            base.UpdateFullProgress();
            FullProgress = FullProgress * 3; // Т.к тянем несущие
        }

        /// <summary>
        /// A row qualifies only when its frequency, carrier and SNR cells all parse and SNR ≥
        /// Limit. Rows filled only by the carrier pass have no SNR and are skipped. Example: a row
        /// with 150, 42 and SNR 5, with Limit 3, gives (150·MHzToHz, 42).
        /// </summary>
        public List<(double, double)> GetDataToResearch()
        {
            List<(double, double)> data = new List<(double, double)>();
            for (int indexRow = 0; indexRow < TableResult.DataTable.Rows.Count; indexRow++)
            {
                if (TableResult.GetValueCellDouble(Column_F_HF, indexRow, out var frequency)
                 && TableResult.GetValueCellDouble(Column_Carrier, indexRow, out var carrier)
                 && TableResult.GetValueCellDouble(Column_SNR, indexRow, out var snr)
                 && snr >= Limit)
                {
                    // The table stores MHz, while the research data is kept in Hz.
                    frequency = frequency * ExtensionsAnalyzer.MHzToHz;
                    data.Add((frequency, carrier));
                }
            }

            return data;
        }

        public override void UpdateCurrentProgress()
        {
            if (IsMeasureCarrier) 
                CurrentProgress = CurrentProgress + 1; // +1 потому что получили только несущую и больше ничего
            else
                CurrentProgress = CurrentProgress + 2; // +2 потому что получили только сигнал и шум
        }

        /// <summary>
        /// проверка корректной конфигурации переключателя
        /// </summary>
        public override bool CheckCorrectSwitch()
        {
            // проверка электрической антенны
            TypeAntennaAnalyser = TypeToolMeasure.Electric;
            // Both sensors have to pass the base check. The second check leaves TypeAntennaAnalyser
            // set to CurrentCollector, which is the sensor used first in the sweep.
            if (!base.CheckCorrectSwitch())
                return false;

            // проверка токосъемника
            TypeAntennaAnalyser = TypeToolMeasure.CurrentCollector;
            if (!base.CheckCorrectSwitch())
                return false;

            return true;
        }

        /// <summary>
        /// Проверка установки корректного переключателя перед авто-измерением
        /// </summary>
        public async override Task<bool> CheckSwitch()
        {
            // The base check must pass first. Pressing Cancel on either prompt returns false, and
            // the run does not start.
            if (!await base.CheckSwitch()) return false;

            //если есть управляемый коммутатор, то подставляем нужный тип датчика
            if (App.ManagerSwitches.SelectedModeControl.Type == TypeModeControlSwitch.Types.modeControlSwitch)
            {
                if (!await MessageBoxControl.ShowInfo(
                        "Будет произведён замер уровня несущей с использованием токосъёмника,"
                        + "\nпосле чего автоматически пройдут измерения в эфире"
                        + "\n с помощью электрической антенны",
                        TypeButtonsMessageBox.OKCancel))
                    return false;

            }
            else
            // если режим коммутатора - перевод в ручную, то указываем пользователю, как управлять ручным датчиком
            if (!await MessageBoxControl.ShowInfo(
                    "Чтобы замерить уровень несущей, используйте токосъёмник"
                    , TypeButtonsMessageBox.OKCancel))
                return false;

            return true;
        }


        /// <summary>
        /// Обновление параметров перед началом измерений
        /// </summary>
        public override void UpdateStartSetting()
        {
            // In auto mode every run begins with the carrier pass, the current collector and
            // StartFrequencyDetection. Outside auto mode, HF follows the analyser's central
            // frequency. In both modes, LF comes from the selected audio generator or falls back
            // to 1025 Hz.
            if (IsAutoSet)
            {
                lastIsMeasureCarrier = true;
                TypeAntennaAnalyser = TypeToolMeasure.CurrentCollector;
                IsMeasureCarrier = true;
                CurrentFrequencyHF = StartFrequencyDetection;

                if (App.ManagerAudio.SelectedGenerator != null)
                    CurrentFrequencyLF = App.ManagerAudio.SelectedGenerator.Frequency;
                else
                    CurrentFrequencyLF = 1025; //Гц
            }
            else
            {
                if (Analysers.ViewModel.SelectedAnalyser != null)
                    CurrentFrequencyHF = Analysers.Selected.CentralFrequency;

                if (App.ManagerAudio.SelectedGenerator != null)
                    CurrentFrequencyLF = App.ManagerAudio.SelectedGenerator.Frequency;
                else
                    CurrentFrequencyLF = 1025; //Гц
            }
        }

        /// <summary>
        /// Получение данных с приборов
        /// </summary>
        /// <returns>true - если получение данных происходило успешно, false - если были прерывания</returns>
        public async override Task<bool> UpdateDataAutoSet()
        {
            // Returns false outside auto mode and whenever any reading returns null. Each step
            // switches the sensors itself, so a controlled switch follows the current pass without
            // user action.
            if (IsAutoSet)
            {
                await EnableGeneratorHF(); // Включаем передатчик МГц
                MethodHFViewModel.Measurement? measureSignalAndNoise;

                if (IsMeasureCarrier) // получение несущей
                {
                    App.ManagerSwitches.SelectedInputTypeToolMeasure = TypeToolMeasure.CurrentCollector; // Включаем токосъемник
                    App.ManagerSwitches.SelectedOutputTypeToolMeasure = TypeToolMeasure.Inductor; //Включаем передатчик МГц
                    // The kHz generator stays off for the carrier reading, so only the carrier is
                    // measured.
                    DisableGeneratorLF(); // Выключаем передатчик кГц

                    measureSignalAndNoise = await GetMeasurement(CurrentFrequencyHF, CurrentFrequencyLF, true);

                    // The carrier is rounded to two decimals only when the analyser reports
                    // logarithmic values.
                    if (measureSignalAndNoise != null)
                        ValueCarrier = Analysers.Selected.IsLog ? Math.Round(measureSignalAndNoise.Value.ValueCarrier, 2) : measureSignalAndNoise.Value.ValueCarrier;
                    else
                        return false;
                }
                else // получение наведенок
                {
                    App.ManagerSwitches.SelectedInputTypeToolMeasure = TypeToolMeasure.Electric; // выключаем токосъемник
                    App.ManagerSwitches.SelectedOutputTypeToolMeasure = TypeToolMeasure.Inductor; //Включаем передатчик МГц
                    EnableGeneratorLF(); // Включаем передатчик кГц

                    // This reading is taken with the kHz generator on and counts as signal plus
                    // noise.
                    measureSignalAndNoise = await GetMeasurement(CurrentFrequencyHF, CurrentFrequencyLF, true);

                    if (measureSignalAndNoise != null)
                    {
                        // Turning the kHz generator off before the second reading at the same HF
                        // leaves only noise. CalculateValues then derives the values from the
                        // pair. The generator stays off until the next step turns it on again.
                        DisableGeneratorLF(); // Выключаем передатчик кГц

                        var measureNoise = await GetMeasurement(CurrentFrequencyHF, CurrentFrequencyLF, true);

                        // If the noise reading fails, the step fails like a failed signal
                        // reading, and the frequency is measured again.
                        if (measureNoise != null)
                            CalculateValues(measureSignalAndNoise.Value, measureNoise.Value);
                        else return false;
                    }
                    else return false;
                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// The row is found by exact equality of its MHz cell with CurrentFrequencyHF converted to
        /// MHz. This lets the second pass fill the row that the carrier pass created for the same
        /// frequency. Example: 100·MHzToHz Hz matches the row holding 100. When no row matches, a
        /// new one is appended.
        /// </summary>
        public override void UpdateChartsAndTable(bool isAddDataCarrier = true)
        {
            int rowIndex = -1;
            for (int indexRow = 0; indexRow < TableResult.Rows.Count; indexRow++)
            {
                if (TableResult.GetValueCellDouble(Column_F_HF, indexRow, out var frequency) && frequency == CurrentFrequencyHF / ExtensionsAnalyzer.MHzToHz)
                {
                    rowIndex = indexRow;
                    break;
                }
            }

            if (rowIndex == -1)
            {
                rowIndex = TableResult.Rows.Count;
                TableResult.Rows.Add();
            }


            //сохранить полученные данные в таблицу и графики
            TableResult.SetValueCell(Column_F_HF, rowIndex, CurrentFrequencyHF / ExtensionsAnalyzer.MHzToHz);
            if (IsMeasureCarrier)
            {
                ChartResultValueCarrier.Add(CurrentFrequencyHF, ValueCarrier);
                TableResult.SetValueCell(Column_Carrier, rowIndex, ValueCarrier);
            }
            else
            {
                TableResult.SetValueCell(Column_F_LF, rowIndex, CurrentFrequencyLF);
                TableResult.SetValueCell(Column_S_N, rowIndex, ValueSignalAndNoise);
                TableResult.SetValueCell(Column_N, rowIndex, ValueNoise);
                TableResult.SetValueCell(Column_SNR, rowIndex, ValueSNR);

                ChartResultValueSignalNoise.Add(CurrentFrequencyHF, ValueSignalAndNoise);
                ChartResultValueNoise.Add(CurrentFrequencyHF, ValueNoise);
                ChartResultValueSNR.Add(CurrentFrequencyHF, ValueSNR);
                // Dangerous frequencies are counted only in the signal-and-noise pass, once for
                // each step whose SNR reaches Limit.
                if (ValueSNR >= Limit)
                    CountDangerousFrequencies++;
            }
            TableResult.Update();
        }

        /// <summary>
        /// CheckStop runs first, because it may switch passes or end the run; when it returns
        /// false, the run ends. The sensor prompt appears once, at the change of pass, and only in
        /// manual switch mode. Cancel on the prompt returns false.
        /// </summary>
        public override async Task<bool> ShowMessageAfterMeasurement()
        {
            if (!CheckStop())
                return false;

            if (lastIsMeasureCarrier && IsMeasureCarrier == false)  // если последнее измерение было с использованием токосъемника, то просим пользователя сменить датчик
            {
                // The flag is updated before the prompt, so the prompt is not shown again at the
                // next step.
                lastIsMeasureCarrier = IsMeasureCarrier;

                if (App.ManagerSwitches.SelectedModeControl.Type != TypeModeControlSwitch.Types.modeControlSwitch)
                {
                    return await MessageBoxControl.ShowInfo(
                        "Чтобы произвести измерения в эфире, используйте электрическую антенну.",
                        TypeButtonsMessageBox.OKCancel);
                }
            }
            return true;
        }

        /// <summary>
        /// Проверка достижения конечной частоты -> остановка
        /// </summary>
        public override bool CheckStop()
        {
            // The comparison is strict, so the stop frequency itself is still measured. Example:
            // in the carrier pass, stepping past 400 MHz resets HF to 30 MHz, switches to the
            // second pass and returns true. Passing the stop frequency again turns auto mode off
            // and returns false.
            if (CurrentFrequencyHF > StopFrequencyDetection)
            {
                if (IsMeasureCarrier == true)
                {
                    CurrentFrequencyHF = StartFrequencyDetection;
                    IsMeasureCarrier = false;
                }
                else
                {
                    ButtonsStartStop.IsAuto = false;
                    StopAutoAsync();
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
}
