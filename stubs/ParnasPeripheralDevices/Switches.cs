// Stand-in for the ParnasPeripheralDevices library: antenna switch types (switch device, its frequency
// ranges for the automatic mode, and the control mode). No switch is attached.
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ParnasBaseControls;

namespace ParnasPeripheralDevices
{
    /// <summary>How the antenna switch is controlled.</summary>
    public class TypeModeControlSwitch
    {
        public enum Types
        {
            /// <summary>The user connects probes and antennas by hand.</summary>
            Manual,
            /// <summary>The program switches inputs/outputs by frequency range.</summary>
            Auto,
            Automatic = Auto,
            modeControlSwitch = Auto,
            M1 = Auto,
        }

        public TypeModeControlSwitch(Types type)
        {
            Type = type;
        }

        public Types Type { get; }

        public override string ToString() => Type == Types.Auto ? "Автоматический" : "Ручной";
    }

    /// <summary>One frequency range of a switch in automatic mode: which input/output serves which tool.</summary>
    public class RangeAutoModeSwitchViewModel : ObservableObject
    {
        private double frequencyStart;
        private double frequencyStop;
        private TypeToolMeasure typeToolMeasure;
        private object inputOutput;

        /// <summary>Start of the range, Hz.</summary>
        public double FrequencyStart { get => frequencyStart; set => SetProperty(ref frequencyStart, value); }

        /// <summary>End of the range, Hz.</summary>
        public double FrequencyStop { get => frequencyStop; set => SetProperty(ref frequencyStop, value); }

        /// <summary>The measuring tool (antenna/probe) this range is for.</summary>
        public TypeToolMeasure TypeToolMeasure { get => typeToolMeasure; set => SetProperty(ref typeToolMeasure, value); }

        /// <summary>The switch input/output used in this range; null if none is assigned.</summary>
        public object InputOutput { get => inputOutput; set => SetProperty(ref inputOutput, value); }
    }

    /// <summary>An antenna switch found by <see cref="ManagerSwitchesViewModel"/>.</summary>
    public abstract class SwitchDevice : ObservableObject
    {
        /// <summary>Ranges of the automatic mode.</summary>
        public ObservableCollection<RangeAutoModeSwitchViewModel> Ranges { get; } = new ObservableCollection<RangeAutoModeSwitchViewModel>();
    }
}
