/*
 * Holds the observable settings and latest trace of a spectrum analyser and runs its polling loop.
 * StartAsync repeats GetDataAsync until StopAsync clears the run flag. When a change handler has
 * called Update, the next pass first reapplies settings through UpdateParametersAsync and the
 * virtual SetParametersAsync. It then reads a sweep or IQ block through the virtual getters on a
 * pool thread and stores the spectrum both in dBm and in the selected unit. StopAsync and
 * GetDataAsync coordinate through a cancellation source and two AutoResetEvents, which StopAsync
 * replaces after the loop ends. IQData carries one IQ block and its spectrum.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AlmeRa
{
    public partial class AnalyserBase : ObservableObject
    {
        #region Общие
        [ObservableProperty] private string _name = "";
        [ObservableProperty] private string _serialNumber = "";
        /// <summary>
        /// Records which pair of frequency settings was edited last: the centre and span handlers
        /// set CenterSpan, and the start and stop handlers set StartStop.
        /// </summary>
        [ObservableProperty] private TypeFrequencyAssignment frequencyAssignment;
        #endregion

        #region Центральная частота
        [ObservableProperty] private bool isAutoCentralFrequency;
        [ObservableProperty] private double centralFrequency = 1e6;
        [ObservableProperty] private double centralFrequencyMinimum;
        [ObservableProperty] private double centralFrequencyMaximum = 1e10;
        #endregion

        #region Полоса обзора
        [ObservableProperty] private double span = 1e6;
        [ObservableProperty] private double spanMinimum = 1e6;
        [ObservableProperty] private double spanMaximum = 1e6;
        [ObservableProperty] private double realSpan = 1e6;
        #endregion

        #region Начальная/конечная частота
        /// <summary>
        /// While false, edits of StartFrequency neither switch FrequencyAssignment nor schedule an
        /// update; IsAvailableStopFrequency guards StopFrequency the same way.
        /// </summary>
        [ObservableProperty] private bool isAvailableStartFrequency;
        [ObservableProperty] private double startFrequency = 1e6;
        [ObservableProperty] private double startFrequencyMinimum;
        [ObservableProperty] private double startFrequencyMaximum = 1e10;
        [ObservableProperty] private bool isAvailableStopFrequency;
        [ObservableProperty] private double stopFrequency = 1e6;
        [ObservableProperty] private double stopFrequencyMinimum;
        [ObservableProperty] private double stopFrequencyMaximum = 1e10;
        #endregion

        #region Опорный уровень
        [ObservableProperty] private double refLevel;
        [ObservableProperty] private double refLevelMinimum = -100;
        [ObservableProperty] private double refLevelMaximum = 12;
        [ObservableProperty] private bool isAutoRefLevel;
        [ObservableProperty] private bool isAvailableRefLevel = true;
        #endregion

        #region Аттенюатор
        /// <summary>
        /// Chooses which attenuator setting is live: when true only AttenuatorFromList changes
        /// schedule an update, when false only the numeric Attenuator does.
        /// </summary>
        [ObservableProperty] private bool attenuatorIsList;

        [ObservableProperty] private double attenuator;
        [ObservableProperty] private double attenuatorMinimum = 0;
        [ObservableProperty] private double attenuatorMaximum = 20;
        [ObservableProperty] private bool isAutoAttenuator;
        [ObservableProperty] private bool isAvailableAttenuator = true;

        [ObservableProperty] private Tuple<TypeAttenuatorAnalyser, string> attenuatorFromList = TupleAttenuatorAnalyser._0dB;
        [ObservableProperty] private List<Tuple<TypeAttenuatorAnalyser, string>> attenuatorList = new()
        {
            TupleAttenuatorAnalyser._0dB,
            TupleAttenuatorAnalyser._5dB
        };
        #endregion

        #region RBW
        [ObservableProperty] private double rBW = 1000;
        [ObservableProperty] private double rBWMinimum;
        [ObservableProperty] private double rBWMaximum = 1e6;
        [ObservableProperty] private bool isAutoRBW = true;
        #endregion

        #region VBW
        [ObservableProperty] private double vBW = 1000;
        [ObservableProperty] private double vBWMinimum;
        [ObservableProperty] private double vBWMaximum = 1e6;
        [ObservableProperty] private bool isAutoVBW = true;
        #endregion

        #region Разрешение
        /// <summary>
        /// In IQStream and Demodulation modes a value of 0.5 or less turns on the progress bar,
        /// whose length is 10/Resolution timer ticks.
        /// </summary>
        [ObservableProperty] private double resolution = 1;
        [ObservableProperty] private double resolutionMinimum = 0.1;
        [ObservableProperty] private double resolutionMaximum = 10;
        [ObservableProperty] private bool isAvailableResolution = true;
        #endregion

        #region Усиление
        [ObservableProperty] private Tuple<TypeGainAnalyser, string> gain = TupleGainAnalyser._0dB;
        [ObservableProperty] private List<Tuple<TypeGainAnalyser, string>> gainList = new()
        {
            TupleGainAnalyser._0dB,
            TupleGainAnalyser._5dB
        };
        [ObservableProperty] private bool isAvailableGain = true;
        [ObservableProperty] private bool isAutoGain = true;
        #endregion

        #region Детектор
        [ObservableProperty] private Tuple<TypeDetectorAnalyser, string> detector;
        /// <summary>
        /// Replaced in the constructor by a five-entry list, with Sample selected.
        /// </summary>
        [ObservableProperty] private List<Tuple<TypeDetectorAnalyser, string>> detectorList = new()
        {
            TupleDetectorAnalyser.Bypass,
            TupleDetectorAnalyser.RMS,
        };
        [ObservableProperty] private bool isAvailableDetector = true;
        #endregion

        #region Окно
        [ObservableProperty] private Tuple<TypeWindowAnalyser, string> window;
        [ObservableProperty] private List<Tuple<TypeWindowAnalyser, string>> windowList = new();
        [ObservableProperty] private bool isAvailableWindow = true;
        #endregion

        #region Компенсация помех
        [ObservableProperty] private Tuple<TypeSpurRejectionAnalyser, string> spurRejection;
        [ObservableProperty] private List<Tuple<TypeSpurRejectionAnalyser, string>> spurRejectionList = new();
        [ObservableProperty] private bool isAvailableSpurRejection = true;
        #endregion

        #region Предусилитель
        [ObservableProperty] private Tuple<TypePreamplifierAnalyser, string> preamplifier;
        [ObservableProperty] private List<Tuple<TypePreamplifierAnalyser, string>> preamplifierList = new();
        [ObservableProperty] private bool isAvailablePreamplifier = true;
        #endregion

        #region SamplingRate
        [ObservableProperty] private double samplingRate = 1e6;
        #endregion

        #region Единица измерения
        [ObservableProperty] private bool isAvailableUnitMeasure = true;
        [ObservableProperty] private Tuple<ParnasBaseControls.TypeUnitMeasure, string> unitMeasure = ParnasBaseControls.TupleUnitMeasure.dB_mW;
        [ObservableProperty] private List<Tuple<ParnasBaseControls.TypeUnitMeasure, string>> unitMeasureList = new()
        {
            ParnasBaseControls.TupleUnitMeasure.dB_mW,
            ParnasBaseControls.TupleUnitMeasure.mW,
            ParnasBaseControls.TupleUnitMeasure.dB_mkV,
            ParnasBaseControls.TupleUnitMeasure.mkV,
            ParnasBaseControls.TupleUnitMeasure.dB_mV,
            ParnasBaseControls.TupleUnitMeasure.mV,
        };
        #endregion

        #region Единица измерения демодуляции
        [ObservableProperty] private bool isAvailableUnitMeasureDemodulation = true;
        [ObservableProperty] private Tuple<ParnasBaseControls.TypeUnitMeasure, string> unitMeasureDemodulation = ParnasBaseControls.TupleUnitMeasure.dB_mW;
        [ObservableProperty] private List<Tuple<ParnasBaseControls.TypeUnitMeasure, string>> unitMeasureDemodulationList = new()
        {
            ParnasBaseControls.TupleUnitMeasure.dB_mW,
            ParnasBaseControls.TupleUnitMeasure.mW,
            ParnasBaseControls.TupleUnitMeasure.dB_mkV,
            ParnasBaseControls.TupleUnitMeasure.mkV,
            ParnasBaseControls.TupleUnitMeasure.dB_mV,
            ParnasBaseControls.TupleUnitMeasure.mV,
        };
        #endregion

        #region Тип демодуляции
        [ObservableProperty] private Tuple<TypeDemodulationAnalyser, string> typeDemodulation = TupleDemodulationAnalyser.AM;
        [ObservableProperty] private List<Tuple<TypeDemodulationAnalyser, string>> typeDemodulationList = new()
        {
            TupleDemodulationAnalyser.AM,
            TupleDemodulationAnalyser.FM,
        };
        #endregion

        #region Вход внешней частоты
        [ObservableProperty] private bool _isAutoInputRefClock = true;
        #endregion

        #region Вход/выход внешней частоты
        [ObservableProperty] private Tuple<TypeRefClockAnalyser, string> refClock = TupleRefClockAnalyser.Disable;
        [ObservableProperty] private List<Tuple<TypeRefClockAnalyser, string>> refClockList = new()
        {
            TupleRefClockAnalyser.In,
            TupleRefClockAnalyser.Out,
            TupleRefClockAnalyser.Disable
        };
        #endregion

        #region Прогресс бар
        /// <summary>
        /// CurrentProgress is advanced once per 100 ms by the timer started in
        /// UpdateParametersAsync and counts up toward FullProgress; both are reset when parameters
        /// are reapplied.
        /// </summary>
        [ObservableProperty] private double currentProgress;
        [ObservableProperty] private double fullProgress = 1;
        [ObservableProperty] private bool isVisibleProgress;
        #endregion

        #region Trace
        [ObservableProperty] private double traceStartFrequency;
        [ObservableProperty] private double traceBinSize;
        /// <summary>
        /// Replaced with new lists on each pass that read data; Spectrum holds the values converted
        /// to the unit captured for that pass, Spectrum_dBm the dBm values as read.
        /// </summary>
        [ObservableProperty] private List<double>? spectrum;
        [ObservableProperty] private List<double>? spectrum_dBm;

        [ObservableProperty] private List<double>? spectrumDemodulationLF;
        [ObservableProperty] private List<double>? spectrumDemodulationLF_mkV;
        [ObservableProperty] private List<double>? demodulationLF;
        [ObservableProperty] private double traceBinSizeDemodulationLF_ms;
        [ObservableProperty] private double traceMaxTimeDemodulationLF_ms;
        #endregion

        #region Свип
        [ObservableProperty] private double spectrumLeftRange;
        [ObservableProperty] private double spectrumRightRange;
        #endregion

        #region Averaging
        [ObservableProperty] private bool isEnableAveraging;
        /// <summary>
        /// UpdateParametersAsync resets this to 0 each time settings are reapplied; nothing in this
        /// class increments it.
        /// </summary>
        [ObservableProperty] private double countAveraging;
        [ObservableProperty] private double maximumCountAveraging = 1;
        /// <summary>
        /// Reset to NoError at the start of each pass after any reapply, and set to
        /// ErrorAnalyserOverflow when an IQ spectrum holds negative infinity.
        /// </summary>
        [ObservableProperty] private Errors lastError;
        [ObservableProperty] private bool isAveraging;
        #endregion

        /// <summary>
        /// Selects which getter GetDataAsync calls; any other mode, such as Demodulation, reads
        /// nothing there, so the trace stays as it was.
        /// </summary>
        [ObservableProperty] private Tuple<TypeModeAnalyser, string> mode = TupleModeAnalyser.Sweeping;
        [ObservableProperty] private List<Tuple<TypeModeAnalyser, string>> modeList = new()
        {
            TupleModeAnalyser.Sweeping,
            TupleModeAnalyser.IQStream,
        };

        /// <summary>
        /// Mirrors Mode being Sweeping; kept in step both by OnModeChanged and by
        /// UpdateParametersAsync.
        /// </summary>
        [ObservableProperty] private bool isSweep = true;

        /// <summary>
        /// Lowered while UpdateParametersAsync is applying settings and raised once it has
        /// finished.
        /// </summary>
        private bool IsEnabledUpdate;
        private int status;
        private double LastRefLevel;
        private double SweepTime;

        /// <summary>
        /// Признак логарифмической единицы измерения.
        /// </summary>
        public bool IsLog
        {
            get => _islog();
        }
        private bool _islog ()
        {
            // dB_mW, dB_mkV, dB_mV and dBc count as logarithmic; any other unit, such as mW or
            // mkV, counts as linear.
            switch (UnitMeasure.Item1)
            {
                case ParnasBaseControls.TypeUnitMeasure.dB_mW:
                case ParnasBaseControls.TypeUnitMeasure.dB_mkV:
                case ParnasBaseControls.TypeUnitMeasure.dB_mV:
                case ParnasBaseControls.TypeUnitMeasure.dBc:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Each analyser instance has its own flag. StartAsync returns at once while this instance
        /// is running.
        /// </summary>
        [ObservableProperty] private bool isRun;
        /// <summary>
        /// Drives the progress bar in IQStream and Demodulation modes; UpdateParametersAsync stops
        /// it and may replace it, and StopAsync stops it when the loop ends. Being a
        /// DispatcherTimer, its Tick runs on the UI dispatcher.
        /// </summary>
        private DispatcherTimer timer = new();
        /// <summary>
        /// Replaced by stopped() and by StopAsync, so code that kept an earlier Token keeps
        /// watching the old source.
        /// </summary>
        protected CancellationTokenSource cancelReadToken = new(); // Токен отмены задачи чтения данных из анализатора
        /// <summary>
        /// Signalled by stopped() when a pass notices the cancellation; StopAsync waits on it
        /// before clearing the run flag.
        /// </summary>
        AutoResetEvent cancelReadWaitHandler = new AutoResetEvent(false);
        /// <summary>
        /// Signalled by StartAsync after its loop exits; StopAsync waits on it so it returns only
        /// when the loop has ended.
        /// </summary>
        AutoResetEvent waitHandler = new AutoResetEvent(false);
        /// <summary>
        /// Блокировщик, защищающий часть кода при вызове выполнении метода GetData(). Защита на период между выполнениями задач анализатора.
        /// </summary>
        public object lockerGetData { get; private set; } = new();
        /// <summary>
        /// Starts true so the first pass applies settings; Update sets it and UpdateParametersAsync
        /// clears it as its last step.
        /// </summary>
        private bool isNeedUpdate = true;
        public double FrequencyMinimum;
        public double FrequencyMaximum;

        /// <summary>
        /// Флаг выполнение получения данных
        /// </summary>
        public bool isGettingData;

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public AnalyserBase()
        {
            // Assigning CentralFrequency here fires OnCentralFrequencyChanged, so a new instance
            // starts with FrequencyAssignment set to CenterSpan. Span keeps its value and fires
            // nothing, and the start and stop assignments change nothing while their availability
            // flags are still false.
            CentralFrequency = 1e10;
            CentralFrequencyMinimum = 9e3;
            CentralFrequencyMaximum = 20020000000;

            Span = 1e6;
            SpanMinimum = 1;
            SpanMaximum = 20020000000;

            StartFrequency = 1e9;
            StartFrequencyMinimum = 9e3;
            StartFrequencyMaximum = 20020000000;

            StopFrequency = 1e9;
            StopFrequencyMinimum = 9e3;
            StopFrequencyMaximum = 20020000000;

            RefLevel = 0;
            RefLevelMinimum = -100;
            RefLevelMaximum = 23;
            IsAutoRefLevel = false;

            Attenuator = 0;
            AttenuatorMinimum = 0;
            AttenuatorMaximum = 33;
            IsAutoAttenuator = true;

            RBW = 1000;
            RBWMinimum = .1;
            RBWMaximum = 1e7;
            IsAutoRBW = true;

            VBW = 1000;
            VBWMinimum = .1;
            VBWMaximum = 1e7;
            IsAutoVBW = true;

            Resolution = 1;
            ResolutionMinimum = 0;
            ResolutionMaximum = 1000;

            Detector = TupleDetectorAnalyser.Sample;
            DetectorList = new()
            {
                TupleDetectorAnalyser.Sample,
                TupleDetectorAnalyser.PosPeak,
                TupleDetectorAnalyser.Average,
                TupleDetectorAnalyser.NegPeak,
                TupleDetectorAnalyser.RMS,
            };

            Window = TupleWindowAnalyser.FlatTop;
            WindowList = new()
            {
                TupleWindowAnalyser.FlatTop,
                TupleWindowAnalyser.Blackman_Nuttall,
            };

            SpurRejection = TupleSpurRejectionAnalyser.ByPass;
            SpurRejectionList = new()
            {
                TupleSpurRejectionAnalyser.ByPass,
                TupleSpurRejectionAnalyser.Standard,
                TupleSpurRejectionAnalyser.Enhanced,
            };

            Preamplifier = TuplePreamplifierAnalyser.AutoOn;
            PreamplifierList = new()
            {
                TuplePreamplifierAnalyser.AutoOn,
                TuplePreamplifierAnalyser.ForcedOff,
            };
        }

        /// <summary>
        /// Остановка получения данных с анализатора
        /// </summary>
        /// <returns></returns>
        public async Task StopAsync()
        {
            // Cancelling only matters while a pass is reading. The loop's next GetDataAsync sees
            // the request before reading and calls stopped(), which releases this wait. stopped()
            // also installs a fresh token, so passes keep running until the run flag is cleared
            // below.
            if (isGettingData && !cancelReadToken.IsCancellationRequested)
            {// если в настоящий момент данные еще опрашиваются
                cancelReadToken.Cancel(); // инициируем отмену опроса анализатора
                // ожидаем завершения опроса 
                await Task.Run(() => { cancelReadWaitHandler.WaitOne(); });
            }// если в настоящий момент данные еще опрашиваются . Конец

            // Clearing isRun ends StartAsync's loop after its current pass, and the wait returns
            // once StartAsync signals waitHandler.
            if (isRun)
            {// если в настоящий момент уже выполняется основная задача, то нужно дождаться завершения
                isRun = false;
                await Task.Run(() => { waitHandler.WaitOne(); });
            }// если в настоящий момент уже выполняется основная задача, то нужно дождаться завершения . Конец
            // The IQ progress timer stops with the loop; the first pass of the next StartAsync
            // updates the parameters and starts a new one.
            timer?.Stop();
            // Fresh events and a fresh cancellation source, so a later start and stop do not see a
            // signal or cancel request left over from this stop.
            waitHandler = new AutoResetEvent(false);
            cancelReadWaitHandler = new AutoResetEvent(false);
            cancelReadToken = new CancellationTokenSource(); // новый объект для управления отменой
            isGettingData = false;
        }

        /// <summary>
        /// Начать получать данные
        /// </summary>
        /// <returns></returns>
        public async Task StartAsync()
        {
            if (!isRun)
            {
                isRun = true;
                // Forced so the first pass reapplies all settings, even if nothing changed since
                // the last run.
                isNeedUpdate = true;
                while (isRun)
                {
                    // Each pass's result is ignored; after a failed pass, such as one with no
                    // sweep, the loop simply starts the next pass, which begins with its own 10 ms
                    // delay.
                    await GetDataAsync();
                }
                // Releases StopAsync, which waits on this handle before replacing it.
                waitHandler.Set();
            }
        }

        /// <summary>
        /// Выполняет отметку о необходимости обновления параметров устройства. Использовать только полсе завершения задачи опроса.
        /// </summary>
        public void Update()
        {
            // Only raises the flag; the next GetDataAsync pass does the work, so several changes
            // made between passes lead to one reapply.
            isNeedUpdate = true;
        }
        /// <summary>
        /// Обновить параметры
        /// </summary>
        /// <returns></returns>
        public async Task UpdateParametersAsync()
        {
            // The old progress timer is stopped before the mode is checked, so leaving IQ mode or
            // raising Resolution above 0.5 leaves no timer running.
            timer?.Stop();
            IsEnabledUpdate = false;
            IsVisibleProgress = false;
            IsAvailableResolution = Mode.Item1 != TypeModeAnalyser.Sweeping;
            IsSweep = Mode.Item1 == TypeModeAnalyser.Sweeping;
            // Awaited before the progress timer is created, so the bar does not run while the
            // settings are being applied.
            await SetParametersAsync();
            if (Mode.Item1 == TypeModeAnalyser.IQStream || Mode.Item1 == TypeModeAnalyser.Demodulation)
            {
                CurrentProgress = 0;
                // At coarse resolution no bar is shown. At 0.5 or below the bar spans
                // 10/Resolution ticks: Resolution 0.1 gives FullProgress 100, which at one tick
                // per 100 ms fills in 10 s, that is 1/Resolution seconds.
                if (Resolution > 0.5)
                {
                    IsVisibleProgress = false;
                }
                else
                {
                    IsVisibleProgress = true;
                    FullProgress = 10 / Resolution;
                    timer = new()
                    {
                        Interval = new TimeSpan(0, 0, 0, 0, 100)
                    };
                    // Ticks advance the bar only while it is visible; a later reapply hides the
                    // bar and stops this timer.
                    timer.Tick += (object? sender, EventArgs args) =>
                    {
                        if (IsVisibleProgress)
                        {
                            CurrentProgress++;
                        }
                    };
                    timer.Start();
                }
            }
            // CountAveraging was just set to 0, so the test amounts to MaximumCountAveraging being
            // nonzero: with the default of 1 and averaging enabled, IsAveraging becomes true.
            CountAveraging = 0;
            if (IsEnableAveraging && MaximumCountAveraging != CountAveraging)
            {
                IsAveraging = true;
            }
            else
            {
                IsAveraging = false;
            }
            IsEnabledUpdate = true;
            // Cleared last; later passes skip reapplying until a change handler or StartAsync sets
            // it again.
            isNeedUpdate = false;
        }

        /// <summary>
        /// Установить параметры
        /// </summary>
        /// <returns></returns>
        protected virtual async Task SetParametersAsync()
        {

        }

        /// <summary>
        /// Получить коэффициент децимации
        /// </summary>
        /// <param name="nativeSampleRate"></param>
        /// <param name="minDecimation"></param>
        /// <param name="maxDecimation"></param>
        /// <param name="span"></param>
        /// <param name="samplingRate"></param>
        /// <returns></returns>
        protected int GetDecimation(double nativeSampleRate, int minDecimation, int maxDecimation, double span, out double samplingRate)
        {
            // Counts how many times the native rate can be halved while staying at or above the
            // span. With k such halvings the result is 2^(k-1), which keeps the output rate at
            // least twice the span. Example: native 100e6, span 10e6: 100, 50, 25 and 12.5 pass,
            // 6.25 fails, so k = 3, decimation 4 and rate 25e6. span must be positive for the loop
            // to end.
            int decimation = 0;
            for (double i = nativeSampleRate; i >= span; i /= 2)
            {
                decimation++;
            }
            decimation--;
            // k of 0 means the span is above half the native rate, so no decimation is used:
            // native 100e6 with span 60e6 gives 1 and a 100e6 rate. A span above the native rate
            // gives -1 here and also ends at 1.
            if (decimation > 0)
            {
                decimation = (int)Math.Pow(2, decimation - 1);
            }
            else
            {
                decimation = 1;
            }
            // Clamping to the device limits comes after the power-of-two choice, so the result can
            // be a limit that is not a power of two; the output rate is computed from the clamped
            // value.
            if (decimation < minDecimation)
            {
                decimation = minDecimation;
            }
            if (decimation > maxDecimation)
            {
                decimation = maxDecimation;
            }
            samplingRate = nativeSampleRate / decimation;
            return decimation;
        }

        /// <summary>
        /// Called by a pass that found cancellation requested. It installs a fresh token so the
        /// loop's following passes read normally until the run flag clears, then signals the handle
        /// StopAsync is waiting on.
        /// </summary>
        protected void stopped()
        {
            isGettingData = false;
            cancelReadToken = new CancellationTokenSource();
            cancelReadWaitHandler.Set();
        }
        /// <summary>
        /// Выполняет опрос устройства
        /// </summary>
        /// <returns>если true - то получение данныйх с устройства успешно выполнено, инчае - false </returns>
        public async Task<bool> GetDataAsync()
        {
            if (isNeedUpdate) // необходима ли переинициализация объекта
            {// переинициализация объекта
                await UpdateParametersAsync();
            }// необходима ли переинициализация объекта. Конец

            await Task.Delay(10); // Ждем 10 мс
            // Captured once, so every value in this pass is converted to the same unit even if
            // UnitMeasure changes mid-pass.
            ParnasBaseControls.TypeUnitMeasure unitMeasure = UnitMeasure.Item1;
            // Empty arrays mean no data; if nothing is read they stay empty and the stored trace
            // is left as it was.
            double[] newSpectrum = Array.Empty<double>();
            double[] newSpectrum_dBm = Array.Empty<double>();
            LastError = Errors.NoError;
            // Checked before isGettingData is raised, so a cancelled pass reads nothing and leaves
            // the trace unchanged.
            if (cancelReadToken.IsCancellationRequested)
            {
                stopped();
                return false;
            }
            isGettingData = true;
            // Only Sweeping and IQStream read data; any other mode passes with both arrays empty
            // and returns true.
            switch (Mode.Item1)
            {
                case TypeModeAnalyser.Sweeping:
                    SweepData? sweep = null;
                    // The device read runs on a pool thread so the calling thread is not blocked;
                    // awaiting the task brings the result back here.
                    await Task.Run(() => { sweep = GetSweepData(); });
                    if(sweep != null)
                    {
                        newSpectrum_dBm = sweep.GetValueOrDefault().Spectrum_dBm;
                        newSpectrum = new double[newSpectrum_dBm.Length];
                        for (int i = 0; i < newSpectrum_dBm.Length; i++)
                        {
                            // Each dBm value is converted with dB_mW as the source unit and the
                            // captured unit as the target, one for one, so both arrays have the
                            // same length.
                            newSpectrum[i] = ParnasBaseControls.ConverterUnitsMeasure.Convert(newSpectrum_dBm[i], ParnasBaseControls.TypeUnitMeasure.dB_mW, unitMeasure);
                        }
                    }
                    else
                    {
                        // A missing sweep ends the pass with false, and the stored trace is left
                        // unchanged.
                        return false;
                    }
                    break;
                case TypeModeAnalyser.IQStream:
                    IQData? iq = null;
                    await Task.Run(() => { iq = GetIQData(); });
                    if (iq != null)
                    {
                        newSpectrum_dBm = iq.GetValueOrDefault().Spectrum_dBm;
                        newSpectrum = new double[newSpectrum_dBm.Length];
                        for (int i = 0; i < newSpectrum_dBm.Length; i++)
                        {
                            newSpectrum[i] = ParnasBaseControls.ConverterUnitsMeasure.Convert(newSpectrum_dBm[i], ParnasBaseControls.TypeUnitMeasure.dB_mW, unitMeasure);
                        }

                        // Negative infinity in the dBm data is reported as ErrorAnalyserOverflow,
                        // but the spectrum is still stored.
                        if (newSpectrum_dBm.Contains(Double.NegativeInfinity))
                        {
                            LastError = Errors.ErrorAnalyserOverflow;
                        }
                    }
                    break;
            }
            // Only a pass that read data replaces the trace; a missing IQ block keeps the last one.
            if (newSpectrum_dBm.Length != 0)
            {
                // New lists are assigned, so each pass that read data raises change notifications
                // for both traces.
                Spectrum = newSpectrum.ToList();
                Spectrum_dBm = newSpectrum_dBm.ToList();
            }
            isGettingData = false;
            return true;
        }

        /// <summary>
        /// The base class supplies no data: null makes a sweeping pass return false and makes an IQ
        /// pass keep the old trace. Overrides supply the device reads and run on a pool thread.
        /// </summary>
        protected virtual SweepData? GetSweepData() => null;
        protected virtual IQData? GetIQData() => null;

        #region Обработка изменения параметров
        /// <summary>
        /// The generated setters call these hooks after a value changes; most just call Update so
        /// the next pass reapplies settings. Centre and span edits also mark CenterSpan as the
        /// active frequency pair.
        /// </summary>
        partial void OnCentralFrequencyChanged(double oldValue, double newValue)
        {
            if (oldValue != newValue)
            {
                FrequencyAssignment = TypeFrequencyAssignment.CenterSpan;
                Update();
            }
        }

        partial void OnSpanChanged(double oldValue, double newValue)
        {
            if (oldValue != newValue)
            {
                FrequencyAssignment = TypeFrequencyAssignment.CenterSpan;
                Update();
            }
        }

        /// <summary>
        /// Counts as an edit only while the start frequency is available; otherwise both the
        /// assignment and the scheduled update are left untouched.
        /// </summary>
        partial void OnStartFrequencyChanged(double oldValue, double newValue)
        {
            if (oldValue != newValue && IsAvailableStartFrequency)
            {
                FrequencyAssignment = TypeFrequencyAssignment.StartStop;
                Update();
            }
        }

        partial void OnStopFrequencyChanged(double oldValue, double newValue)
        {
            if (oldValue != newValue && IsAvailableStopFrequency)
            {
                FrequencyAssignment = TypeFrequencyAssignment.StartStop;
                Update();
            }
        }

        partial void OnRefLevelChanged(double oldValue, double newValue)
        {
            if (oldValue != newValue)
            {
                Update();
            }
        }

        partial void OnIsAutoRefLevelChanged(bool oldValue, bool newValue)
        {
            if (oldValue != newValue)
            {
                Update();
            }
        }

        /// <summary>
        /// Only the attenuator form selected by AttenuatorIsList schedules an update; changes to
        /// the other form are ignored here.
        /// </summary>
        partial void OnAttenuatorChanged(double oldValue, double newValue)
        {
            if (oldValue != newValue && !AttenuatorIsList)
            {
                Update();
            }
        }

        partial void OnIsAutoAttenuatorChanged(bool oldValue, bool newValue)
        {
            if (oldValue != newValue)
            {
                Update();
            }
        }

        partial void OnAttenuatorFromListChanged(Tuple<TypeAttenuatorAnalyser, string> oldValue, Tuple<TypeAttenuatorAnalyser, string> newValue)
        {
            if (oldValue != newValue && AttenuatorIsList)
            {
                Update();
            }
        }

        partial void OnRBWChanged(double oldValue, double newValue)
        {
            if (oldValue != newValue)
            {
                Update();
            }
        }

        partial void OnIsAutoRBWChanged(bool oldValue, bool newValue)
        {
            if (oldValue != newValue)
            {
                Update();
            }
        }

        partial void OnVBWChanged(double oldValue, double newValue)
        {
            if (oldValue != newValue)
            {
                Update();
            }
        }

        partial void OnIsAutoVBWChanged(bool oldValue, bool newValue)
        {
            if (oldValue != newValue)
            {
                Update();
            }
        }

        partial void OnResolutionChanged(double oldValue, double newValue)
        {
            if (oldValue != newValue)
            {
                Update();
            }
        }

        /// <summary>
        /// Gain edits, and IsAutoGain edits below, are ignored while gain is unavailable.
        /// </summary>
        partial void OnGainChanged(Tuple<TypeGainAnalyser, string> oldValue, Tuple<TypeGainAnalyser, string> newValue)
        {
            if (oldValue != newValue && IsAvailableGain)
            {
                Update();
            }
        }

        partial void OnIsAutoGainChanged(bool oldValue, bool newValue)
        {
            if (oldValue != newValue && IsAvailableGain)
            {
                Update();
            }
        }

        partial void OnDetectorChanged(Tuple<TypeDetectorAnalyser, string> oldValue, Tuple<TypeDetectorAnalyser, string> newValue)
        {
            if (oldValue != newValue)
            {
                Update();
            }
        }

        partial void OnWindowChanged(Tuple<TypeWindowAnalyser, string> oldValue, Tuple<TypeWindowAnalyser, string> newValue)
        {
            if (oldValue != newValue)
            {
                Update();
            }
        }

        partial void OnSpurRejectionChanged(Tuple<TypeSpurRejectionAnalyser, string> oldValue, Tuple<TypeSpurRejectionAnalyser, string> newValue)
        {
            if (oldValue != newValue)
            {
                Update();
            }
        }

        /// <summary>
        /// Preamplifier edits are ignored while the preamplifier is unavailable.
        /// </summary>
        partial void OnPreamplifierChanged(Tuple<TypePreamplifierAnalyser, string> oldValue, Tuple<TypePreamplifierAnalyser, string> newValue)
        {
            if (oldValue != newValue && IsAvailablePreamplifier)
            {
                Update();
            }
        }

        /// <summary>
        /// A unit change also schedules a full reapply, even though conversion itself uses the unit
        /// captured at the start of each pass.
        /// </summary>
        partial void OnUnitMeasureChanged(Tuple<ParnasBaseControls.TypeUnitMeasure, string> oldValue, Tuple<ParnasBaseControls.TypeUnitMeasure, string> newValue)
        {
            if (oldValue != newValue)
            {
                Update();
            }
        }

        partial void OnUnitMeasureDemodulationChanged(Tuple<ParnasBaseControls.TypeUnitMeasure, string> oldValue, Tuple<ParnasBaseControls.TypeUnitMeasure, string> newValue)
        {
            if (oldValue != newValue)
            {
                Update();
            }
        }

        partial void OnTypeDemodulationChanged(Tuple<TypeDemodulationAnalyser, string> oldValue, Tuple<TypeDemodulationAnalyser, string> newValue)
        {
            if (oldValue != newValue)
            {
                Update();
            }
        }

        partial void OnIsAutoInputRefClockChanged(bool oldValue, bool newValue)
        {
            if (oldValue != newValue)
            {
                Update();
            }
        }

        partial void OnRefClockChanged(Tuple<TypeRefClockAnalyser, string> oldValue, Tuple<TypeRefClockAnalyser, string> newValue)
        {
            if (oldValue != newValue)
            {
                Update();
            }
        }

        partial void OnIsEnableAveragingChanged(bool oldValue, bool newValue)
        {
            if (oldValue != newValue)
            {
                Update();
            }
        }

        /// <summary>
        /// Changes to the averaging count schedule no update.
        /// </summary>
        partial void OnCountAveragingChanged(double value)
        {
        }

        partial void OnMaximumCountAveragingChanged(double oldValue, double newValue)
        {
            if (oldValue != newValue)
            {
                Update();
            }
        }

        partial void OnModeChanged(Tuple<TypeModeAnalyser, string> oldValue, Tuple<TypeModeAnalyser, string> newValue)
        {
            // IsSweep is refreshed even when the same mode is set again; the update is scheduled
            // only on a real change.
            IsSweep = newValue.Item1 == TypeModeAnalyser.Sweeping;
            if (oldValue != newValue)
            {
                Update();
            }
        }
        #endregion
    }

    /// <summary>
    /// Data from the analyzer
    /// </summary>
    /// <param name="Re">Real part of the IQ stream</param>
    /// <param name="Im">Imaginary part of the IQ stream</param>
    /// <param name="Spectrum_dBm">Spectrum in dBm</param>
    public record struct IQData(double[] Re, double[] Im, double[] Spectrum_dBm)
    {
        public double[] Re { get; set; } = Re;
        public double[] Im { get; set; } = Im;
        /// <summary>
        /// GetDataAsync reads only Spectrum_dBm; Re and Im are carried along but not read in this
        /// file.
        /// </summary>
        public double[] Spectrum_dBm { get; set; } = Spectrum_dBm;
    }
}
