using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using ParnasData;
using System.Collections.Generic;
using AlmeRa;
using CYSARIX;
using CYSARIX.ViewModels;
using ParnasAudio;
using ParnasBaseControls;
using ParnasPeripheralDevices;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(CYSARIX.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]
// One application and one UI dispatcher for the whole run, as in the program: the measuring loops
// that a test leaves running keep their continuations (per-test isolation drops them, and a later
// stop then waits forever).
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace CYSARIX.Tests
{
  /// <summary>
  /// The real App on the headless platform; the configs go to a fresh temporary folder.
  /// </summary>
  public static class TestApp
  {
    public static AppBuilder BuildAvaloniaApp()
    {
      MainConfig.ConfigsDirectory = Path.Combine(Path.GetTempPath(), "cysarix-tests-" + Guid.NewGuid().ToString("N"));
      return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }

    public static MainViewModel MainViewModel { get; private set; }

    /// <summary>
    /// Does what App does up to the demo mode behind the key: the device managers and the main
    /// view model first (no analyser is listed yet), then the simulator listed and selected.
    /// Later calls stop every method and the analyser.
    /// </summary>
    public static async Task<AnalyserViewModel> StartSimulatorAsync()
    {
      if (MainViewModel == null)
      {
        App.ComDeviceManager = new ManagerPeripheralDevice();
        App.ManagerGenerators = new ManagerGenerators(App.ComDeviceManager);
        App.ManagerSwitches = new ManagerSwitchesViewModel(App.ComDeviceManager, true);
        App.ManagerAudio = new ManagerAudio();
        MainViewModel = new MainViewModel
        {
          ComDeviceManager = App.ComDeviceManager,
          ManagerGenerators = App.ManagerGenerators,
          ManagerSwitches = App.ManagerSwitches,
          ManagerAudio = App.ManagerAudio,
        };
        Assert.True(await Analysers.UpdateListAnalysers([TypeAnalyser.Simulator]));
      }
      else
      {
        // Each test starts as a menu choice does: whatever an earlier test left measuring stops.
        await MainViewModel.HideAllTabs();
      }
      return Analysers.Selected;
    }

    /// <summary>
    /// Waits (pumping the UI thread) until the condition holds or the time runs out.
    /// </summary>
    public static async Task<bool> WaitAsync(Func<bool> condition, int timeoutMs = 10000)
    {
      var end = DateTime.Now.AddMilliseconds(timeoutMs);
      while (DateTime.Now < end)
      {
        if (condition()) return true;
        await Task.Delay(20);
      }
      return condition();
    }
  }

  /// <summary>Table cells by column tag.</summary>
  internal static class Cells
  {
    private static ColumnTableDataViewModel Column(TableDataViewModel table, string tag) => table.Columns.Single(c => c.Tag == tag);

    public static double? Get(TableDataViewModel table, string tag, int row) => table.GetValueCellDouble(Column(table, tag), row);

    public static void Set(TableDataViewModel table, string tag, int row, object value) => table.SetValueCell(Column(table, tag), row, value);
  }

  /// <summary>
  /// While it lives, every window that opens (the message boxes and panels of the program) is
  /// answered with its default button (Да / OK), as a user would; the texts shown are kept.
  /// </summary>
  internal sealed class DialogAnswerer : IDisposable
  {
    private readonly IDisposable subscription;

    public List<string> Texts { get; } = new();

    public DialogAnswerer()
    {
      subscription = Window.WindowOpenedEvent.AddClassHandler<Window>((window, _) =>
        Dispatcher.UIThread.Post(() =>
        {
          var logical = window.GetLogicalDescendants().ToList();
          Texts.AddRange(logical.OfType<TextBlock>().Where(t => t.FindLogicalAncestorOfType<Button>() == null).Select(t => t.Text));
          logical.OfType<Button>().First(b => b.IsDefault).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }, DispatcherPriority.Background));
    }

    public void Dispose() => subscription.Dispose();
  }
}
