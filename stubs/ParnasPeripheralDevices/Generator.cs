// Stand-in for the ParnasPeripheralDevices library: an HF generator as the program reads and sets it.
// No generator is attached, so no instance of it is ever created here.
using CommunityToolkit.Mvvm.ComponentModel;

namespace ParnasPeripheralDevices
{
    /// <summary>An HF generator found by <see cref="ManagerGenerators"/>.</summary>
    public abstract class Generator : ObservableObject
    {
        private double frequency;
        private double level;
        private bool enable;
        private bool isEnableDelay;
        private double delay;

        /// <summary>Output frequency, Hz.</summary>
        public double Frequency { get => frequency; set => SetProperty(ref frequency, value); }

        /// <summary>Output level, dBm.</summary>
        public double Level { get => level; set => SetProperty(ref level, value); }

        /// <summary>Output on/off.</summary>
        public bool Enable { get => enable; set => SetProperty(ref enable, value); }

        /// <summary>Whether the program waits <see cref="Delay"/> after switching the output on.</summary>
        public bool IsEnableDelay { get => isEnableDelay; set => SetProperty(ref isEnableDelay, value); }

        /// <summary>Settling delay after switching on, ms.</summary>
        public double Delay { get => delay; set => SetProperty(ref delay, value); }
    }
}
