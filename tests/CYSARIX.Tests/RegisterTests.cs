/*
 * Drives AEMP signal registration on the simulator and checks what it records and tables, then its
 * hand-over to AEMP detection. The run tests set a frequency window, wait for the restart that the
 * window change causes, run the signal pass and then the noise pass, and check the register,
 * result table and chart. The hand-over tests fill the registration table directly through
 * ImportedRegisterAsync, run ToDetectionClickCommand, and check the dialog texts and which view
 * model Detection_FSTEK then holds. All tests share TestApp's main view model and hide every tab
 * at the end.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using CYSARIX.Views;
using ParnasData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace CYSARIX.Tests
{
  /// <summary>
  /// AEMP signal registration on the simulator and its hand-over to AEMP detection.
  /// </summary>
  public class RegisterTests
  {
    [AvaloniaFact]
    public async Task RegistrationRecordsSignalAndNoiseAndTablesTheDeltaOverTheThreshold()
    {
      await TestApp.StartSimulatorAsync();
      var main = TestApp.MainViewModel;
      await main.TabFstekAempRegisterSelected();
      var vm = RegisterAEMP.ViewModel;
      Assert.Same(vm, main.Detection_FSTEK);
      vm.StartFrequencyDetection = 10e3;
      vm.StopFrequencyDetection = 300e3;
      // A range change restarts the measurement loop; the run starts after that, as a user's would.
      await Task.Delay(1000);
      // Answers the dialogs that the signal and noise runs open, and stops answering when the test
      // ends.
      using var dialogs = new DialogAnswerer();

      await vm.StartSignalAsync();
      Assert.True(await TestApp.WaitAsync(() => !vm.ButtonsStartStopSignal.IsAuto, 30000));
      // The spectrum is resampled on a 2 kHz grid from the start up to the stop.
      Assert.Equal(145, vm.DataSignal.Count);
      Assert.Equal(10e3, vm.DataSignal[0].Freq);
      Assert.Equal(298e3, vm.DataSignal[^1].Freq);
      Assert.Equal(0, vm.TableResult.Count);

      await vm.StartNoiseAsync();
      Assert.True(await TestApp.WaitAsync(() => !vm.ButtonsStartStopNoise.IsAuto, 30000));
      var register = vm.DataRegister;
      Assert.Equal(145, register.Count);
      // Each register point's dU is the signal level minus the noise level, clamped at 0, compared
      // to 9 decimal places.
      Assert.All(register, r => Assert.Equal(Math.Max(0, r.Usig - r.Unois), r.dU, 9));
      // Only points strictly above Limit reach the table, in register order, so row i of the table
      // matches over[i].
      var over = register.Where(r => r.dU > vm.Limit).ToList();
      Assert.NotEmpty(over);
      var table = vm.TableResult;
      Assert.Equal(over.Count, table.Count);
      for (int i = 0; i < over.Count; i++)
      {
        // The frequency column holds MHz, so a 10e3 Hz point reads 0.01.
        Assert.Equal(over[i].Freq / 1e6, Cells.Get(table, RegisterAEMPViewModel.Column_F_HFTag, i).Value, 9);
        Assert.Equal(over[i].Usig, Cells.Get(table, RegisterAEMPViewModel.Column_S_NTag, i).Value, 9);
        Assert.Equal(over[i].Unois, Cells.Get(table, RegisterAEMPViewModel.Column_NTag, i).Value, 9);
        Assert.Equal(over[i].dU, Cells.Get(table, RegisterAEMPViewModel.Column_SNRTag, i).Value, 9);
      }
      // The chart takes every register point, not only those over the threshold.
      Assert.Equal(145, vm.ChartResultValueSNR.Count);
      // The spectra are dropped once the table is filled.
      Assert.Empty(vm.DataSignal);
      Assert.Empty(vm.DataNoise);

      await main.HideAllTabs();
    }

    [AvaloniaFact]
    public async Task RegistrationAfterTheWindowMovedTablesTheRegisteredLevels()
    {
      await TestApp.StartSimulatorAsync();
      var main = TestApp.MainViewModel;
      await main.TabFstekAempRegisterSelected();
      var vm = RegisterAEMP.ViewModel;
      vm.StartFrequencyDetection = 8e3;
      vm.StopFrequencyDetection = 298e3;
      await Task.Delay(1000);
      using var dialogs = new DialogAnswerer();
      await vm.StartSignalAsync();
      Assert.True(await TestApp.WaitAsync(() => !vm.ButtonsStartStopSignal.IsAuto, 30000));

      // The window moves 2 kHz up before the noise run: the signal's first point (8 kHz) falls
      // outside it, so the register holds one point less than the spectra.
      vm.StartFrequencyDetection = 10e3;
      vm.StopFrequencyDetection = 300e3;
      await Task.Delay(1000);
      await vm.StartNoiseAsync();
      Assert.True(await TestApp.WaitAsync(() => !vm.ButtonsStartStopNoise.IsAuto, 30000));
      var register = vm.DataRegister;
      // The register follows the window of the noise run, so its first point is the new 10 kHz
      // start.
      Assert.Equal(144, register.Count);
      Assert.Equal(10e3, register[0].Freq);
      var over = register.Where(r => r.dU > vm.Limit).ToList();
      var table = vm.TableResult;
      Assert.Equal(over.Count, table.Count);
      for (int i = 0; i < over.Count; i++)
      {
        Assert.Equal(over[i].Usig, Cells.Get(table, RegisterAEMPViewModel.Column_S_NTag, i).Value, 9);
        Assert.Equal(over[i].Unois, Cells.Get(table, RegisterAEMPViewModel.Column_NTag, i).Value, 9);
      }

      await main.HideAllTabs();
    }

    [AvaloniaFact]
    public async Task RegisteredTableGoesToAempDetectionAfterTheQuestion()
    {
      // Each tuple is F in MHz, then Usig and Unois, and the tuples become two table rows.
      var register = await ImportedRegisterAsync((1.5, -60.0, -70.0), (2.5, -55.0, -68.0));
      using var dialogs = new DialogAnswerer();

      await register.ToDetectionClickCommand.ExecuteAsync(null);

      // The hand-over asks a single question before it leaves the detection search, and the
      // answerer agrees to it.
      Assert.Contains("выйти из режима поиска опасных частот", Assert.Single(dialogs.Texts));
      var detection = DetectionAEMP.ViewModel;
      Assert.Same(detection, TestApp.MainViewModel.Detection_FSTEK);
      var table = detection.TableResult;
      Assert.Equal(2, table.Count);
      Assert.Equal([1.5, 2.5], Enumerable.Range(0, 2).Select(i => Cells.Get(table, DetectionFSTEKViewModel.TagColumn_F_HF, i).Value));
      Assert.Equal([-60.0, -55.0], Enumerable.Range(0, 2).Select(i => Cells.Get(table, DetectionFSTEKViewModel.TagColumn_Carrier, i).Value));
      // The registered noise level lands in detection's carrier-noise column, found here by its
      // literal tag.
      Assert.Equal([-70.0, -68.0], Enumerable.Range(0, 2).Select(i => Cells.Get(table, "U нес ш", i).Value));
      Assert.Equal(register.TypeMeasure, detection.TypeMeasure);

      await TestApp.MainViewModel.HideAllTabs();
    }

    [AvaloniaFact]
    public async Task RegisteredTableWithoutLevelsIsNotHandedOver()
    {
      // NaN leaves both level cells empty, so the row has no levels to hand over.
      var register = await ImportedRegisterAsync((1.5, double.NaN, double.NaN));
      using var dialogs = new DialogAnswerer();

      await register.ToDetectionClickCommand.ExecuteAsync(null);

      // Only the "no dangerous frequencies" message appears, and the registration tab stays as
      // Detection_FSTEK.
      Assert.Equal(["Опасных частот не обнаружено!"], dialogs.Texts);
      Assert.Same(register, TestApp.MainViewModel.Detection_FSTEK);

      await TestApp.MainViewModel.HideAllTabs();
    }

    /// <summary>
    /// The registration tab with the given rows (F in MHz, Usig, Unois; NaN leaves a cell empty),
    /// as an imported .raemp gives them; the main view wires the hand-overs.
    /// </summary>
    private static async Task<RegisterAEMPViewModel> ImportedRegisterAsync(params (double F, double Usig, double Unois)[] rows)
    {
      await TestApp.StartSimulatorAsync();
      // The view is built only because its constructor wires the hand-overs between tabs, so the
      // instance itself is discarded.
      _ = new MainView { DataContext = TestApp.MainViewModel };
      await TestApp.MainViewModel.TabFstekAempRegisterSelected();
      var vm = RegisterAEMP.ViewModel;
      var table = vm.TableResult;
      // Clearing first leaves exactly the given rows in the table, so row index i matches rows[i].
      table.Clear();
      for (int i = 0; i < rows.Length; i++)
      {
        table.Rows.Add();
        Cells.Set(table, RegisterAEMPViewModel.Column_F_HFTag, i, rows[i].F);
        // null leaves a cell empty, so NaN is mapped to it.
        Cells.Set(table, RegisterAEMPViewModel.Column_S_NTag, i, double.IsNaN(rows[i].Usig) ? null : rows[i].Usig);
        Cells.Set(table, RegisterAEMPViewModel.Column_NTag, i, double.IsNaN(rows[i].Unois) ? null : rows[i].Unois);
      }
      return vm;
    }
  }
}
