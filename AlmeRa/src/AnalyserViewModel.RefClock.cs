/*
 * Handles a missing reference clock signal: RefClock is reset to Disable before the error box,
 * saying no reference signal was found, is shown and awaited.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Resources;
using ParnasBaseControls.MessageBox;

namespace AlmeRa
{
    public partial class AnalyserViewModel : ObservableObject
    {
        private async Task RefNotFound()
        {
            RefClock = TupleRefClockAnalyser.Disable;
            await MessageBoxWindow.ShowError("Не найден опорный сигнал!");
        }
    }
}
