using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using static AlmeRa.Analyser;
using System.Resources;
using AlmeRa.Properties;
using PelvizaBaseControls.MessageBox;

namespace AlmeRa
{
    public partial class AnalyserViewModel : ObservableObject
    {
        /// <summary>
        /// Switches the reference clock off, then shows the error. Callers that await this resume
        /// only after the message box closes.
        /// </summary>
        private async Task RefNotFound()
        {
            // This is set before the await, so the clock is already disabled while the error box
            // is still open.
            RefClock = TupleRefClockAnalyser.Disable;
            await MessageBoxWindow.ShowError("Не найден опорный сигнал!");
        }

        /// <summary>
        /// Each [ObservableProperty] field becomes a generated public property that raises change
        /// notifications. Bind to and assign the property, not the field, or no notification fires.
        /// </summary>
        [ObservableProperty]
        string name = "Подключение...";

        [ObservableProperty]
        public string serialNumber = "";

        [ObservableProperty]
        private TypeFrequencyAssignment frequencyAssignment = TypeFrequencyAssignment.CenterSpan;

        [ObservableProperty]
        bool isAutoCentralFrequency = true;

        [ObservableProperty]
        double centralFrequency;

        [ObservableProperty]
        double centralFrequencyMinimum;

        [ObservableProperty]
        double centralFrequencyMaximum;

        [ObservableProperty]
        double span;

        [ObservableProperty]
        double spanMinimum = 1;

        [ObservableProperty]
        double spanMaximum;

        [ObservableProperty]
        double realSpan = 0;

        [ObservableProperty]
        bool isAvailableStartFrequency = false;

        [ObservableProperty]
        double startFrequency;

        [ObservableProperty]
        double startFrequencyMinimum;

        [ObservableProperty]
        double startFrequencyMaximum;

        [ObservableProperty]
        bool isAvailableStopFrequency = false;

        [ObservableProperty]
        double stopFrequency;

        [ObservableProperty]
        double stopFrequencyMinimum;

        [ObservableProperty]
        double stopFrequencyMaximum;

        [ObservableProperty]
        double refLevel;

        [ObservableProperty]
        double refLevelMinimum;

        [ObservableProperty]
        double refLevelMaximum;

        [ObservableProperty]
        bool isAutoRefLevel;

        [ObservableProperty]
        bool isAvailableRefLevel = false;

        [ObservableProperty]
        bool attenuatorIsList;

        [ObservableProperty]
        double attenuator;

        [ObservableProperty]
        double attenuatorMinimum;

        [ObservableProperty]
        double attenuatorMaximum;

        [ObservableProperty]
        bool isAutoAttenuator;

        [ObservableProperty]
        bool isAvailableAttenuator = false;

        /// <summary>
        /// Starts as null while the list starts empty, so anything reading the selection must
        /// handle having none.
        /// </summary>
        [ObservableProperty]
        Tuple<TypeAttenuatorAnalyser, string> attenuatorFromList;

        [ObservableProperty]
        List<Tuple<TypeAttenuatorAnalyser, string>> attenuatorList = new List<Tuple<TypeAttenuatorAnalyser, string>>();

        /// <summary>
        /// The generated property for this field is named RBW.
        /// </summary>
        [ObservableProperty]
        double rBW;

        [ObservableProperty]
        double rBWMinimum;

        [ObservableProperty]
        double rBWMaximum;
    }
}
