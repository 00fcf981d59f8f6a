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
