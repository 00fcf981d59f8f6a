// Stand-in for the ParnasAudio library: the audio (LF) generator manager, with no sound card generator
// attached. SelectedGenerator stays null.
using CommunityToolkit.Mvvm.ComponentModel;

namespace ParnasAudio
{
    /// <summary>An LF generator played through a sound card.</summary>
    public class GeneratorLf : ObservableObject
    {
        private double frequency;
        private bool enable;

        /// <summary>Tone frequency, Hz.</summary>
        public double Frequency { get => frequency; set => SetProperty(ref frequency, value); }

        /// <summary>Output on/off.</summary>
        public bool Enable { get => enable; set => SetProperty(ref enable, value); }
    }

    /// <summary>The audio generators. None is attached: <see cref="SelectedGenerator"/> is null.</summary>
    public class ManagerAudio : ObservableObject
    {
        /// <summary>The LF generator in use; null while none is available.</summary>
        public GeneratorLf SelectedGenerator => null;
    }
}
