using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using ParnasBaseControls;

namespace AlmeRa;



/// <summary>
/// Класс описывающий поведение вкладки
/// </summary>
public partial class AnalyserViewModel : ObservableObject
{
	#region Типы и Структуры данных

	/// <summary>
	/// Делегат для обновления сторонних фрагментов связанных с этим анализаторм
	/// </summary>
	public delegate void ParametersUpdatedHandler();

	#endregion

	#region Поля типа Property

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

	/// <summary>
	/// Действия при смене Центральной частоты или полосы
	/// </summary>
	partial void OnSpanChanged(double oldValue, double newValue)
	{
		// Handlers fire only on a real value change; setting the same value never triggers a
		// reconfiguration.
		if (oldValue != newValue)
		{
			// Editing span switches the frequency assignment to center/span, so the next Update
			// uses center and span rather than start and stop.
			FrequencyAssignment = TypeFrequencyAssignment.CenterSpan;
			Update();
		}
	}

	/// <summary>
	/// Действия для смены стартовой частоты
	/// </summary>
	partial void OnStartFrequencyChanged(double oldValue, double newValue)
	{
		// Start edits count only while start frequency is editable; otherwise the value changes
		// without forcing start/stop mode or an Update.
		if (oldValue != newValue && IsAvailableStartFrequency)
		{
			FrequencyAssignment = TypeFrequencyAssignment.StartStop;
			Update();
		}
	}

	/// <summary>
	/// Действия для смены конечной частоты
	/// </summary>
	partial void OnStopFrequencyChanged(double oldValue, double newValue)
	{
		// Same rule as start frequency: ignored for Update unless stop frequency is editable.
		if (oldValue != newValue && IsAvailableStopFrequency)
		{
			FrequencyAssignment = TypeFrequencyAssignment.StartStop;
			Update();
		}
	}

	/// <summary>
	/// Действия при смене уровня на входе анализатора
	/// </summary>
	partial void OnRefLevelChanged(double oldValue, double newValue)
	{
		if (oldValue != newValue)
		{
			Update();
		}
	}

	/// <summary>
	/// Действия при смене автоматического выбора уровня на входе анализатора
	/// </summary>
	partial void OnIsAutoRefLevelChanged(bool oldValue, bool newValue)
	{
		if (oldValue != newValue )
		{
			Update();
		}
	}

	/// <summary>
	/// Действия для ручного выбора атенюатора
	/// </summary>
	partial void OnAttenuatorChanged(double oldValue, double newValue)
	{
		// A numeric attenuator value is applied only when the attenuator is not chosen from a
		// list; in list mode AttenuatorFromList drives Update instead.
		if (oldValue != newValue && !AttenuatorIsList)
		{
			Update();
		}
	}

	/// <summary>
	/// Действия для автоматического выбора атенюатора
	/// </summary>
	partial void OnIsAutoAttenuatorChanged(bool oldValue, bool newValue)
	{
		if (oldValue != newValue ) 
		{
			Update();
		}
	}

	/// <summary>
	/// Действия для выбора атенюатора из предлагемого списка
	/// </summary>
	partial void OnAttenuatorFromListChanged(Tuple<TypeAttenuatorAnalyser, string>? oldValue, Tuple<TypeAttenuatorAnalyser, string>? newValue)
	{
		// List choices apply only in list mode, so only one of the two attenuator inputs ever
		// triggers Update.
		if (oldValue != newValue && AttenuatorIsList)
		{
			Update();
		}
	}

	/// <summary>
	/// Действия для смены полосы разрешения по частоте
	/// </summary>
	partial void OnRBWChanged(double oldValue, double newValue)
	{
		if (oldValue != newValue)
		{
			Update();
		}
	}

	/// <summary>
	/// Действия для автоматической установки полосы разрешения по частоте 
	/// </summary>
	partial void OnIsAutoRBWChanged(bool oldValue, bool newValue)
	{
		if (oldValue != newValue)
		{
			Update();
		}
	}

	/// <summary>
	/// Действия для смены полосы видиомого разрешения
	/// </summary>
	partial void OnVBWChanged(double oldValue, double newValue)
	{
		if (oldValue != newValue)
		{
			Update();
		}
	}

	/// <summary>
	/// Действия для автоматического установки полосы видимого разрешения
	/// </summary>
	partial void OnIsAutoVBWChanged(bool oldValue, bool newValue)
	{
		if (oldValue != newValue)
		{
			Update();
		}
	}

	/// <summary>
	/// Действия для смены дискретности по частоте
	/// </summary>
	partial void OnResolutionChanged(double oldValue, double newValue)
	{
		if (oldValue != newValue)
		{
			Update();
		}
	}

	/// <summary>
	/// Действия для выбора усиления
	/// </summary>
	partial void OnGainChanged(Tuple<TypeGainAnalyser, string>? oldValue, Tuple<TypeGainAnalyser, string>? newValue)
	{
		// Gain changes are ignored while gain is unavailable for the current device.
		if (oldValue != newValue && IsAvailableGain)
		{
			Update();
		}
	}

	/// <summary>
	/// Действия для автоматической установки усиления 
	/// </summary>
	partial void OnIsAutoGainChanged(bool oldValue, bool newValue)
	{
		// The auto-gain toggle follows the same availability rule as gain.
		if (oldValue != newValue && IsAvailableGain)
		{
			Update();
		}
	}

	/// <summary>
	/// Действия для смены детектора
	/// </summary>
	partial void OnDetectorChanged(Tuple<TypeDetectorAnalyser, string>? oldValue, Tuple<TypeDetectorAnalyser, string>? newValue)
	{
		if (oldValue != newValue)
		{
			Update();
		}
	}

	/// <summary>
	/// Действия для смены окна
	/// </summary>
	partial void OnWindowChanged(Tuple<TypeWindowAnalyser, string>? oldValue, Tuple<TypeWindowAnalyser, string>? newValue)
	{
		if (oldValue != newValue)
		{
			Update();
		}
	}

	/// <summary>
	/// Действия для смены режима подавления паразитных сигналов
	/// </summary>
	partial void OnSpurRejectionChanged(Tuple<TypeSpurRejectionAnalyser, string>? oldValue, Tuple<TypeSpurRejectionAnalyser, string>? newValue)
	{
		if (oldValue != newValue)
		{
			Update();
		}
	}

	/// <summary>
	/// Действия для выбора предусилителя
	/// </summary>
	partial void OnPreamplifierChanged(Tuple<TypePreamplifierAnalyser, string>? oldValue, Tuple<TypePreamplifierAnalyser, string>? newValue)
	{
		// Preamplifier changes trigger Update only when the device offers a preamplifier.
		if (oldValue != newValue && IsAvailablePreamplifier)
		{
			Update();
		}
	}

	/// <summary>
	/// Действия для смены единиц измерения 
	/// </summary>
	partial void OnUnitMeasureChanged(Tuple<TypeUnitMeasure, string>? oldValue, Tuple<TypeUnitMeasure, string>? newValue)
	{
		if (oldValue != newValue)
		{
			Update();
		}
	}

	/// <summary>
	/// Действия для смены единиц измерения для АМ детектора
	/// </summary>
	partial void OnUnitMeasureDemodulationChanged(Tuple<TypeUnitMeasure, string>? oldValue, Tuple<TypeUnitMeasure, string>? newValue)
	{
		if (oldValue != newValue)
		{
			Update();
		}
	}

	/// <summary>
	/// Действие для смены типа демодуляции
	/// </summary>
	partial void OnTypeDemodulationChanged(Tuple<TypeDemodulationAnalyser, string>? oldValue, Tuple<TypeDemodulationAnalyser, string>? newValue)
	{
		
		if (oldValue != newValue)
		{
			Update();
		}
	}

	/// <summary>
	/// Действие связанное с автоматическим выбором опорного тактового сигнала
	/// </summary>
	partial void OnIsAutoInputRefClockChanged(bool oldValue, bool newValue)
	{
		if (oldValue != newValue)
		{
			Update();
		}
	}

	/// <summary>
	/// Действие для смены опорного тактового сигнала
	/// </summary>
	partial void OnRefClockChanged(Tuple<TypeRefClockAnalyser, string>? oldValue, Tuple<TypeRefClockAnalyser, string>? newValue)
	{
		if (oldValue != newValue)
		{
			Update();
		}
	}

	/// <summary>
	/// Действие для смены состояния включения/выключения усреднения
	/// </summary>
	partial void OnIsEnableAveragingChanged(bool oldValue, bool newValue)
	{
		if (oldValue != newValue)
		{
			Update();
		}
	}

	/// <summary>
	/// Действия при смене колличества усреднения
	/// </summary>
	partial void OnCountAveragingChanged(double value) { } 

	/// <summary>
	/// Действия при смене максимального значения колличества усреднения
	/// </summary>
	partial void OnMaximumCountAveragingChanged(double oldValue, double newValue)
	{
		if (oldValue != newValue)
		{
			Update();
		}
	} 

	/// <summary>
	/// Действие при смене режима анализатора
	/// </summary>
	partial void OnModeChanged(Tuple<TypeModeAnalyser, string>? oldValue, Tuple<TypeModeAnalyser, string>? newValue)
	{
		// IsSweep is set before the change check, so it always matches the new mode; a null
		// newValue would throw here.
		IsSweep = newValue.Item1 == TypeModeAnalyser.Sweeping;
		if (oldValue != newValue)
		{
			Update();
		}
	}

	/// <summary>
	/// These three handlers call Update on every notification with no old/new comparison.
	/// </summary>
	partial void OnFrequencyVCHOToVCHNParnasEHOChanged(double value) => Update();

	partial void OnIsAutoSelectionOutParnasEHOChanged(bool value) => Update();

	partial void OnOutParnasEHOChanged(Tuple<TypeAnalyser, string>? value) => Update();

	#endregion
}
