namespace AlmeRa;

/// <summary>
/// Класс описывающий общие методы для анализаторов Сигнальный Хаунд
/// </summary>
public class SignalHound
{
	/// <summary>
	/// Статический метод вычисления разрещающей способности (RBW) автоматически в зависимости от частотного диапазона и типа анализатора
	/// </summary>
	/// <param name="centralFrequency">Центральная частота (Гц)</param>
	/// <param name="span">Полоса частот в которой будет выполняться измерение в Гц</param>
	/// <param name="type">Тип анализатора</param>
	/// <returns></returns>
	public static double GetRBWAuto(double centralFrequency, double span, TypeAnalyser type)
	{
		// Types not listed fall back to the SM200B table.
		double[,] valuesSpike = valuesSpikeSM200B;

		if (type == TypeAnalyser.SA124B || type == TypeAnalyser.SA44B)
			valuesSpike = valuesSpikeSA;
		if (type == TypeAnalyser.BB60C)
			valuesSpike = valuesSpikeBB;
		if (type == TypeAnalyser.SM200B)
			valuesSpike = valuesSpikeSM200B;

		// Column 0 is skipped; the RBW of the last column whose span threshold does not exceed
		// span is returned. Example with the SA table: span 1e6 is below 3.5E6 at column 3, so
		// 1000 Hz is returned.
		for (int i = 1; i < valuesSpike.GetLongLength(1); i++)
		{
			if (span < valuesSpike[0, i])
				return valuesSpike[1, i - 1];
		}

		// Spans at or above the last threshold use the widest RBW in the table.
		return valuesSpike[1, valuesSpike.GetLongLength(1) - 1];
	}

	/// <summary>
	/// Статический метод вычисления максимальной полосы анализа спектра в зависимости от анализатора и коэфициента дициммации IQ потока (Decimation)
	/// </summary>
	/// <param name="decimation">Коэфициент дициммации IQ потока</param>
	/// <param name="type">Тип анализатора</param>
	/// <returns></returns>
	public static double GetMaximumBandwidth(int decimation, TypeAnalyser type)
	{
		// Unlisted decimations fall to the smallest bandwidth of each family; an unlisted analyser
		// type returns 0.
		switch (type)
		{
			case TypeAnalyser.SA124B:
			case TypeAnalyser.SA44B:
				switch (decimation)
				{
					case 1: return 250000.0F;
					case 2: return 225000.0F;
					case 4: return 100000.0F;
					case 8: return 50000.0F;
					case 16: return 20000.0F;
					case 32: return 12000.0F;
					case 64: return 5000.0F;
					case 128:
					default: return 3000.0F;
				}
			case TypeAnalyser.BB60C:
				switch (decimation)
				{
					case 1: return 2.7E7;
					case 2: return 1.78E7;
					case 4: return 8E6;
					case 8: return 3.75E6;
					case 16: return 2E6;
					case 32: return 1E6;
					case 64: return 500000;
					case 128: return 250000;
					case 256: return 140000;
					case 512: return 65000;
					case 1024: return 30000;
					case 2048: return 15000;
					case 4096: return 8000;
					case 8192:
					default: return 4000;
				}
			case TypeAnalyser.SM200B:
				switch (decimation)
				{
					case 1: return 41.50E6;
					case 2: return 19.200E6;
					case 4: return 9.600E6;
					case 8: return 4.800E6;
					case 16: return 2.400E6;
					case 32: return 1.200E6;
					case 64: return 600.000E3;
					case 128: return 300.000E3;
					case 256: return 150.000E3;
					case 512: return 75.000E3;
					case 1024: return 37.500E3;
					case 2048: return 18.750E3;
					case 4096:
					default: return 9.375E3;
				}
		}
		return 0;
	}

	//Предельные значения RBW для анализаторов
	// Верхняя строчка - Полоса частот обзора (Span) в Гц
	// Нижняя строчка - Значение RBW в Гц

	/// <summary>
	/// Предельные значения RBW для анализаторов SA44B и SA124B
	/// </summary>
	private static readonly double[,] valuesSpikeSA = {
		// Верхняя строчка - Полоса частот обзора (Span) в Гц
		{100.0, 350e3, 750e3, 3.5E6, 7.5E6, 35E6, 150e6 },
		// Нижняя строчка - Значение RBW в Гц
		{100.0, 300, 1000, 3000, 10000, 30000, 100000} };

	/// <summary>
	/// Предельные значения RBW для анализаторов BB60C
	/// </summary>
	private static readonly double[,] valuesSpikeBB = {
		{100.0, 350e3, 750e3, 3.5E6, 7.5E6, 35E6, 150e6, 750e6 },
		{100.0, 300.0, 1000.0, 3000.0, 10000.0, 30000.0, 100e3, 300e3} };

	/// <summary>
	/// Предельные значения RBW для анализатора SM200B
	/// </summary>
	private static readonly double[,] valuesSpikeSM200B = {
		{10.0, 750e3, 1.5E6, 3.5E6, 7.5E6, 15E6, 35E6, 150e6, 1.5E9},
		{300.0, 1000.0, 2000.0, 5000, 10000, 30000, 100e3, 200e3, 300e3} };
}
