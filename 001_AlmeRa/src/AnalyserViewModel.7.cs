#region using

using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia;
using System;

#endregion

namespace AlmeRa
{
    /// <summary>
    /// Модель представления формы "Спектроанализатор".
    /// </summary>
    public partial class AnalyserViewModel : ObservableObject
    {
        /// <summary>
        /// Each item pairs an enum value with the text shown for it. The toolkit generates a public
        /// TypeDemodulation property that raises change notifications.
        /// </summary>
        [ObservableProperty]
        private Tuple<TypeDemodulationAnalyser, string> typeDemodulation;

        [ObservableProperty]
        private List<Tuple<TypeDemodulationAnalyser, string>> typeDemodulationList;

        /// <summary>
        /// The toolkit drops the leading underscore, so the generated property is
        /// IsAutoInputRefClock.
        /// </summary>
        [ObservableProperty]
        private bool _isAutoInputRefClock;

        [ObservableProperty]
        private Tuple<TypeRefClockAnalyser, string> refClock;

        [ObservableProperty]
        private List<Tuple<TypeRefClockAnalyser, string>> refClockList;

        /// <summary>
        /// Progress is reported as CurrentProgress out of FullProgress.
        /// </summary>
        [ObservableProperty]
        private double currentProgress;

        [ObservableProperty]
        private double fullProgress;

        [ObservableProperty]
        private bool isVisibleProgress;

        [ObservableProperty]
        private double traceStartFrequency;

        [ObservableProperty]
        private double traceBinSize;

        [ObservableProperty]
        private List<double> spectrum;

        [ObservableProperty]
        private List<double> spectrum_dBm;

        [ObservableProperty]
        private List<double> spectrumDemodulationLF;

        [ObservableProperty]
        private List<double> spectrumDemodulationLF_mkV;

        [ObservableProperty]
        private List<double> demodulationLF;

        /// <summary>
        /// Demodulation trace timing is in milliseconds.
        /// </summary>
        [ObservableProperty]
        private double traceBinSizeDemodulationLF_ms;

        [ObservableProperty]
        private double traceMaxTimeDemodulationLF_ms;

        [ObservableProperty]
        private double spectrumLeftRange;

        [ObservableProperty]
        private double spectrumRightRange;

        [ObservableProperty]
        private bool isRun;

        [ObservableProperty]
        private bool isEnableAveraging;

        [ObservableProperty] //Количество усреднений
        private double countAveraging;

        [ObservableProperty] //Максимальное количество усреднений
        private double maximumCountAveraging;

        [ObservableProperty]
        private Tuple<TypeModeAnalyser, string> mode;

        [ObservableProperty]
        private List<Tuple<TypeModeAnalyser, string>> modeList;

        [ObservableProperty]
        private bool isSweep;

        [ObservableProperty]
        private double frequencyVCHOToVCHNPelvizaEHO;

        [ObservableProperty]
        private bool isAvailableOutPelvizaEHO;

        [ObservableProperty]
        private bool isAutoSelectionOutPelvizaEHO;

        [ObservableProperty]
        private Tuple<TypeAnalyser, string> outPelvizaEHO;

        [ObservableProperty]
        private List<Tuple<TypeAnalyser, string>> outPelvizaEHOList;

        [ObservableProperty]
        private Errors lastError;

        [ObservableProperty]
        private bool isAveraging;

        /// <summary>
        /// Runs from the setter generated for CentralFrequency, after the new value is stored, so
        /// Update sees the new centre frequency.
        /// </summary>
        partial void OnCentralFrequencyChanged(double oldValue, double newValue)
        {
            // Update runs only on a real change, so assigning the same frequency again does not
            // trigger a device refresh.
            if (oldValue != newValue)
            {
                // This is set before Update so the refresh is built from centre and span, not from
                // the previous frequency entry mode.
                FrequencyAssignment = TypeFrequencyAssignment.CenterSpan;
                Update();
            }
        }
    }
}
