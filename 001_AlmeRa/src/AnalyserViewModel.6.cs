using Avalonia.Controls;
using Avalonia.Markup.Xaml.MarkupExtensions;
using CommunityToolkit.Mvvm.ComponentModel;
using PelvizaBaseControls;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace AlmeRa;

public partial class AnalyserViewModel : ObservableObject
{
    #region Свойства

    /// <summary>
    /// The source generator turns each field into a public property named with a capital first
    /// letter, here IsAutoRBW. Every assignment through that property raises PropertyChanged for
    /// the UI.
    /// </summary>
    [ObservableProperty]
    private bool isAutoRBW;

    /// <summary>
    /// The generated property is named VBW. The generator does not clamp it to VBWMinimum or
    /// VBWMaximum, so keeping it in range is left to the caller or the bound control.
    /// </summary>
    [ObservableProperty]
    private double vBW;

    [ObservableProperty]
    private double vBWMinimum;

    [ObservableProperty]
    private double vBWMaximum;

    [ObservableProperty]
    private bool isAutoVBW;

    /// <summary>
    /// Выбранное разрешение
    /// </summary>
    [ObservableProperty]
    private double resolution;

    /// <summary>
    /// Минимальное значение разрешения
    /// </summary>
    [ObservableProperty]
    private double resolutionMinimum;

    /// <summary>
    /// Максимальное значение разрешения
    /// </summary>
    [ObservableProperty]
    private double resolutionMaximum;

    /// <summary>
    /// Доступность выбора разрешения
    /// </summary>
    [ObservableProperty]
    private bool isAvailableResolution;

    /// <summary>
    /// The generated property holds null until it is first assigned. [NotNull] only tells the
    /// nullable analysis that readers get a value, so it must be set before the view binds to it.
    /// </summary>
    [ObservableProperty]
    [NotNull]
    private Tuple<TypeGainAnalyser, string>? gain;

    /// <summary>
    /// Each item pairs the gain value with its display text. The selected Gain is expected to be
    /// one of these items, so replacing the list can leave the selection pointing at an item the
    /// list no longer holds.
    /// </summary>
    [ObservableProperty]
    [NotNull]
    private List<Tuple<TypeGainAnalyser, string>>? gainList;

    [ObservableProperty]
    private bool isAvailableGain;

    [ObservableProperty]
    private bool isAutoGain;

    [ObservableProperty]
    [NotNull]
    private Tuple<TypeDetectorAnalyser, string>? detector;

    [ObservableProperty]
    [NotNull]
    private List<Tuple<TypeDetectorAnalyser, string>>? detectorList;

    /// <summary>
    /// Доступность выбора детектора
    /// </summary>
    [ObservableProperty]
    private bool isAvailableDetector;

    [ObservableProperty]
    [NotNull]
    private Tuple<TypeWindowAnalyser, string>? window;

    [ObservableProperty]
    [NotNull]
    private List<Tuple<TypeWindowAnalyser, string>>? windowList;

    /// <summary>
    /// Доступность выбора окна
    /// </summary>
    [ObservableProperty]
    private bool isAvailableWindow;

    [ObservableProperty]
    [NotNull]
    private Tuple<TypeSpurRejectionAnalyser, string>? spurRejection;

    [ObservableProperty]
    [NotNull]
    private List<Tuple<TypeSpurRejectionAnalyser, string>>? spurRejectionList;

    /// <summary>
    /// Доступность выбора режима Spur Rejection
    /// </summary>
    [ObservableProperty]
    private bool isAvailableSpurRejection;

    [ObservableProperty]
    [NotNull]
    private Tuple<TypePreamplifierAnalyser, string>? preamplifier;

    [ObservableProperty]
    [NotNull]
    private List<Tuple<TypePreamplifierAnalyser, string>>? preamplifierList;

    /// <summary>
    /// Доступность выбора режима предварительного усилителя
    /// </summary>
    [ObservableProperty]
    private bool isAvailablePreamplifier;

    /// <summary>
    /// Значение частоты оцифровки
    /// </summary>
    [ObservableProperty]
    private double samplingRate;

    /// <summary>
    /// Доступность выбора типа измерения
    /// </summary>
    [ObservableProperty]
    private bool isAvailableUnitMeasure;

    [ObservableProperty]
    [NotNull]
    private Tuple<TypeUnitMeasure, string>? unitMeasure;

    [ObservableProperty]
    [NotNull]
    private List<Tuple<TypeUnitMeasure, string>>? unitMeasureList;

    /// <summary>
    /// Доступность выбора типа демодуляции
    /// </summary>
    [ObservableProperty]
    private bool isAvailableUnitMeasureDemodulation;

    /// <summary>
    /// Uses the same TypeUnitMeasure pairs as UnitMeasure but keeps a separate selection and list,
    /// so the demodulation unit changes independently.
    /// </summary>
    [ObservableProperty]
    [NotNull]
    private Tuple<TypeUnitMeasure, string>? unitMeasureDemodulation;

    [ObservableProperty]
    [NotNull]
    private List<Tuple<TypeUnitMeasure, string>>? unitMeasureDemodulationList; 
    #endregion
}
