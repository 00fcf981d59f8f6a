// Stand-in for the ParnasBaseControls library: the state and actions behind the Start/Stop
// (and Open/Save) buttons of a measurement.
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ParnasBaseControls;

/// <summary>
/// Start runs <see cref="StartAuto"/>, Stop runs <see cref="StopAuto"/>; <see cref="IsAuto"/>
/// (set by the owner) tells whether the automatic measurement is running, so Stop is offered.
/// Open/Save run <see cref="OpenData"/>/<see cref="SaveData"/> and are shown when
/// <see cref="IsVisibleButtonsSaveOpen"/>.
/// </summary>
public partial class ButtonsStartStopViewModel : ObservableObject
{
    [ObservableProperty] private bool isAuto;
    [ObservableProperty] private bool isEnabled = true;
    [ObservableProperty] private bool isVisibleButtonsSaveOpen;
    [ObservableProperty] private string textStart = "Старт";

    public Func<Task> StartAuto { get; set; }
    public Func<Task> StopAuto { get; set; }
    public Func<Task> OpenData { get; set; }
    public Func<Task> SaveData { get; set; }
}
