/*
 * Runs a live spectrum-analyser measurement of a carrier at the HF frequency and its sidebands at
 * HF minus and plus LF, and shows the results in charts, markers, a results table and progress
 * counters. StartAutoAsync runs its checks and then calls StartAsync. StartAsync launches
 * MainAlgorithmAsync without awaiting it and blocks on waitStartHandler until the loop finishes
 * its first pass. StopAsync clears IsRun and blocks on waitStopHandler until the loop exits. IsRun
 * and IsAutoSet, shared with the loop, choose between the automatic steps and a plain manual
 * GetMeasurement on each pass. The automatic steps are virtual members that do nothing or return
 * true here, so a subclass supplies the real sweep logic.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using AlmeRa;
using ParnasAudio;
using ParnasBaseControls;
using ParnasBaseControls.MessageBox;
using ParnasCharts;
using ParnasData;
using ParnasPeripheralDevices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CYSARIX
{
    public partial class MethodHFViewModel : ObservableObject
    {
        #region Properties

        /// <summary>
        /// Holds only ButtonsStartStop after construction; when StartAutoAsync is refused, every
        /// entry in this list has its IsAuto cleared.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<ButtonsStartStopViewModel> buttonsStartStopList;

        /// <summary>
        /// The start/stop button model whose StartAuto and StopAuto delegates point back at this
        /// view model; its IsAuto flag is kept equal to an automatic run being active.
        /// </summary>
        [ObservableProperty]
        private ButtonsStartStopViewModel buttonsStartStop;

        /// <summary>
        /// Статус доступности графика для пользователей.
        /// </summary>
        [ObservableProperty]
        private bool isAvailableStatus = true;

        /// <summary>
        /// Предельный уровень.
        /// </summary>
        [ObservableProperty]
        private double limit;

        /// <summary>
        /// Текущая частота ВЧ.
        /// </summary>
        [ObservableProperty]
        private double currentFrequencyHF;

        /// <summary>
        /// Текущая частота НЧ.
        /// </summary>
        [ObservableProperty]
        private double currentFrequencyLF;

        /// <summary>
        /// Графики.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<SeriesResultsViewModel> chartsResults = [];

        /// <summary>
        /// График несущей.
        /// </summary>
        [ObservableProperty]
        private SeriesResultsViewModel chartResultValueCarrier = new();

        /// <summary>
        /// График сигнал/шум.
        /// </summary>
        [ObservableProperty]
        private SeriesResultsViewModel chartResultValueSignalNoise = new();

        /// <summary>
        /// График шум.
        /// </summary>
        [ObservableProperty]
        private SeriesResultsViewModel chartResultValueNoise = new();

        /// <summary>
        /// График С/Ш.
        /// </summary>
        [ObservableProperty]
        private SeriesResultsViewModel chartResultValueSNR = new();

        /// <summary>
        /// Подпись левой оси на графиках.
        /// </summary>
        [ObservableProperty]
        private string labelLeftAxisChart = "Уровень";

        /// <summary>
        /// Подпись правой оси на графиках.
        /// </summary>
        [ObservableProperty]
        private string labelRightAxisChart = "Уровень";

        /// <summary>
        /// Позиция маркера на графике.
        /// </summary>
        [ObservableProperty]
        private double positionMarkerOnChartResult;

        /// <summary>
        /// Статус использования генератора НЧ.
        /// </summary>
        [ObservableProperty]
        private bool isUsingGeneratorLF = true;

        /// <summary>
        /// Статус использования генератора ВЧ.
        /// </summary>
        [ObservableProperty]
        private bool isUsingGeneratorHF = true;

        /// <summary>
        /// Статус измерений.
        /// </summary>
        [ObservableProperty]
        private bool isRun;

        /// <summary>
        /// Статус автоматических измерений.
        /// </summary>
        [ObservableProperty]
        private bool isAutoSet;

        /// <summary>
        /// Статус отображения панели маркеров.
        /// </summary>
        [ObservableProperty]
        private bool isVisiblePanelMarkers = true;

        /// <summary>
        /// Левый маркер.
        /// </summary>
        [ObservableProperty]
        private MarkerSpectrumViewModel markerLeft;

        /// <summary>
        /// Центральный маркер.
        /// </summary>
        [ObservableProperty]
        private MarkerSpectrumViewModel markerCentral;

        /// <summary>
        /// Правый маркер.
        /// </summary>
        [ObservableProperty]
        private MarkerSpectrumViewModel markerRight;

        /// <summary>
        /// Маркеры.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<MarkerSpectrumViewModel> markers = [];

        /// <summary>
        /// Начальная частота текущего спектра.
        /// </summary>
        [ObservableProperty]
        private double traceStartFrequency;

        /// <summary>
        /// Разрешение по частоте (размер бина) текущего спектра.
        /// </summary>
        [ObservableProperty]
        private double traceBinSize;

        /// <summary>
        /// Текущий спектр.
        /// </summary>
        [ObservableProperty]
        private List<double> spectrum = [];

        /// <summary>
        /// Текущий спектр демодулятора.
        /// </summary>
        [ObservableProperty]
        private List<double> spectrumDemodulation = [];

        /// <summary>
        /// Текущий спектр демодулятора.
        /// </summary>
        [ObservableProperty]
        private List<double> spectrumDemodulation_mkV = [];

        /// <summary>
        /// Разрешающая способность.
        /// </summary>
        [ObservableProperty]
        private double resolution = 1;

        /// <summary>
        /// Тип измерительной антенны анализатора.
        /// </summary>
        [ObservableProperty]
        private TypeToolMeasure typeAntennaAnalyser = TypeToolMeasure.Electric;

        /// <summary>
        /// Тип измерительной антенны генератора.
        /// </summary>
        [ObservableProperty]
        private TypeToolMeasure typeAntennaGenerator = TypeToolMeasure.Electric;

        /// <summary>
        /// Таблица с результатами.
        /// </summary>
        [ObservableProperty]
        private TableDataViewModel tableResult;

        /// <summary>
        /// Колонка с частотой ВЧ.
        /// </summary>
        [ObservableProperty]
        private ColumnTableDataViewModel column_F_HF;

        /// <summary>
        /// Фильтр предупреждений.
        /// </summary>
        public FilterDataTable FilterWarning;

        /// <summary>
        /// Колонка с частотой НЧ.
        /// </summary>
        [ObservableProperty]
        private ColumnTableDataViewModel column_F_LF;

        /// <summary>
        /// Колонка с несущей.
        /// </summary>
        [ObservableProperty]
        private ColumnTableDataViewModel column_Carrier;

        /// <summary>
        /// Колонка с сигналом и шумом.
        /// </summary>
        [ObservableProperty]
        private ColumnTableDataViewModel column_S_N;

        /// <summary>
        /// Колонка с шумом.
        /// </summary>
        [ObservableProperty]
        private ColumnTableDataViewModel column_N;

        /// <summary>
        /// Колонка с С/Ш.
        /// </summary>
        [ObservableProperty]
        private ColumnTableDataViewModel column_SNR;

        /// <summary>
        /// Initial text of TextProgress, also the value it returns to when progress text is reset.
        /// </summary>
        private const string TextProgressDefault = "Прогресс";

        /// <summary>
        /// Статус отображения прогресса.
        /// </summary>
        [ObservableProperty]
        private bool isVisibleProrgess;

        /// <summary>
        /// Текущий прогресс.
        /// </summary>
        [ObservableProperty]
        private int currentProgress;

        /// <summary>
        /// Полный прогресс.
        /// </summary>
        [ObservableProperty]
        private int fullProgress;

        /// <summary>
        /// Текст прогресса.
        /// </summary>
        [ObservableProperty]
        private string textProgress = TextProgressDefault;

        /// <summary>
        /// Значение несущей hf.
        /// </summary>
        [ObservableProperty]
        private double valueCarrier;

        /// <summary>
        /// Значение сигнала и шума hf.
        /// </summary>
        [ObservableProperty]
        private double valueSignalAndNoise;

        /// <summary>
        /// Значение шума hf.
        /// </summary>
        [ObservableProperty]
        private double valueNoise;

        /// <summary>
        /// Значение С/Ш hf.
        /// </summary>
        [ObservableProperty]
        private double valueSNR;

        /// <summary>
        /// Значение уровня генератора HF.
        /// </summary>
        [ObservableProperty]
        private double valueLevelGeneratorHF;

        /// <summary>
        /// Статус видимости отображения времени прогресса.
        /// </summary>
        [ObservableProperty]
        private bool isVisibleTimeProrgess = true;

        /// <summary>
        /// Текущее время прогресса.
        /// </summary>
        [ObservableProperty]
        private TimeSpan currentTimeProgress = TimeSpan.Zero;

        /// <summary>
        /// Оставшееся время прогресса.
        /// </summary>
        [ObservableProperty]
        private TimeSpan waitTimeProgress = TimeSpan.Zero;

        /// <summary>
        /// Полное время прогресса.
        /// </summary>
        [ObservableProperty]
        private TimeSpan fullTimeProgress = TimeSpan.Zero;

        /// <summary>
        /// Стартовое время выполнения прогресса.
        /// </summary>
        [ObservableProperty]
        private DateTime startTimeProgress = DateTime.Now;

        /// <summary>
        /// Ожидание завершение получения данных.
        /// </summary>
        public AutoResetEvent waitHandler = new(false);

        /// <summary>
        /// Статус включенности обновления текущей частоты HF при нажатии строки таблицы.
        /// </summary>
        [ObservableProperty]
        private bool isEnabledUpdateToRowClick = true;

        /// <summary>
        /// Предельное значение.
        /// </summary>
        [ObservableProperty]
        private double countDangerousFrequencies;

        /// <summary>
        /// Предельное значение.
        /// </summary>
        [ObservableProperty]
        private double countAllFrequencies;

        /// <summary>
        /// Отображать предельное значение.
        /// </summary>
        [ObservableProperty]
        private bool isVisibleCountDangerousFrequencies = true;

        /// <summary>
        /// Статус включенности фильтра предупреждений.
        /// </summary>
        [ObservableProperty]
        private bool filterWarningIsEnabled;

        /// <summary>
        /// Состояние синхронизации частоты генераторов до запуска автоматических измерений.
        /// </summary>
        private bool lastIsSynchronizationFrequency;

        /// <summary>
        /// Генератор ВЧ.
        /// </summary>
        public GeneratorInfo GeneratorHFInfo = new("Генератор ВЧ", false, false);

        /// <summary>
        /// Генератор НЧ.
        /// </summary>
        public GeneratorInfo GeneratorLFInfo = new("Генератор НЧ", false, false);

        /// <summary>
        /// Коллекция включенных генераторов.
        /// </summary>
        public ObservableCollection<GeneratorInfo> GeneratorsInfo = [];

        /// <summary>
        /// Цвет графика несущей.
        /// </summary>
        public readonly Color ColorCarrier = Colors.Red;

        /// <summary>
        /// Цвет графика сигнала+шума.
        /// </summary>
        public readonly Color ColorSignalAndNoise = Colors.SteelBlue;

        /// <summary>
        /// Цвет графика шума.
        /// </summary>
        public readonly Color ColorNoise = Colors.Green;

        /// <summary>
        /// Цвет графика С/Ш.
        /// </summary>
        public readonly Color ColorSNR = Colors.DarkOrange;

        /// <summary>
        /// Ожидание нажатия кнопки старт.
        /// </summary>
        public AutoResetEvent waitStartHandler = new(false);

        /// <summary>
        /// Ожидание нажатия кнопки стоп.
        /// </summary>
        public AutoResetEvent waitStopHandler = new(false);

        #endregion Properties

        /// <summary>
        /// Wires the generators, buttons, markers, chart series and result table together, then
        /// subscribes to the analyser's parameter updates. TableResult must be created before
        /// FilterWarning, because the filter is handed the table and reads it.
        /// </summary>
        public MethodHFViewModel()
        {
            // A starting list only; ShowPanelGenerators rebuilds it from the generators actually
            // in use before each automatic start.
            GeneratorsInfo = [GeneratorHFInfo, GeneratorLFInfo];

            // The button model gets delegates rather than commands, so pressing Start Auto or Stop
            // Auto calls StartAutoAsync or StopAutoAsync directly.
            ButtonsStartStop = new();
            ButtonsStartStop.StartAuto = StartAutoAsync;
            ButtonsStartStop.StopAuto = StopAutoAsync;
            ButtonsStartStopList = [ButtonsStartStop];

            // The three markers are static and do not update their own values; GetMeasurement sets
            // their positions and values. The red central one marks the carrier, and the two blue
            // ones mark the sidebands at HF−LF and HF+LF.
            MarkerLeft = new();
            MarkerLeft.Color = Colors.SteelBlue;
            MarkerLeft.IsStatic = true;
            MarkerLeft.IsAutoUpdateValue = false;
            MarkerCentral = new();
            MarkerCentral.Color = Colors.Red;
            MarkerCentral.IsStatic = true;
            MarkerCentral.IsAutoUpdateValue = false;
            MarkerRight = new();
            MarkerRight.Color = Colors.SteelBlue;
            MarkerRight.IsStatic = true;
            MarkerRight.IsAutoUpdateValue = false;
            Markers = [MarkerLeft, MarkerCentral, MarkerRight];

            // Carrier, signal and noise share the left axis in analyser units, and S/N goes on the
            // right axis; UpdateLabelAxis writes the matching labels.
            ChartResultValueCarrier = new("Несущая", TypeVerticalAxis.Left, ColorCarrier);
            ChartResultValueSignalNoise = new("Сигнал", TypeVerticalAxis.Left, ColorSignalAndNoise);
            ChartResultValueNoise = new("Шум", TypeVerticalAxis.Left, ColorNoise);
            ChartResultValueSNR = new("С/Ш", TypeVerticalAxis.Right, ColorSNR);

            ChartsResults = [ChartResultValueCarrier, ChartResultValueSignalNoise, ChartResultValueNoise, ChartResultValueSNR];
            // Only the S/N series starts visible; the other three exist but stay hidden until
            // something turns them on.
            ChartResultValueCarrier.IsVisible = false;
            ChartResultValueSignalNoise.IsVisible = false;
            ChartResultValueNoise.IsVisible = false;

            TableResult = new();
            // The filter predicate returns true for a row whose SNR cell reads as a number at or
            // above Limit. With Limit 3, an SNR of 3.0 gives true and 2.5 gives false, and a row
            // whose SNR cell cannot be read gives false.
            FilterWarning = new FilterDataTable((indexRow) =>
            {
                if (TableResult.GetValueCellDouble(Column_SNR, indexRow, out var value))
                {
                    if (value >= Limit)
                    {
                        return true;
                    }
                }
                return false;
            }, TableResult);

            TableResult.Filters.Add(FilterWarning);
            // Routes every cell click in the result table to ClickCarrierInTable, which decides
            // whether the click moves the marker.
            TableResult.CellClicks.Add(new CellClick(ClickCarrierInTable));

            // Moves the ParametersUpdated subscription from the old analyser to the new one.
            // Without the unsubscribe, a deselected analyser would keep driving
            // CurrentFrequencyHF.
            AlmeRa.Analysers.SelectedAnalyserChanged += (oldValue, newValue) =>
            {
                if (oldValue != null)
                {
                    oldValue.ParametersUpdated -= AnalyserParametersUpdate;
                }
                if (newValue != null)
                {
                    newValue.ParametersUpdated += AnalyserParametersUpdate;
                }
            };

            // SelectedAnalyserChanged only fires on a later change, so an analyser already
            // selected at construction is subscribed here by hand.
            if (AlmeRa.Analysers.Selected != null)
            {
                AlmeRa.Analysers.Selected.ParametersUpdated += AnalyserParametersUpdate;
            }
        }

        /// <summary>
        /// Кликнули по несущей в таблице.
        /// </summary>
        public void ClickCarrierInTable(CellClickArgs args)
        {
            // Non-numeric cells are ignored; the text is parsed with the current culture's number
            // format.
            if (double.TryParse(args.CellValue?.ToString(), out var value))
            {
                // Only clicks in the HF frequency column move the marker, and only while no
                // automatic run is active and row clicks are enabled. This prevents a click from
                // fighting the loop, which sets the marker on every automatic pass.
                if (args.FieldName.Contains(Column_F_HF.Tag) && IsAutoSet == false && IsEnabledUpdateToRowClick == true)
                {
                    // The cell value is scaled by 1e6 before becoming the marker position, so a
                    // cell showing 12.5 places the marker at 12 500 000.
                    PositionMarkerOnChartResult = value * 1e6;
                }
            }
        }

        partial void OnCurrentFrequencyHFChanged(double value)
        {
        }

        /// <summary>
        /// Every marker move, whether from a table click or from the automatic loop, reaches the
        /// virtual UpdatedPositionMarker, which does nothing in this class.
        /// </summary>
        partial void OnPositionMarkerOnChartResultChanged(double value)
        {
            UpdatedPositionMarker();
        }

        /// <summary>
        /// Copies the flag into the filter and refreshes the table so that every row is
        /// re-evaluated against the filter at once.
        /// </summary>
        partial void OnFilterWarningIsEnabledChanged(bool value)
        {
            FilterWarning.IsEnabled = FilterWarningIsEnabled;
            TableResult.Update();
        }

        public virtual void UpdatedPositionMarker()
        {
        }

        /// <summary>
        /// Tracks the analyser's own central frequency only during a manual run. During an
        /// automatic run, CurrentFrequencyHF is chosen by the loop and must not be overwritten.
        /// </summary>
        private async void AnalyserParametersUpdate()
        {
            if (IsRun == true && IsAutoSet == false)
            {
                CurrentFrequencyHF = AlmeRa.Analysers.Selected.CentralFrequency;
            }
        }

        partial void OnIsRunChanged(bool value)
        {
        }

        partial void OnIsAutoSetChanged(bool value)
        {
        }

        /// <summary>
        /// Routes the analyser input switch as soon as the antenna type changes; StartAsync routes
        /// it again on every start.
        /// </summary>
        partial void OnTypeAntennaAnalyserChanged(TypeToolMeasure value)
        {
            App.ManagerSwitches.SelectedInputTypeToolMeasure = value;
        }

        /// <summary>
        /// Routes the generator output switch immediately, although StartAsync later routes it only
        /// when the HF generator is in use.
        /// </summary>
        partial void OnTypeAntennaGeneratorChanged(TypeToolMeasure value)
        {
            App.ManagerSwitches.SelectedOutputTypeToolMeasure = value;
        }

        /// <summary>
        /// Обновить полный прогресс.
        /// </summary>
        public virtual void UpdateFullProgress()
        {
            CurrentProgress = 0;
            FullProgress = 0;
            //ЗДЕСЬ РАСЧИТАТЬ ПОЛНЫЙ ПРОГРЕСС
            //ЕСЛИ НЕ РАСЧИТАТЬ - ТО ПРОГРЕСС НЕ РАССЧИТАЕТСЯ
        }

        /// <summary>
        /// Обновить временной прогресс.
        /// </summary>
        public virtual void UpdateTimeProgress()
        {
            // Requires at least one finished step; before that, the elapsed-time ratio has no base
            // and the times are left unchanged. The total is extrapolated from the fraction done.
            // For example, 2 minutes elapsed with 10 of 40 steps done gives a fraction of 0.25, a
            // total of 8 minutes and 6 minutes remaining.
            if (CurrentProgress > 0)
            {
                IsVisibleTimeProrgess = true;
                TimeSpan currentTimeProgress = (DateTime.Now - StartTimeProgress);
                TimeSpan fullTimeProgress = currentTimeProgress / ((double)CurrentProgress / (double)FullProgress);
                TimeSpan waitTimeProgress = fullTimeProgress - currentTimeProgress;

                // Only the hours, minutes and seconds parts are carried over, so fractions of a
                // second are dropped from the displayed times.
                CurrentTimeProgress = new TimeSpan(currentTimeProgress.Hours, currentTimeProgress.Minutes, currentTimeProgress.Seconds);
                WaitTimeProgress = new TimeSpan(waitTimeProgress.Hours, waitTimeProgress.Minutes, waitTimeProgress.Seconds);
                FullTimeProgress = new TimeSpan(fullTimeProgress.Hours, fullTimeProgress.Minutes, fullTimeProgress.Seconds);
            }
        }

        /// <summary>
        /// Обновить текущий прогресс.
        /// </summary>
        public virtual void UpdateCurrentProgress()
        {
            // Called once per completed automatic step from MainAlgorithmAsync, so CurrentProgress
            // counts finished frequency points since the last reset.
            CurrentProgress++;
            UpdateTimeProgress();
        }

        /// <summary>
        /// Окно с вопросом о очистке данных.
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> ShowMessageClearData()
        {
            // CheckIsRunAutoSet treats a false answer as a refusal to start.
            return await MessageBoxWindow.ShowQuestion("У вас есть данные в таблице. Хотите их заменить?", "");
        }

        /// <summary>
        /// Проверить перед запуском автоматического измерения.
        /// </summary>
        public virtual async Task<bool> CheckIsRunAutoSet()
        {
            // An empty table starts without asking. A non-empty table needs the user's agreement,
            // and then both the table and the charts are wiped before the run.
            if (TableResult.Rows.Count > 0)
            {
                if (await ShowMessageClearData() == false)
                {
                    return false;
                }
                TableResult.Clear.Invoke();
                Clear();
                return true;
            }
            return true;
        }

        /// <summary>
        /// Сброс настроек метода.
        /// </summary>
        public virtual void Reset()
        {
            // The analyser is configured only when one is selected. Sweeping mode, auto
            // attenuator, reference level 0, fixed RBW 10 and the average detector are set for
            // every type.
            if (AlmeRa.Analysers.Selected != null)
            {
                AlmeRa.Analysers.Selected.Mode = TupleModeAnalyser.Sweeping;
                AlmeRa.Analysers.Selected.IsAutoAttenuator = true;
                AlmeRa.Analysers.Selected.RefLevel = 0;
                AlmeRa.Analysers.Selected.IsAutoRBW = false;
                AlmeRa.Analysers.Selected.IsAutoVBW = false;
                AlmeRa.Analysers.Selected.RBW = 10;
                AlmeRa.Analysers.Selected.Detector = TupleDetectorAnalyser.Average;

                // VBW, window, spur rejection and preamplifier depend on the analyser type; any
                // type not listed keeps its current values for these four settings.
                switch (AlmeRa.Analysers.Selected.Type)
                {
                    case TypeAnalyser.EV4116B1:
                        AlmeRa.Analysers.Selected.VBW = 1;
                        AlmeRa.Analysers.Selected.Window = TupleWindowAnalyser.Blackman_Nuttall;
                        AlmeRa.Analysers.Selected.SpurRejection = TupleSpurRejectionAnalyser.Standard;
                        AlmeRa.Analysers.Selected.Preamplifier = TuplePreamplifierAnalyser.AutoOn;
                        break;

                    case TypeAnalyser.EV4118B17:
                    case TypeAnalyser.EV2118B:
                    case TypeAnalyser.R5_4007:
                        AlmeRa.Analysers.Selected.VBW = 5;
                        AlmeRa.Analysers.Selected.Window = TupleWindowAnalyser.Gaussian_CISPR;
                        AlmeRa.Analysers.Selected.SpurRejection = TupleSpurRejectionAnalyser.Enable;
                        AlmeRa.Analysers.Selected.Preamplifier = TuplePreamplifierAnalyser.On;
                        break;
                }
            }

            // Zeroes the step counters and displayed times so that a fresh run starts its progress
            // and time estimate from nothing.
            CurrentProgress = 0;
            FullProgress = 0;
            WaitTimeProgress = TimeSpan.Zero;
            CurrentTimeProgress = TimeSpan.Zero;
            FullTimeProgress = TimeSpan.Zero;

            CountDangerousFrequencies = 0;

            // An automatic run left by a tab switch must not resume when the method starts again.
            ButtonsStartStop.IsAuto = false;
            // With IsAutoSet false, a loop that is still running continues in manual mode.
            IsAutoSet = false;
            Clear();
            // Restores the SNR threshold used by FilterWarning to 3, before the table is cleared.
            Limit = 3;
            TableResult.Clear.Invoke();
            if (App.ManagerAudio.SelectedGenerator != null)
            {
                App.ManagerAudio.SelectedGenerator.Frequency = 1025;
            }
            // Lets a subclass rename the table columns, for example after units change; it does
            // nothing here.
            UpdateNamesColumns();
        }

        /// <summary>
        /// Очистить графики и данные.
        /// </summary>
        public virtual void Clear()
        {
            // Clears only the four chart series. The result table is cleared separately by callers
            // such as Reset and CheckIsRunAutoSet.
            ChartResultValueCarrier.Clear();
            ChartResultValueSignalNoise.Clear();
            ChartResultValueNoise.Clear();
            ChartResultValueSNR.Clear();
        }

        /// <summary>
        /// Показать панель которая позволяет включить или отключить генераторы перед началом измерений.
        /// </summary>
        public virtual async Task<bool> ShowPanelGenerators()
        {
            // Marks each generator as available only when a matching device is selected, so the
            // panel can show missing generators as unavailable.
            GeneratorHFInfo.IsEnabled = App.ManagerGenerators.Selected != null;
            GeneratorLFInfo.IsEnabled = App.ManagerAudio.SelectedGenerator != null;

            // The panel lists only generators the method is set to use. With neither in use, the
            // start goes ahead without showing the panel.
            GeneratorsInfo.Clear();
            if (IsUsingGeneratorHF)
            {
                GeneratorsInfo.Add(GeneratorHFInfo);
            }
            if (IsUsingGeneratorLF)
            {
                GeneratorsInfo.Add(GeneratorLFInfo);
            }

            if (GeneratorsInfo.Count == 0)
            {
                return true;
            }

            // The panel's result decides whether the automatic start continues; the user's choices
            // stay in each GeneratorInfo.IsSelected, which the Enable and Disable methods check.
            return await MessageBoxWindow.ShowPanel(new SelectEnableGenerators() { GeneratorsInfo = GeneratorsInfo }, "Генераторы");
        }

        /// <summary>
        /// Проверка перед началом работы.
        /// </summary>
        public virtual async Task<bool> CheckSwitch()
        {
            // Does no work and always allows the start; a subclass can override it to check the
            // switch hardware.
            await Task.Run(() =>
            {
            });

            return true;
        }

        /// <summary>
        /// Запуск автоматических измерений.
        /// </summary>
        public async Task StartAutoAsync()
        {
            // The three checks run in order, and each one runs only if the previous one passed:
            // replacing old data, choosing generators, then checking switches.
            bool canStart = await CheckIsRunAutoSet();
            if (canStart == true)
            {
                canStart = await ShowPanelGenerators();
            }
            if (canStart == true)
            {
                canStart = await CheckSwitch();
            }

            if (canStart == true)
            {
                // A running loop is stopped first, because StartAsync does nothing while IsRun is
                // true, so the new settings would otherwise never take effect.
                await StopAsync();

                CurrentProgress = 0;
                // This remembers the synchronisation flag, because EnableGeneratorHF turns it off.
                // StopAutoAsync, or the run ending on its own, restores it only if it was on.
                lastIsSynchronizationFrequency = App.ManagerGenerators.IsSynchronizationFrequency;
                // Resets the step counters and lets a subclass set FullProgress before IsAutoSet
                // turns on and the loop starts counting.
                UpdateFullProgress();
                IsAutoSet = true;
                IsVisibleProrgess = true;
                ButtonsStartStop.IsAuto = true;
                WaitTimeProgress = TimeSpan.Zero;
                CurrentTimeProgress = TimeSpan.Zero;
                FullTimeProgress = TimeSpan.Zero;
                // The start time is taken after the dialogs, so time spent answering them does not
                // inflate the time estimate.
                StartTimeProgress = DateTime.Now;

                CountDangerousFrequencies = 0;

                // Returns once the loop's first pass has completed, because StartAsync waits for
                // waitStartHandler.
                await StartAsync();
            }
            else
            {
                // When any check fails, the method falls back to manual measurement: the auto flag
                // is cleared on every button and the loop is (re)started. If the loop is still
                // running, StartAsync leaves it as it is.
                IsVisibleProrgess = true;
                IsAutoSet = false;
                foreach (var item in ButtonsStartStopList)
                {
                    item.IsAuto = false;
                }
                await StartAsync();
            }
        }

        /// <summary>
        /// Ставим на паузу автоматические измерения.
        /// </summary>
        public async Task PauseAutoAsync()
        {
            // Restarts the loop in manual mode without EndAutoSet, so the generators stay on and
            // the progress counters and saved synchronisation flag are kept for ResumeAutoAsync.
            await StopAsync();
            IsAutoSet = false;
            await StartAsync();
        }

        /// <summary>
        /// Запускаем автоматические измерения после паузы.
        /// </summary>
        public async Task ResumeAutoAsync()
        {
            // Returns to automatic mode without the start checks and without resetting progress,
            // so counting continues from where the pause left it.
            await StopAsync();
            IsAutoSet = true;
            await StartAsync();
        }

        /// <summary>
        /// Остановить измерения.
        /// </summary>
        public async Task StopAsync()
        {
            // Nothing to wait for when the loop is not running. Otherwise, clearing IsRun makes
            // the loop leave after its current pass.
            if (IsRun == true)
            {
                IsRun = false;

                if (AlmeRa.Analysers.Selected != null)
                {
                    // Stopping the analyser is awaited before the wait, so the loop's pending
                    // acquisition can end instead of holding the wait open.
                    await AlmeRa.Analysers.Selected.StopAsync();
                }

                // Blocks on a pool thread until MainAlgorithmAsync sets waitStopHandler on exit.
                // The caller's thread stays free meanwhile, which the loop needs if it continues
                // on that thread.
                await Task.Run(() =>
                {
                    waitStopHandler.WaitOne();
                });
            }

            IsRun = false;
        }

        /// <summary>
        /// Остановить автоматические измерения.
        /// </summary>
        public async Task StopAutoAsync()
        {
            // The loop is stopped before EndAutoSet so that turning off the generators cannot
            // overlap a pass that is still measuring; the loop then restarts in manual mode.
            await StopAsync();
            EndAutoSet();
            await StartAsync();
        }

        /// <summary>
        /// Выход из автоматических измерений: генераторы выключаются, синхронизация частоты
        /// восстанавливается, если была включена, и возвращаются ручные настройки.
        /// </summary>
        private void EndAutoSet()
        {
            // Both generators are turned off, each guarded by its own use, selection and device
            // checks.
            DisableGeneratorHF();
            DisableGeneratorLF();

            // Synchronisation is turned back on only if it was on before the run; if it was off,
            // it stays as EnableGeneratorHF left it.
            if (lastIsSynchronizationFrequency)
            {
                App.ManagerGenerators.IsSynchronizationFrequency = lastIsSynchronizationFrequency;
            }

            ButtonsStartStop.IsAuto = false;
            IsAutoSet = false;
            // A subclass can override UpdateSettingsAfterStopAuto to return the analyser to manual
            // settings; it does nothing here.
            UpdateSettingsAfterStopAuto();
        }

        public virtual void UpdateSettingsAfterStopAuto()
        {
        }

        /// <summary>
        /// Запуск автоматическиз измерений.
        /// </summary>
        public async Task StartAsync()
        {
            // Does nothing if the loop is already running, so it is safe to call repeatedly.
            if (IsRun == false)
            {
                // The analyser input is always routed; the generator output is routed only when
                // the HF generator is in use.
                App.ManagerSwitches.SelectedInputTypeToolMeasure = TypeAntennaAnalyser;
                if (IsUsingGeneratorHF == true)
                {
                    App.ManagerSwitches.SelectedOutputTypeToolMeasure = TypeAntennaGenerator;
                }

                // IsRun must be true before the loop is launched, or its while condition would
                // fail at once.
                IsRun = true;
                // Fresh events for each start mean that a Set left over from an earlier run cannot
                // release this start's wait before the new loop has done a pass.
                waitHandler = new(false);
                waitStartHandler = new(false);
                // Not awaited, so the loop keeps running after StartAsync returns; it runs on the
                // caller's thread up to its first await.
                MainAlgorithmAsync();
                // Waits on a pool thread until the loop sets waitStartHandler at the end of its
                // first pass, or at once when no analyser is selected.
                await Task.Run(() =>
                {
                    waitStartHandler.WaitOne();
                });
            }
        }

        public virtual void UpdateStartSetting()
        {
        }

        /// <summary>
        /// Returning false makes the loop skip the chart, progress and stop handling for that pass;
        /// here it always allows the update.
        /// </summary>
        public virtual async Task<bool> UpdateDataAutoSet()
        {
            return true;
        }

        /// <summary>
        /// Обновить графики и таблицу.
        /// </summary>
        /// <param name="isAddDataCarrier">Добавить несущую.</param>
        public virtual void UpdateChartsAndTable(bool isAddDataCarrier = true)
        {
        }

        /// <summary>
        /// Its result becomes IsAutoSet, so true continues the automatic run and false ends it.
        /// </summary>
        public virtual async Task<bool> ShowMessageAfterMeasurement()
        {
            return true;
        }

        /// <summary>
        /// Called after each automatic step to move CurrentFrequencyHF and CurrentFrequencyLF to
        /// the next point; it does nothing here, so an automatic run stays on the same frequencies.
        /// </summary>
        public virtual void SetNextFrequencies()
        {
        }

        /// <summary>
        /// Its result becomes IsAutoSet, so returning true keeps the automatic run going; in this
        /// class it never ends the run.
        /// </summary>
        public virtual bool CheckStop()
        {
            return true;
        }

        public virtual void UpdateNamesColumns()
        {
        }

        public virtual void UpdateLabelAxis()
        {
            // Needs a selected analyser; the unit text is the second item of its UnitMeasure
            // tuple. The right axis always shows S/N in dB, matching GetSNR.
            LabelLeftAxisChart = $"Уровень, {AlmeRa.Analysers.Selected.UnitMeasure.Item2}";
            LabelRightAxisChart = $"Сигнал/Шум, дБ";
        }

        /// <summary>
        /// Обновить параметры если не выбрана авто настройка.
        /// </summary>
        public virtual void UpdateParametersNoAutoSet()
        {
        }

        /// <summary>
        /// Главный алгоритм.
        /// </summary>
        public async Task MainAlgorithmAsync()
        {
            // With no analyser selected, the loop never runs; both events are still set, so
            // StartAsync and a later StopAsync with IsRun true do not wait forever.
            if (AlmeRa.Analysers.Selected != null)
            {
                // Called once per start, before the first pass, so a restart from UpdateAsync or a
                // pause re-applies it.
                UpdateStartSetting();
                // Sets the analyser's averaging count to zero so that the first acquisition does
                // not average with data from before the start.
                ResetAveraging();
                // Each pass does either one automatic step or one manual measurement; IsRun is
                // checked only between passes, so a stop takes effect after the current pass.
                while (IsRun == true)
                {
                    if (IsAutoSet == true)
                    {
                        // Moves the marker to the frequency about to be measured, which also calls
                        // UpdatedPositionMarker.
                        PositionMarkerOnChartResult = CurrentFrequencyHF;

                        if (await UpdateDataAutoSet() == true)
                        {
                            // A stop can arrive while UpdateDataAutoSet is awaited. Leaving the
                            // loop here skips the update of the charts and table, but still
                            // releases a pending StartAsync and StopAsync.
                            if (IsRun == false)
                            {
                                waitStartHandler.Set();
                                break;
                            }

                            //Обновляем графики и таблицу
                            UpdateChartsAndTable();
                            // Order matters: results are stored and labelled for the current point
                            // before SetNextFrequencies moves on and the step is counted.
                            UpdateNamesColumns();
                            UpdateLabelAxis();

                            SetNextFrequencies();

                            UpdateCurrentProgress();

                            // Either hook can end the automatic run; CheckStop is asked only if
                            // ShowMessageAfterMeasurement wants to continue.
                            IsAutoSet = await ShowMessageAfterMeasurement();

                            if (IsAutoSet == true)
                            {
                                IsAutoSet = CheckStop();
                            }

                            if (IsAutoSet == false)
                            {
                                // Turns off the generators and restores settings, while IsRun
                                // stays true; the loop then carries on in manual mode.
                                EndAutoSet();
                            }
                        }
                    }
                    else
                    {
                        // Manual mode measures at whatever central frequency the analyser
                        // currently has, with the current LF; the result is not stored, only shown
                        // through the spectrum and markers.
                        UpdateParametersNoAutoSet();
                        await GetMeasurement(AlmeRa.Analysers.Selected.CentralFrequency, CurrentFrequencyLF);
                    }
                    // Set after every pass. Only the first Set releases StartAsync; because an
                    // AutoResetEvent stays signalled until someone waits, later Sets have no
                    // further effect.
                    waitStartHandler.Set();
                }
                // Reached only after IsRun goes false, which releases the StopAsync that cleared
                // it.
                waitStopHandler.Set();
            }
            else
            {
                waitStartHandler.Set();
                waitStopHandler.Set();
            }
        }

        /// <summary>
        /// Обновить данные не меняя счётчик измерений.
        /// </summary>
        public virtual async Task UpdateAsync()
        {
            // Only manual mode restarts; during an automatic run nothing is restarted, so the step
            // sequence is not disturbed.
            if (IsAutoSet == false)
            {
                bool wasRunning = IsRun;

                // A loop that was stopped stays stopped; a running one is restarted, which runs
                // UpdateStartSetting and ResetAveraging again.
                await StopAsync();
                if (wasRunning == true)
                {
                    await StartAsync();
                }
            }
        }

        public virtual void UpdateParametersAfterGetDataAnalyser()
        {

        }

        /// <summary>
        /// Получить одиночное измерение.
        /// </summary>
        /// <param name="isShowData">Отображать результаты.</param>
        /// <returns></returns>
        private async Task<bool> GetDataOnce(bool isShowData = false)
        {
            // Returns false when no analyser is selected or the acquisition fails; in both cases
            // no properties are touched.
            if (AlmeRa.Analysers.Selected != null)
            {
                if (await AlmeRa.Analysers.Selected.GetDataAsync() == false)
                {
                    return false;
                }

                // The hook runs after every acquisition, including averaging repeats and calls
                // that do not show data.
                UpdateParametersAfterGetDataAnalyser();

                // The trace start, bin size and spectrum are copied together, because
                // GetMeasurement turns frequencies into indices with TraceStartFrequency and
                // TraceBinSize and then reads Spectrum.
                if (isShowData == true)
                {
                    TraceStartFrequency = AlmeRa.Analysers.Selected.TraceStartFrequency;
                    TraceBinSize = AlmeRa.Analysers.Selected.TraceBinSize;
                    Resolution = AlmeRa.Analysers.Selected.Resolution;
                    // Demodulation spectra are taken only in demodulation mode; in other modes the
                    // existing lists are emptied in place.
                    if (AlmeRa.Analysers.Selected.Mode.Item1 == TypeModeAnalyser.Demodulation)
                    {
                        SpectrumDemodulation = AlmeRa.Analysers.Selected.SpectrumDemodulationLF;
                        SpectrumDemodulation_mkV = AlmeRa.Analysers.Selected.SpectrumDemodulationLF_mkV;
                    }
                    else
                    {
                        SpectrumDemodulation.Clear();
                        SpectrumDemodulation_mkV.Clear();
                    }

                    Spectrum = AlmeRa.Analysers.Selected.Spectrum;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Получить один или несколько замеров для среднего результата.
        /// </summary>
        /// <param name="isShowData">Отображать результаты.</param>
        /// <returns></returns>
        public async Task<bool> GetDataAnalyser(bool isShowData = true)
        {
            if (AlmeRa.Analysers.Selected != null)
            {
                // Acquires at least once, then repeats while the analyser reports it is still
                // averaging and the loop is running. The first failure ends the call with false.
                do
                {
                    if (!await GetDataOnce(isShowData))
                    {
                        return false;
                    }
                }
                while (AlmeRa.Analysers.Selected.IsAveraging == true && IsRun == true);//повторяем для усреднения

                // After a stop, data that did arrive is reported as false, so callers do not
                // record a measurement taken while stopping.
                if (IsRun == true)//чтобы при нажатии стоп. не получить результаты измерения
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Сбросить усреднение.
        /// </summary>
        public virtual void ResetAveraging()
        {
            // Sets the count to zero so that the next acquisitions start a new average rather than
            // continuing one from other settings or frequencies.
            if (AlmeRa.Analysers.Selected != null)
            {
                AlmeRa.Analysers.Selected.CountAveraging = 0;
            }
        }

        /// <summary>
        /// One measurement: the carrier at FrequencyHF, the lower sideband at HF−LF and the upper
        /// one at HF+LF. Each sideband also has readings 10 below (L10) and 10 above (R10) its
        /// frequency. The three Left fields stay 0 when the lower sideband is not measured.
        /// </summary>
        public struct Measurement
        {
            public double FrequencyHF;
            public double FrequencyLF;
            public double ValueCarrier;
            public double ValueCarrierLeft;
            public double ValueCarrierLeftL10;
            public double ValueCarrierLeftR10;
            public double ValueCarrierRight;
            public double ValueCarrierRightL10;
            public double ValueCarrierRightR10;
        }

        /// <summary>
        /// Получить измерение несущей и боковых составляющих.
        /// </summary>
        /// <param name="frequencyHF">Частота ВЧ.</param>
        /// <param name="frequencyLF">Частота НЧ.</param>
        /// <param name="isUpdateMarkers">Обновлять маркеры.</param>
        /// <returns></returns>
        public virtual async Task<Measurement?> GetMeasurement(double frequencyHF, double frequencyLF, bool isUpdateMarkers = true)
        {
            Measurement measure = default;
            // The central frequency is set before any span decision, because the start/stop branch
            // compares the central frequency against the analyser's lowest start.
            AlmeRa.Analysers.Selected.CentralFrequency = frequencyHF;
            bool isMeasureLeft = true;

            // The lower sideband is measured only when HF−LF lies more than 1000 above the
            // analyser's minimum frequency. For example, with a minimum of 9000 and LF 1000, HF
            // 12000 qualifies because 12000 > 11000.
            if (frequencyHF > AlmeRa.Analysers.Selected.FrequencyMinimum + frequencyLF + 1000)
            {
                // The span is widened only when it cannot hold the carrier plus LF+20 on each
                // side. For example, with LF 1000 the span needs to exceed 2040, and a narrower
                // one is replaced by 2·1000+1000 = 3000.
                if ((frequencyLF + 20) * 2 > AlmeRa.Analysers.Selected.Span)
                {
                    double span = frequencyLF * 2 + 1000;
                    // If a centred span would start below the lowest allowed start frequency,
                    // start/stop assignment is used and the span is laid upward from that lowest
                    // start instead.
                    if (AlmeRa.Analysers.Selected.CentralFrequency - span / 2 < AlmeRa.Analysers.Selected.StartFrequencyMinimum)
                    {
                        // Here the span starts at the lowest allowed start and runs upward by
                        // span, so the carrier is no longer in the middle of the trace.
                        AlmeRa.Analysers.Selected.FrequencyAssignment = TypeFrequencyAssignment.StartStop;
                        AlmeRa.Analysers.Selected.StartFrequency = AlmeRa.Analysers.Selected.StartFrequencyMinimum;
                        AlmeRa.Analysers.Selected.StopFrequency = AlmeRa.Analysers.Selected.StartFrequency + span;
                    }
                    else
                    {
                        AlmeRa.Analysers.Selected.FrequencyAssignment = TypeFrequencyAssignment.CenterSpan;
                        AlmeRa.Analysers.Selected.Span = span;
                        AlmeRa.Analysers.Selected.CentralFrequency = frequencyHF;
                    }
                }
                else
                {
                    // The span is already wide enough, so only the centre is moved to the carrier.
                    AlmeRa.Analysers.Selected.FrequencyAssignment = TypeFrequencyAssignment.CenterSpan;
                    AlmeRa.Analysers.Selected.CentralFrequency = frequencyHF;
                }
            }
            else
            {
                // HF is too close to the minimum for a lower sideband, so the span runs from the
                // minimum up to 1000 beyond the upper sideband. For example, with a minimum of
                // 9000, HF 10000 and LF 1000, the span is 3000 centred at 10500, covering 9000 to
                // 12000.
                isMeasureLeft = false;
                double span = frequencyHF + frequencyLF + 1000 - AlmeRa.Analysers.Selected.FrequencyMinimum;
                double central = AlmeRa.Analysers.Selected.FrequencyMinimum + span / 2;
                AlmeRa.Analysers.Selected.FrequencyAssignment = TypeFrequencyAssignment.CenterSpan;
                AlmeRa.Analysers.Selected.Span = span;
                AlmeRa.Analysers.Selected.CentralFrequency = central;
            }

            // The average is restarted at the new settings, and CurrentFrequencyHF is updated
            // before the acquisition so the display already shows the point being measured.
            ResetAveraging();
            CurrentFrequencyHF = frequencyHF;

            // Returns null on an acquisition failure or a stop, so callers see no partial
            // measurement.
            if (await GetDataAnalyser(true) == false)
            {
                return null;
            }

            // Indices come from the trace start and bin size that GetDataAnalyser(true) has just
            // stored, so they refer to this acquisition's spectrum.
            int indexCarrier = Tools.GetIndexByFrequency(frequencyHF, TraceStartFrequency, TraceBinSize);
            int indexLeft = Tools.GetIndexByFrequency(frequencyHF - frequencyLF, TraceStartFrequency, TraceBinSize);
            int indexLeftL10 = Tools.GetIndexByFrequency(frequencyHF - frequencyLF - 10, TraceStartFrequency, TraceBinSize);
            int indexLeftR10 = Tools.GetIndexByFrequency(frequencyHF - frequencyLF + 10, TraceStartFrequency, TraceBinSize);
            int indexRight = Tools.GetIndexByFrequency(frequencyHF + frequencyLF, TraceStartFrequency, TraceBinSize);
            int indexRightL10 = Tools.GetIndexByFrequency(frequencyHF + frequencyLF - 10, TraceStartFrequency, TraceBinSize);
            int indexRightR10 = Tools.GetIndexByFrequency(frequencyHF + frequencyLF + 10, TraceStartFrequency, TraceBinSize);

            measure.FrequencyHF = frequencyHF;
            measure.FrequencyLF = frequencyLF;

            // An index outside the spectrum makes the List indexer throw, and any such throw turns
            // the whole measurement into null. Lower-sideband indices are read only when that
            // sideband was measured.
            try
            {
                measure.ValueCarrier = Spectrum[indexCarrier];
                if (isMeasureLeft == true)
                {
                    measure.ValueCarrierLeft = Spectrum[indexLeft];
                    measure.ValueCarrierLeftL10 = Spectrum[indexLeftL10];
                    measure.ValueCarrierLeftR10 = Spectrum[indexLeftR10];
                }
                measure.ValueCarrierRight = Spectrum[indexRight];
                measure.ValueCarrierRightL10 = Spectrum[indexRightL10];
                measure.ValueCarrierRightR10 = Spectrum[indexRightR10];
            }
            catch
            {
                return null;
            }

            // The side markers are placed from the CurrentFrequencyHF and CurrentFrequencyLF
            // properties. When the lower sideband was skipped, the left marker shows the default
            // value 0.
            if (isUpdateMarkers == true)
            {
                MarkerCentral.Position = CurrentFrequencyHF;
                MarkerCentral.Value = Tools.ValueToString(measure.ValueCarrier);
                MarkerLeft.Position = CurrentFrequencyHF - CurrentFrequencyLF;
                MarkerLeft.Value = Tools.ValueToString(measure.ValueCarrierLeft);
                MarkerRight.Position = CurrentFrequencyHF + CurrentFrequencyLF;
                MarkerRight.Value = Tools.ValueToString(measure.ValueCarrierRight);
            }

            return measure;
        }

        /// <summary>
        /// Включить генератор ВЧ.
        /// </summary>
        public virtual async Task EnableGeneratorHF()
        {
            // The level -100 stays in ValueLevelGeneratorHF whenever no HF generator is actually
            // switched on.
            ValueLevelGeneratorHF = -100;

            // Frequency synchronisation is switched off on every call, even when no generator is
            // enabled; StartAutoAsync saves the previous state so that EndAutoSet can restore it.
            App.ManagerGenerators.IsSynchronizationFrequency = false;

            // All three must hold: the method uses the HF generator, the user chose it in the
            // panel, and a device is selected.
            if (IsUsingGeneratorHF == true &&
                GeneratorHFInfo.IsSelected == true &&
                App.ManagerGenerators.Selected != null)
            {
                // The generator is tuned before it is enabled, so it never emits at a stale
                // frequency.
                App.ManagerGenerators.Selected.Frequency = CurrentFrequencyHF;
                App.ManagerGenerators.Selected.Enable = true;
                ValueLevelGeneratorHF = App.ManagerGenerators.Selected.Level;
                if (App.ManagerGenerators.Selected.IsEnableDelay)
                {
                    // An optional settling wait. The configured delay is truncated to whole
                    // milliseconds for Task.Delay.
                    await Task.Delay((int)App.ManagerGenerators.Selected.Delay);
                }
            }
        }

        /// <summary>
        /// Выключить генератор ВЧ.
        /// </summary>
        public virtual void DisableGeneratorHF()
        {
            // Uses the same three conditions as EnableGeneratorHF, so a generator the user left
            // unselected is not touched.
            if (IsUsingGeneratorHF == true &&
                GeneratorHFInfo.IsSelected == true &&
                App.ManagerGenerators.Selected != null)
            {
                App.ManagerGenerators.Selected.Enable = false;
            }
        }

        /// <summary>
        /// Включить генератор НЧ.
        /// </summary>
        public virtual void EnableGeneratorLF()
        {
            // Tunes the audio generator to the current LF before enabling it, under the same use,
            // selection and device conditions as the HF generator.
            if (IsUsingGeneratorLF == true &&
                GeneratorLFInfo.IsSelected == true &&
                App.ManagerAudio.SelectedGenerator != null)
            {
                App.ManagerAudio.SelectedGenerator.Frequency = CurrentFrequencyLF;
                App.ManagerAudio.SelectedGenerator.Enable = true;
            }
        }

        /// <summary>
        /// Выключить генератор НЧ.
        /// </summary>
        public virtual void DisableGeneratorLF()
        {
            // Unlike EnableGeneratorLF, this does not check the panel selection, so an in-use
            // audio generator is switched off even if the user left it unselected.
            if (IsUsingGeneratorLF == true &&
                App.ManagerAudio.SelectedGenerator != null)
            {
                App.ManagerAudio.SelectedGenerator.Frequency = CurrentFrequencyLF;
                App.ManagerAudio.SelectedGenerator.Enable = false;
            }
        }

        /// <summary>
        /// Получить отношение сигнал/шум (ед/ед).
        /// </summary>
        /// <param name="signalNoise">Значение сигнала/шума</param>
        /// <param name="noise">Значение шума</param>
        /// <param name="logScale">Статус логарифмической шкалы.</param>
        /// <returns></returns>
        public static double GetSNR(double signalNoise, double noise, bool logScale)
        {
            // On a log scale the values are already in dB, so S/N is their difference: −40 and −50
            // give 10. On a linear scale each value is converted to dB first: 100 and 10 give 20 −
            // 10 = 10. A linear noise of 0 gives +∞, and both values 0 give NaN.
            var SNR = logScale ? signalNoise - noise : 10 * Math.Log10(signalNoise) - 10 * Math.Log10(noise);

            // Negative results are clamped to 0, so −52 against −50 reports 0 rather than −2. NaN
            // fails the comparison and is returned unchanged.
            if (SNR < 0)
            {
                SNR = 0;
            }

            return SNR;
        }
    }
}
