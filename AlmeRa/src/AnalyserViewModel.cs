/*
 * Holds the state of a spectrum analyser form as observable properties: frequency range and span,
 * reference level, attenuator, bandwidths, detector, window, units, demodulation, reference clock,
 * output selection and the computed trace lists. Each [ObservableProperty] field becomes a
 * generated public property that raises PropertyChanged when a different value is assigned. The
 * parameterless constructor sets the working ranges and option lists through those properties,
 * overriding many field initializers. The static AutoRefLevel derives a reference level from a dBm
 * spectrum and reports whether the current one can stay. IsLog reads the selected unit, and the
 * synchronisation fields, handles, timer and events are created per instance.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ParnasBaseControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Avalonia.Threading;

namespace AlmeRa
{
    using AlmeRa.SpectrumAnalyzerSimulator;
    using static AlmeRa.AnalyserViewModel;

    /// <summary>
    /// Модель представления формы "Спектроанализатор".
    /// </summary>
    public partial class AnalyserViewModel
    : ObservableObject
    {
        /// <summary>
        /// Set only by the device constructor; the parameterless constructor leaves the default
        /// value.
        /// </summary>
        public readonly TypeAnalyser Type;

        /// <summary>
        /// These are plain public fields, so assigning them raises no PropertyChanged notification,
        /// unlike the [ObservableProperty] fields below.
        /// </summary>
        public double FrequencyMinimum, FrequencyMaximum;

        /// <summary>
        /// The toolkit generates a public property named FrequencyAssignment from this field. Code
        /// must assign that property, not the field, or bound controls are not notified.
        /// </summary>
        [ObservableProperty]
        private TypeFrequencyAssignment frequencyAssignment = TypeFrequencyAssignment.CenterSpan;

        [ObservableProperty]
        private bool isAutoCentralFrequency = false;
        /// <summary>
        /// With no access modifier the field is private, but the generated CentralFrequencyMinimum
        /// property is still public.
        /// </summary>
        [ObservableProperty]
        double centralFrequencyMinimum;

        [ObservableProperty]
        private bool isAvailableStartFrequency;
        [ObservableProperty]
        private double startFrequencyMinimum;

        [ObservableProperty]
        private bool isAvailableStopFrequency;
        [ObservableProperty]
        private double stopFrequencyMinimum;

        [ObservableProperty]
        private double refLevel;
        [ObservableProperty]
        private bool isAutoRefLevel;

        [ObservableProperty]
        private bool attenuatorIsList;
        [ObservableProperty]
        private double attenuator;
        [ObservableProperty]
        double attenuatorMinimum;
        [ObservableProperty]
        private bool isAutoAttenuator;

        [ObservableProperty]
        double rBWMinimum;
        [ObservableProperty]
        double vBWMinimum;

        /// <summary>
        /// Each choice pairs an enum value (Item1) with a display string (Item2). Code that needs
        /// the choice, such as _islog, switches on Item1.
        /// </summary>
        [ObservableProperty]
        private Tuple<TypeDetectorAnalyser, string> detector;
        [ObservableProperty]
        private Tuple<TypeWindowAnalyser, string> window;
        [ObservableProperty]
        private Tuple<TypeSpurRejectionAnalyser, string> spurRejection;
        [ObservableProperty]
        private Tuple<TypePreamplifierAnalyser, string> preamplifier;

        [ObservableProperty]
        double currentProgress;
        [ObservableProperty]
        bool isVisibleProgress = false;

        [ObservableProperty]
        double traceStartFrequency;
        [ObservableProperty]
        double traceBinSize;
        /// <summary>
        /// The generated setter compares the new value with the old one. Replacing the list raises
        /// a notification, but changing items inside the same list instance does not.
        /// </summary>
        [ObservableProperty]
        List<double> spectrum;
        [ObservableProperty]
        List<double> spectrum_dBm;
        [ObservableProperty]
        List<double> spectrumDemodulationLF;
        [ObservableProperty]
        List<double> spectrumDemodulationLF_mkV;
        [ObservableProperty]
        List<double> demodulationLF;
        [ObservableProperty]
        double traceBinSizeDemodulationLF_ms;
        [ObservableProperty]
        double traceMaxTimeDemodulationLF_ms;
        [ObservableProperty]
        double spectrumLeftRange;
        [ObservableProperty]
        double spectrumRightRange;

        /// <summary>
        /// Each analyser instance has its own run flag.
        /// </summary>
        [ObservableProperty]
        private bool isRun = false;

        [ObservableProperty]
        private bool isEnableAveraging = false;
        [ObservableProperty]
        private double countAveraging;
        [ObservableProperty]
        private bool isAvailableOutParnasEHO;
        [ObservableProperty]
        private bool isAutoSelectionOutParnasEHO;

        [ObservableProperty]
        private Errors lastError = Errors.NoError;

        /// <summary>
        /// Recomputed from UnitMeasure on each read, with no backing field of its own.
        /// </summary>
        public bool IsLog
        {
            get
            {
                return _islog();
            }
        }

        bool IsEnabledUpdate;
        int status = 0;
        double LastRefLevel;
        bool isNeedUpdate = true;

        /// <summary>
        /// Created once per instance together with the AutoResetEvent below. A token source that
        /// has been cancelled stays cancelled.
        /// </summary>
        CancellationTokenSource cancelReadToken = new CancellationTokenSource();
        AutoResetEvent cancelReadWaitHandler = new AutoResetEvent(false);
        /// <summary>
        /// The three nullable handles start at -1 rather than null.
        /// </summary>
        public int? sh_handle = -1;
        public int? sh_handle_124 = -1;
        public int? sh_handle_44 = -1;

        /// <summary>
        /// True only for the logarithmic units dB_mkW, dB_mW, dB_mkV and dB_mV. For example,
        /// UnitMeasure set to TupleUnitMeasure.dB_mkV gives true, while mV or mW falls to the
        /// default branch and gives false.
        /// </summary>
        bool _islog()
        {
            switch (UnitMeasure.Item1)
            {
                case TypeUnitMeasure.dB_mkW:
                case TypeUnitMeasure.dB_mW:
                case TypeUnitMeasure.dB_mkV:
                case TypeUnitMeasure.dB_mV:
                    return true;
                default:
                    return false;
            }
        }

        public bool isGettingData;



        double SweepTime;

        SpectrumAnalyzer simulator;



        [ObservableProperty]
        string name = "";
        [ObservableProperty]
        string serialNumber = "";

        /// <summary>
        /// The constructor reassigns most of these initial values. For example, CentralFrequency
        /// ends at 10000000000 and CentralFrequencyMaximum at 20020000000, so the initializers only
        /// matter for properties the constructor leaves alone.
        /// </summary>
        [ObservableProperty]
        double centralFrequency = 1000000;
        [ObservableProperty]
        double centralFrequencyMaximum = 10000000000;

        [ObservableProperty]
        double span = 1000000;
        [ObservableProperty]
        double spanMinimum = 1000000;
        [ObservableProperty]
        double spanMaximum = 1000000;
        [ObservableProperty]
        double realSpan = 1000000;

        [ObservableProperty]
        double startFrequency = 1000000;
        [ObservableProperty]
        double startFrequencyMaximum = 10000000000;

        [ObservableProperty]
        double stopFrequency = 1000000;
        [ObservableProperty]
        double stopFrequencyMaximum = 10000000000;

        [ObservableProperty]
        double refLevelMinimum = -100;
        [ObservableProperty]
        double refLevelMaximum = 12;
        [ObservableProperty]
        bool isAvailableRefLevel = true;

        [ObservableProperty]
        double attenuatorMaximum = 20;
        [ObservableProperty]
        bool isAvailableAttenuator = true;
        /// <summary>
        /// Starts as the 0 dB entry, which is one of the two entries in AttenuatorList.
        /// </summary>
        [ObservableProperty]
        Tuple<TypeAttenuatorAnalyser, string> attenuatorFromList = TupleAttenuatorAnalyser._0dB;
        [ObservableProperty]
        List<Tuple<TypeAttenuatorAnalyser, string>> attenuatorList = new List<Tuple<TypeAttenuatorAnalyser, string>>()
        {
            TupleAttenuatorAnalyser._0dB,
            TupleAttenuatorAnalyser._5dB
        };

        [ObservableProperty]
        double rBW = 1000;
        [ObservableProperty]
        double rBWMaximum = 1000000;
        [ObservableProperty]
        bool isAutoRBW = true;

        [ObservableProperty]
        double vBW = 1000;
        [ObservableProperty]
        double vBWMaximum = 1000000;
        [ObservableProperty]
        bool isAutoVBW = true;

        [ObservableProperty]
        double resolution = 1;
        [ObservableProperty]
        double resolutionMinimum = 0.1;
        [ObservableProperty]
        double resolutionMaximum = 10;
        [ObservableProperty]
        bool isAvailableResolution = true;

        [ObservableProperty]
        Tuple<TypeGainAnalyser, string> gain = TupleGainAnalyser._0dB;
        [ObservableProperty]
        List<Tuple<TypeGainAnalyser, string>> gainList = new List<Tuple<TypeGainAnalyser, string>>()
        {
            TupleGainAnalyser._0dB,
            TupleGainAnalyser._5dB
        };
        [ObservableProperty]
        bool isAvailableGain = true;

        [ObservableProperty]
        bool isAutoGain = true;

        [ObservableProperty]
        List<Tuple<TypeDetectorAnalyser, string>> detectorList = new List<Tuple<TypeDetectorAnalyser, string>>()
        {
            TupleDetectorAnalyser.Bypass,
            TupleDetectorAnalyser.RMS
        };
        [ObservableProperty]
        bool isAvailableDetector = true;

        [ObservableProperty]
        List<Tuple<TypeWindowAnalyser, string>> windowList = new List<Tuple<TypeWindowAnalyser, string>>();
        [ObservableProperty]
        bool isAvailableWindow = true;
        [ObservableProperty]
        List<Tuple<TypeSpurRejectionAnalyser, string>> spurRejectionList = new List<Tuple<TypeSpurRejectionAnalyser, string>>();
        [ObservableProperty]
        bool isAvailableSpurRejection = true;
        [ObservableProperty]
        List<Tuple<TypePreamplifierAnalyser, string>> preamplifierList = new List<Tuple<TypePreamplifierAnalyser, string>>();
        [ObservableProperty]
        bool isAvailablePreamplifier = true;

        [ObservableProperty]
        double samplingRate = 1000000;
        [ObservableProperty]
        bool isAvailableUnitMeasure = true;
        [ObservableProperty]
        Tuple<TypeUnitMeasure, string> unitMeasure = TupleUnitMeasure.dB_mW;
        [ObservableProperty]
        List<Tuple<TypeUnitMeasure, string>> unitMeasureList = new List<Tuple<TypeUnitMeasure, string>>()
        {
            TupleUnitMeasure.dB_mW,
            TupleUnitMeasure.mW,
            TupleUnitMeasure.dB_mkV,
            TupleUnitMeasure.mkV,
            TupleUnitMeasure.dB_mV,
            TupleUnitMeasure.mV
        };
        [ObservableProperty]
        bool isAvailableUnitMeasureDemodulation = true;

        [ObservableProperty]
        Tuple<TypeUnitMeasure, string> unitMeasureDemodulation = TupleUnitMeasure.dB_mW;
        [ObservableProperty]
        List<Tuple<TypeUnitMeasure, string>> unitMeasureDemodulationList = new List<Tuple<TypeUnitMeasure, string>>()
        {
            TupleUnitMeasure.dB_mW,
            TupleUnitMeasure.mW,
            TupleUnitMeasure.dB_mkV,
            TupleUnitMeasure.mkV,
            TupleUnitMeasure.dB_mV,
            TupleUnitMeasure.mV
        };
        [ObservableProperty]
        Tuple<TypeDemodulationAnalyser, string> typeDemodulation = TupleDemodulationAnalyser.AM;
        [ObservableProperty]
        List<Tuple<TypeDemodulationAnalyser, string>> typeDemodulationList = new List<Tuple<TypeDemodulationAnalyser, string>>()
        {
            TupleDemodulationAnalyser.AM,
            TupleDemodulationAnalyser.FM
        };

        /// <summary>
        /// The toolkit drops the leading underscore, so the generated property is
        /// IsAutoInputRefClock.
        /// </summary>
        [ObservableProperty]
        bool _isAutoInputRefClock = true;
        [ObservableProperty]
        Tuple<TypeRefClockAnalyser, string> refClock = TupleRefClockAnalyser.Disable;
        [ObservableProperty]
        List<Tuple<TypeRefClockAnalyser, string>> refClockList = new List<Tuple<TypeRefClockAnalyser, string>>()
        {
            TupleRefClockAnalyser.In,
            TupleRefClockAnalyser.Out,
            TupleRefClockAnalyser.Disable
        };
        [ObservableProperty]
        double fullProgress = 1;
        [ObservableProperty]
        double maximumCountAveraging = 1;

        [ObservableProperty]
        Tuple<TypeModeAnalyser, string> mode = TupleModeAnalyser.Sweeping;
        [ObservableProperty]
        List<Tuple<TypeModeAnalyser, string>> modeList = new List<Tuple<TypeModeAnalyser, string>>()
        {
            TupleModeAnalyser.Sweeping,
            TupleModeAnalyser.IQStream
        };


        [ObservableProperty]
        bool isSweep = true;

        [ObservableProperty]
        bool isAveraging;


        /// <summary>
        /// A fixed command string kept in a private field. It is not observable, so changing it
        /// notifies nothing.
        /// </summary>
        string commandSetOutParnasEHO = "SOURce:FREQuency:CW:BAND";
        [ObservableProperty]
        double frequencyVCHOToVCHNParnasEHO = 400000000;

        [ObservableProperty]
        Tuple<TypeAnalyser, string> outParnasEHO = TupleOutParnasEHO.VCHO;
        [ObservableProperty]
        List<Tuple<TypeAnalyser, string>> outParnasEHOList = new List<Tuple<TypeAnalyser, string>>()
        {
            TupleOutParnasEHO.VCHO,
            TupleOutParnasEHO.VCHN_VCHP
        };

        /// <summary>
        /// One lock object per instance, exposed with a private setter so callers can lock on it
        /// but not replace it.
        /// </summary>
        public object lockerGetData { get; private set; } = new object();

        /// <summary>
        /// A DispatcherTimer raises Tick on the Avalonia UI thread. It is only constructed here.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer();



        /// <summary>
        /// Rounds the spectrum peak plus 5 up to a multiple of 5 as the proposed level. It returns
        /// true when the current refLevel can stay, and false when the caller should use
        /// newRefLevel. Spectrum.Max() throws InvalidOperationException on an empty array. Example:
        /// refLevel 0 with a peak of -40 gives 5*ceil(-35/5) = -35 and headroom 40, which lies
        /// inside [-100, 23], so it returns false with -35.
        /// </summary>
        public static bool AutoRefLevel(double[] spectrum_dBm,
                                        double refLevel, double refLevelMinimum, double refLevelMaximum,
                                        out double newRefLevel)
        {
            double headroom, max;
            max = spectrum_dBm.Max();
            // Example: a peak of -17 gives (-17+5)/5 = -2.4, which rounds up to -2, so the result
            // is -10.
            newRefLevel = 5.0 * Math.Ceiling((max + 5) / 5.0);
            // Equals refLevel - max; the +1000 terms cancel algebraically. Example: refLevel -10
            // with a peak of -17 gives headroom = 7.
            headroom = refLevel + 1000 - (max + 1000);
            // Headroom above 0 and up to 10 dB is accepted. This return comes before the clamping,
            // so newRefLevel is the unclamped rounded value here.
            if (headroom <= 10 && headroom > 0)
                return true;
            // Out-of-range proposals are clamped to the limit. The result is true only when
            // refLevel already sits exactly on that limit, which is an exact double comparison.
            if (newRefLevel < refLevelMinimum)
            {
                if (refLevel == refLevelMinimum)
                {
                    newRefLevel = refLevelMinimum;
                    return true;
                }
                newRefLevel = refLevelMinimum;
                return false;
            }
            else if (newRefLevel > refLevelMaximum)
            {
                // Example: a peak of 30 with a maximum of 23 proposes 35. With refLevel already 23
                // the headroom is -7, so this branch sets 23 and returns true; any other refLevel
                // gets 23 and false.
                if (refLevel == refLevelMaximum)
                {
                    newRefLevel = refLevelMaximum;
                    return true;
                }
                newRefLevel = refLevelMaximum;
                return false;
            }
            // Reached when the proposal lies inside the limits but the headroom is 0 or less, or
            // above 10. The caller should then move to newRefLevel.
            return false;
        }

        /// <summary>
        /// Leaves Type at its default value. Every assignment goes through a generated property, so
        /// each one raises PropertyChanged for any handlers already attached.
        /// </summary>
        public AnalyserViewModel()
        {
            OutParnasEHO = TupleOutParnasEHO.VCHO;
            OutParnasEHOList = new List<Tuple<TypeAnalyser, string>>() { TupleOutParnasEHO.VCHO, TupleOutParnasEHO.VCHN_VCHP };

            // The value is set before its maximum is raised to 20020000000, since the product
            // 10000000000 * 2.002 is computed as a double.
            CentralFrequency = 10000000000;
            CentralFrequencyMinimum = 9000;
            CentralFrequencyMaximum = 10000000000 * 2.002;

            Span = 1000000;
            SpanMinimum = 1;
            SpanMaximum = 10000000000 * 2.002;

            StartFrequency = 1000000000;
            StartFrequencyMinimum = 9000;
            StartFrequencyMaximum = 10000000000 * 2.002;

            StopFrequency = 1000000000;
            StopFrequencyMinimum = 9000;
            StopFrequencyMaximum = 10000000000 * 2.002;

            // AutoRefLevel clamps to whatever minimum and maximum it is given. These properties
            // hold the -100 to 23 range for this form.
            RefLevel = 0;
            RefLevelMinimum = -100;
            RefLevelMaximum = 23;
            // With IsAutoRefLevel false at start, the reference level stays at 0 until it is
            // changed.
            IsAutoRefLevel = false;

            Attenuator = 0;
            AttenuatorMinimum = 0;
            AttenuatorMaximum = 33;
            IsAutoAttenuator = true;

            RBW = 1000;
            RBWMinimum = 0.1;
            RBWMaximum = 10000000;
            IsAutoRBW = true;

            VBW = 1000;
            VBWMinimum = 0.1;
            VBWMaximum = 10000000;
            IsAutoVBW = true;

            Resolution = 1;
            // This replaces the field initializer's ResolutionMinimum of 0.1, so a resolution of 0
            // falls inside the range.
            ResolutionMinimum = 0;
            ResolutionMaximum = 1000;


            // The initial DetectorList (Bypass, RMS) is replaced here by five detectors. The
            // selected Sample entry is one of them.
            Detector = TupleDetectorAnalyser.Sample;
            DetectorList = new List<Tuple<TypeDetectorAnalyser, string>>()
            {
                TupleDetectorAnalyser.Sample,
                TupleDetectorAnalyser.PosPeak,
                TupleDetectorAnalyser.Average,
                TupleDetectorAnalyser.NegPeak,
                TupleDetectorAnalyser.RMS
            };

            // WindowList, SpurRejectionList and PreamplifierList start empty from their
            // initializers and are filled only here. Each selection is assigned just before the
            // list that contains it.
            Window = TupleWindowAnalyser.FlatTop;
            WindowList = new List<Tuple<TypeWindowAnalyser, string>>()
            {
                TupleWindowAnalyser.FlatTop,
                TupleWindowAnalyser.Blackman_Nuttall
            };

            SpurRejection = TupleSpurRejectionAnalyser.ByPass;
            SpurRejectionList = new List<Tuple<TypeSpurRejectionAnalyser, string>>()
            {
                TupleSpurRejectionAnalyser.ByPass,
                TupleSpurRejectionAnalyser.Standard,
                TupleSpurRejectionAnalyser.Enhanced
            };

            Preamplifier = TuplePreamplifierAnalyser.AutoOn;
            PreamplifierList = new List<Tuple<TypePreamplifierAnalyser, string>>()
            {
                TuplePreamplifierAnalyser.AutoOn,
                TuplePreamplifierAnalyser.ForcedOff
            };


            OutParnasEHO = TupleOutParnasEHO.VCHO;

            OutParnasEHOList = new List<Tuple<TypeAnalyser, string>>()
            {
                TupleOutParnasEHO.VCHO,
                TupleOutParnasEHO.VCHN_VCHP
            };
        }

        /// <summary>
        /// Starts unsignalled, so WaitOne blocks until Set. Each Set releases one waiter and then
        /// resets automatically.
        /// </summary>
        AutoResetEvent waitHandler = new AutoResetEvent(false);

        /// <summary>
        /// Both events are null until a handler subscribes, so raising them needs a null check.
        /// </summary>
        public event ParametersUpdatedHandler ParametersUpdated;
        public event ParametersUpdatedHandler ParametersUpdating;
    }
}
