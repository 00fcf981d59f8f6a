/*
 * Measures the attenuation of a noise signal between a reference point and a control point,
 * stepping an analyser from the start detection frequency to the stop detection frequency. A step
 * list kept in a config file supplies, for each frequency, the step to the next point and an RBW
 * that also sets the analyser span. Each auto-run point turns on the HF generator and reads the
 * spectrum at the carrier and at the carrier plus and minus the LF offset. When APCH is on, the
 * carrier is first moved to a nearby peak. The carrier level goes into the column of the point
 * chosen in TypeLocationMeasureAttenuation, so a reference run and a later control run fill the
 * same rows, and the table and two chart series are kept in step.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlmeRa;
using ParnasBaseControls;
using ParnasBaseControls.MessageBox;
using ParnasCharts;
using ParnasData;

namespace CYSARIX;

public partial class AttenuationNoisePeminViewModel : DetectionFSTEKViewModel
{
	/// <summary>
	/// Column tags for the results table; UpdateChartsAndTable writes frequency in MHz, the two
	/// levels as read, and RBW in kHz.
	/// </summary>
	public const string TagColumnFrequency = "f";
	public const string TagColumnReferencePoint = "Urp";
	public const string TagColumnControlPoint = "Ucp";
	public const string TagColumnRBW = "RBW";

	/// <summary>
	/// The step list is edited in a dialog and stored under the configs folder; the constructor
	/// loads it before anything calls GetStep or CheckIsRunAutoSet.
	/// </summary>
	SettingsStepsPeminViewModel settingsSteps;

	/// <summary>
	/// The carrier frequency in Hz used for the last reading; it equals the requested HF when APCH
	/// is off or the centre is below 20 kHz.
	/// </summary>
	[ObservableProperty] double currentFrequencyAPCH;

	[ObservableProperty] public TableDataViewModel table;

	ColumnTableDataViewModel ColumnFrequency;
	ColumnTableDataViewModel ColumnReferencePoint;
	ColumnTableDataViewModel ColumnControlPoint;
	ColumnTableDataViewModel ColumnRBW;

	[RelayCommand]
	protected override async Task EditSettingsSteps()
	{
		// The dialog only offers Ok, so the list is saved each time it closes.
		await MessageBoxWindow.ShowPanel(new SettingsStepsView() { DataContext = settingsSteps },
			 "Списко частот", TypeButtonsMessageBox.Ok, 700, 300, true);

		SaveSettingsSteps();
	}

	protected string GetPathToSettingsSteps()
	{
		return System.IO.Path.Combine(ConfigFile.PathMainFolderConfigs, @"PEMIN", "configNoise");
	}

	public void LoadSettingsSteps()
	{
		using FileStream? fileStream = FileTools.OpenFileStream(GetPathToSettingsSteps(), FileMode.Open);
		if (fileStream != null) settingsSteps.Table.LoadXmlData(fileStream);
		for (int i = 0; i < settingsSteps.Table.Rows.Count; i++)
		{
			double? startFrequency = settingsSteps.Table.GetValueCellDouble(settingsSteps.ColumnStartFrequency, i);
			if (startFrequency == null)
			{
				// Rows without a start frequency are dropped; i-- makes the loop recheck the row
				// that moved into this slot, so rows [5, empty, empty, 10] become [5, 10].
				settingsSteps.Table.Rows.RemoveAt(i);
				i--;
			}
		}
		fileStream?.Close();
	}

	public void SaveSettingsSteps()
	{
		// FileMode.Create replaces any existing file with the current table.
		FileStream? fileStream = FileTools.OpenFileStream(GetPathToSettingsSteps(), FileMode.Create);
		if (fileStream != null) settingsSteps.Table.SaveXmlData(fileStream);
		fileStream?.Close();
	}

	/// <summary>
	/// Chooses which column and chart series the next run writes to.
	/// </summary>
	[ObservableProperty] TypeLocationMeasureAttenuation typeLocationMeasureAttenuation= TypeLocationMeasureAttenuation.ReferencePoint;
	[ObservableProperty]
	ObservableCollection<TypeLocationMeasureAttenuation> typeLocationMeasureAttenuationList = [TypeLocationMeasureAttenuation.ReferencePoint, TypeLocationMeasureAttenuation.ControlPoint];

	[ObservableProperty] SeriesResultsViewModel chartResultReferencePoint=new();
	[ObservableProperty] SeriesResultsViewModel chartResultControlPoint= new();

	[ObservableProperty] bool isEnableAPCH = true;

	public AttenuationNoisePeminViewModel() : base()
	{
		IsVisibleCountDangerousFrequencies = false;
		IsUsingGeneratorLF = false;

		// The steps must be loaded and Table built before Reset runs at the end, because Reset and
		// UpdateFullProgress depend on both.
		settingsSteps = new SettingsStepsPeminViewModel();
		LoadSettingsSteps();

		ChartResultReferencePoint = new SeriesResultsViewModel("В опорной точке", TypeVerticalAxis.Linear, Colors.SteelBlue);
		ChartResultControlPoint = new SeriesResultsViewModel("В контрольной точке", TypeVerticalAxis.Linear, Colors.Green);

		ChartsResults = new ObservableCollection<SeriesResultsViewModel> { ChartResultReferencePoint, ChartResultControlPoint };

		Table = new TableDataViewModel();
		ColumnFrequency = Table.AddColumn(TagColumnFrequency, "F, МГц");
		ColumnReferencePoint = Table.AddColumn(TagColumnReferencePoint, "Uот, дБ(мкВ)");
		ColumnReferencePoint.SetColor(Colors.SteelBlue);
		ColumnControlPoint = Table.AddColumn(TagColumnControlPoint, "Uкт, дБ(мкВ)");
		ColumnControlPoint.SetColor(Colors.Green);
		ColumnRBW = Table.AddColumn(TagColumnRBW, "RBW, кГц");
		ColumnRBW.SetColor(Colors.Red);


		// Clearing the table empties both series, and an import redraws them from the rows.
		Table.Clear += () => Clear();
		Table.EndDataImport += () => TableToCharts();

		Table.AllowEditableRow = false;

		TypeAntennaAnalyser = TypeToolMeasure.Electric;

		Reset();
	}

	public override void UpdateParametersAfterGetDataAnalyser()
	{
		// APCH searches within 10 kHz of the set carrier and only when the analyser centre is at
		// least 20 kHz.
		if ((IsEnableAPCH) && (Analysers.Selected.CentralFrequency >= 20e3))
		{
			CurrentFrequencyAPCH = ToolsMethodHF.Automatic_Frequency_Adjustment(Analysers.Selected.Spectrum.ToArray(), CurrentFrequencyHF,
				Analysers.Selected.TraceStartFrequency, Analysers.Selected.TraceBinSize, 10e3);
		}
		else CurrentFrequencyAPCH = CurrentFrequencyHF;
		MarkerCentral.Position = CurrentFrequencyAPCH;
		// The side markers sit one LF offset either side of the adjusted carrier.
		MarkerLeft.Position = CurrentFrequencyAPCH - CurrentFrequencyLF;
		MarkerRight.Position = CurrentFrequencyAPCH + CurrentFrequencyLF;
	}

	/// <summary>
	/// Tunes the analyser, resets averaging and waits for a fresh trace, then maps frequencies to
	/// trace bins using the trace start and bin size. It returns null if there is no analyser, if
	/// the acquisition fails, or if the carrier bin lies outside the spectrum.
	/// </summary>
	public override async Task<MethodHFViewModel.Measurement?> GetMeasurement(double frequencyHF, double frequencyLF, bool isUpdateMarkers = true)
	{
		if (Analysers.Selected == null) return null;
		MethodHFViewModel.Measurement measure = new MethodHFViewModel.Measurement();

		Analysers.Selected.CentralFrequency = frequencyHF;

		ResetAveraging();
		if (await GetDataAnalyser(true) == false) return null;

		if ((IsEnableAPCH) && (Analysers.Selected.CentralFrequency >= 20e3))
		{
			CurrentFrequencyAPCH = ToolsMethodHF.Automatic_Frequency_Adjustment(Spectrum.ToArray(), frequencyHF,
				TraceStartFrequency, TraceBinSize, 10e3);
		}
		else CurrentFrequencyAPCH = frequencyHF;
		// From here the adjusted carrier replaces the requested one, including in the returned
		// FrequencyHF.
		frequencyHF = CurrentFrequencyAPCH;

		int indexHF = Tools.GetIndexByFrequency(frequencyHF, TraceStartFrequency, TraceBinSize);
		int leftIndex = Tools.GetIndexByFrequency(frequencyHF - frequencyLF, TraceStartFrequency, TraceBinSize);
		int rightIndex = Tools.GetIndexByFrequency(frequencyHF + frequencyLF, TraceStartFrequency, TraceBinSize);

		measure.FrequencyHF = frequencyHF;
		measure.FrequencyLF = frequencyLF;
		try
		{
			// An index outside the spectrum throws here, and the catch turns that into a null
			// result.
			measure.ValueCarrier = Spectrum[indexHF];
		}
		catch
		{
			return null;
		}
		// A side outside the trace (a span narrower than the LF offset) reads as 0.
		measure.ValueCarrierLeft = Spectrum.ElementAtOrDefault(leftIndex);
		measure.ValueCarrierRight = Spectrum.ElementAtOrDefault(rightIndex);

		// Passing false lets a caller take a reading without moving the markers on the chart.
		if (isUpdateMarkers)
		{
			MarkerCentral.Position = frequencyHF;
			MarkerCentral.Value = Tools.ValueToString(measure.ValueCarrier);

			MarkerLeft.Position = frequencyHF - CurrentFrequencyLF;
			MarkerLeft.Value = Tools.ValueToString(measure.ValueCarrierLeft);

			MarkerRight.Position = frequencyHF + CurrentFrequencyLF;
			MarkerRight.Value = Tools.ValueToString(measure.ValueCarrierRight);
		}


		return measure;
	}

	/// <summary>
	/// Restores the defaults: 9 kHz to 400 MHz, reference point, and a sweeping analyser centred at
	/// 100 MHz with a 20 kHz span, a 200 Hz RBW, a peak detector and dBµV units.
	/// </summary>
	public override void Reset()
	{
		base.Reset();

		Table.Clear();

		// прогрессбар
		WaitTimeProgress = TimeSpan.Zero;
		CurrentTimeProgress = TimeSpan.Zero;
		FullTimeProgress = TimeSpan.Zero;

		// пользовательские настройки:
		// блок частот
		StartFrequencyDetection = 9e3;
		StopFrequencyDetection = 400e6;
		// блок настройки аппаратуры
		TypeAntennaAnalyser = TypeToolMeasure.Electric;
		TypeAntennaGenerator = TypeToolMeasure.Magnetic;

		TypeLocationMeasureAttenuation = TypeLocationMeasureAttenuation.ReferencePoint;
		// установка начальных настроек для оборудования
		if (Analysers.Selected != null)
		{
			Analysers.Selected.Mode = TupleModeAnalyser.Sweeping;
			Analysers.Selected.CentralFrequency = 100e6;
			Analysers.Selected.Span = 20 * 1e3;
			Analysers.Selected.RBW = 0.2 * 1e3;
			Analysers.Selected.IsAutoVBW = true;
			Analysers.Selected.UnitMeasure = ParnasBaseControls.TupleUnitMeasure.dB_mkV;
			Analysers.Selected.Detector = AlmeRa.TupleDetectorAnalyser.PosPeak;
			Analysers.Selected.Window = TupleWindowAnalyser.Blackman_Nuttall;
			// These two analyser types get type-specific settings on top of the common defaults.
			if (Analysers.Selected.Type == AlmeRa.TypeAnalyser.EB5354T)
				Analysers.Selected.Window = AlmeRa.TupleWindowAnalyser.Gaussian_CISPR;
			if (Analysers.Selected.Type == AlmeRa.TypeAnalyser.HFH2Z2Standard)
				Analysers.Selected.IsAutoSelectionOutParnasEHO = true;
			// With an analyser present, the HF frequency follows the new 100 MHz centre.
			CurrentFrequencyHF = Analysers.Selected.CentralFrequency;
		}
		TypeAntennaAnalyser = TypeToolMeasure.Electric;
	}

	/// <summary>
	/// Обработка ошибок перед запуском измерений
	/// </summary>
	/// <returns>true - данные корректны </returns>
	public override async Task<bool> CheckIsRunAutoSet()
	{
		if (Table.Rows.Count > 0)
		{
			// Existing rows need the user's confirmation before a new run may replace them.
			if (!await MethodHFViewModel.ShowMessageClearData()) return false;
		}

		// The detection limits (Hz) must lie inside the span of the stored steps (MHz); a list
		// without a complete row refuses the run.
		if (settingsSteps.GetRange(out double startFrequencySteps, out double stopFrequencySteps))
		{
			// For example, steps spanning 0.009 to 400 MHz allow 9e3 to 400e6 Hz, and a start of
			// 5e3 Hz is refused.
			if (StartFrequencyDetection < startFrequencySteps * 1e6)
			{
				await AttenuationEtherPeminViewModel.ShowMessageErrorStep();
				return false;
			}

			if (StopFrequencyDetection > stopFrequencySteps * 1e6)
			{
				await AttenuationEtherPeminViewModel.ShowMessageErrorStep();
				return false;
			}
		}
		else return await AttenuationEtherPeminViewModel.ShowMessageErrorStep();

		return true;
	}

	/// <summary>
	/// Only the two series are emptied; the table rows stay.
	/// </summary>
	public override void Clear()
	{  // очистка встроенных графиков
		ChartResultReferencePoint.Clear();
		ChartResultControlPoint.Clear();
	}

	public override void TableToCharts()
	{
		// очистка встроенных графиков
		ChartResultReferencePoint.Clear();
		ChartResultControlPoint.Clear();

		// A row is drawn only if it has a frequency and both levels, so a row with only the
		// reference level stays off the charts.
		for (int k = 0; k < Table.DataTable.Rows.Count; k++)
		{
			double? freq = Table.GetValueCellDouble(ColumnFrequency, k);
			if (freq == null) continue;
			double f = (double)freq;
			double? referencePointCell = Table.GetValueCellDouble(ColumnReferencePoint, k);
			if (referencePointCell == null) continue;
			double referencePointValue = (double)referencePointCell;
			double? controlPointCell = Table.GetValueCellDouble(ColumnControlPoint, k);
			if (controlPointCell == null) continue;
			double controlPointValue = (double)controlPointCell;
			// The table stores MHz and the charts use Hz, so 150 becomes 150e6.
			f *= 1e6;
			ChartResultReferencePoint.Add(f, referencePointValue);
			ChartResultControlPoint.Add(f, controlPointValue);
		}
	}

	public override void UpdateStartSetting()
	{
		if (IsAutoSet)
		{
			if (Analysers.Selected != null) Analysers.Selected.Span = 20 * 1e3;
			CurrentFrequencyHF = StartFrequencyDetection;
			// Only the series of the point about to be measured is cleared, which keeps the other
			// point's curve for comparison.
			if (TypeLocationMeasureAttenuation.Type == TypeLocationMeasureAttenuation.ReferencePoint.Type) ChartResultReferencePoint.Clear();
			else ChartResultControlPoint.Clear();
		}
		else
		{
			if (Analysers.Selected != null)
			{
				PositionMarkerOnChartResult = CurrentFrequencyHF = Analysers.Selected.CentralFrequency;
			}
		}
	}
	/// <summary>
	/// Counts the points a run will visit. With IsAutoStep, the step is looked up at each
	/// frequency, so GetStep also retunes RBW and span along the way. A zero step would never
	/// advance the loop, so the method returns early and leaves CountAllFrequencies and the start
	/// time as they were. For example, a fixed 1 MHz step from 1 to 3 MHz counts 3.
	/// </summary>
	public override void UpdateFullProgress()
	{
		FullProgress = 0;

		double step = StepFrequencyDetection;
		for (double f = StartFrequencyDetection; f <= StopFrequencyDetection; f += step)
		{
			if (IsAutoStep)
			{
				step = GetStep(f);
				if (step == 0) return;
			}
			FullProgress++;
		}
		CountAllFrequencies = FullProgress;

		StartTimeProgress = DateTime.Now;
	}

	public override async Task<bool> UpdateDataAutoSet()
	{
		if (IsAutoSet)
		{
			// Called only so the step list sets RBW and span for this frequency; the returned step
			// is ignored.
			GetStep(CurrentFrequencyHF);

			await EnableGeneratorHF();
			MethodHFViewModel.Measurement? response = await GetMeasurement(CurrentFrequencyHF, CurrentFrequencyLF);
			if (response != null)
			{
				var measure = (MethodHFViewModel.Measurement)response;
				DisableGeneratorLF();

				var isLog = (Analysers.Selected != null) ? Analysers.Selected.IsLog : false;
				// On a log scale the level is rounded to two decimals before it is stored.
				ValueCarrier = isLog ? Math.Round(measure.ValueCarrier, 2) : measure.ValueCarrier;

				return true;
			}
			else return false;
		}

		// Outside an auto run, no data is produced.
		return false;
	}

	public override double GetStep(double freq)
	{
		// The RBW is in the analyser's own units, because it is assigned to the analyser's RBW
		// unchanged.
		double step = settingsSteps.GetStep(freq, out double rbw);
		if (Analysers.Selected == null) return step;
		if (rbw > 0)
		{
			Analysers.Selected.IsAutoRBW = false;
			Analysers.Selected.RBW = rbw;
			// A positive RBW turns off auto RBW and sets the span to twice the RBW, so an RBW of
			// 1e3 gives a span of 2e3.
			Analysers.Selected.Span = rbw * 2;
		}
		return step;
	}

	public override void UpdateChartsAndTable(bool isAddDataCarrier = true)
	{
		if (Analysers.Selected == null) return;
		// IsEditing stays true while this row is written and is reset at the end.
		Table.IsEditing = true;
		int indexRow = -1;
		for (int i = 0; i < Table.DataTable.Rows.Count; i++)
		{
			double? f = Table.GetValueCellDouble(ColumnFrequency, i);
			if (f == null) continue;
			// Rows are matched by exact equality with the current frequency in MHz, the value the
			// row was written with, so a second pass at the same frequency fills the other point's
			// column in the same row rather than adding a new one.
			if ((double)f == CurrentFrequencyHF / 1e6)
			{
				indexRow = i;
				break;
			}
		}
		if (indexRow < 0)
		{
			// If no row matches, a new row is appended and becomes the target.
			indexRow = Table.Rows.Count;
			Table.Rows.Add();
		}

		// вносим в таблицу результаты измерений
		Table.SetValueCell(ColumnFrequency, indexRow, (CurrentFrequencyHF / 1e6).ToString());
		// The analyser RBW is written in kHz, so 200 becomes 0.2.
		Table.SetValueCell(ColumnRBW, indexRow, (Analysers.Selected.RBW / 1e3).ToString());
		if (TypeLocationMeasureAttenuation.Type == TypeLocationMeasureAttenuation.ReferencePoint.Type)
		{
			Table.SetValueCell(ColumnReferencePoint, indexRow, ValueCarrier.ToString());
			// The charts take Hz directly, unlike the MHz value in the table.
			ChartResultReferencePoint.Add(CurrentFrequencyHF, ValueCarrier);
		}
		else
		{
			Table.SetValueCell(ColumnControlPoint, indexRow, ValueCarrier.ToString());
			ChartResultControlPoint.Add(CurrentFrequencyHF, ValueCarrier);
		}
		Table.IsEditing = false;
	}
}
