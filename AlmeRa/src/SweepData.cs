namespace AlmeRa;

/// <summary>
/// Общая структура для хранения данных после сводки
/// </summary>
public struct SweepData
{
    /// <summary>
    /// Массив спектра, значения в дБм
    /// </summary>
    public double[] Spectrum_dBm;

    /// <summary>
    /// Конструктор
    /// </summary>
    public SweepData(double[] spectrum_dBm) => Spectrum_dBm = spectrum_dBm;
}
