namespace AlmeRa;

public static class AnalysersTools
{
    /// <summary>
    /// Авто подбор уровня. Проверка - необходимо ли обновлять уровень, и выдача обновленного уровня
    /// </summary>
    /// <param name="spectrum_dBm">Массив спектра, значения в дБм</param>
    /// <param name="refLevel">Уровень</param>
    /// <param name="refLevelMinimum">Минимально допустимый уровень</param>
    /// <param name="refLevelMaximum">Максимально допустимый уровень</param>
    /// <param name="newRefLevel">Out - Обновленный уровень</param>
    /// <returns>Истина, если авто подбор не требуется</returns>
    public static bool AutoRefLevel(double[] spectrum_dBm, double refLevel, double refLevelMinimum, double refLevelMaximum, out double newRefLevel)
    {
        const double attenuatorLevelMargin = 5;
        const double maxGainLevel = 1000;
        const double thresholdLevel = 10;

        // Throws on an empty spectrum. The new level is peak plus 5 dB margin, rounded up to a
        // multiple of 5: peak -23 dBm gives -15.
        double currentMaxLevel = spectrum_dBm.Max();
        newRefLevel = 5 *  Math.Ceiling((currentMaxLevel + attenuatorLevelMargin) / 5);
        // The maxGainLevel terms cancel, so this is refLevel minus peak, the headroom.
        double headroom = refLevel + maxGainLevel - (currentMaxLevel + maxGainLevel);

        // Уровень максимального сигнала в допустимых пределах
        if (headroom <= thresholdLevel && headroom > 0)
            return true;
        // Нижний предел диапазона уровней
        if (newRefLevel < refLevelMinimum)
        {
            // When clamped at a limit it returns true only if the level already sits at that
            // limit, so a request at the edge is not repeated.
            if (refLevel == refLevelMinimum)
            {
                newRefLevel = refLevelMinimum;
                return true;
            }
            else
            {
                newRefLevel = refLevelMinimum;
                return false;
            }
        }
        // Верхний предел диапазона уровней
        if (newRefLevel > refLevelMaximum)
        {
            if (refLevel == refLevelMaximum)
            {
                newRefLevel = refLevelMaximum;
                return true;
            }
            else
            {
                newRefLevel = refLevelMaximum;
                return false;
            }
        }
        // Требуется обновление уровня
        return false;
    }
}
