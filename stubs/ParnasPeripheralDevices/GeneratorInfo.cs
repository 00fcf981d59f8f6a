// Stand-in for the ParnasPeripheralDevices library: a generator entry in the panel where the user picks
// which generators a run uses (no generator is attached, so entries stay disabled).
using CommunityToolkit.Mvvm.ComponentModel;

namespace ParnasPeripheralDevices
{
    public class GeneratorInfo : ObservableObject
    {
        private bool isEnabled;
        private bool isSelected;

        public GeneratorInfo(string name, bool isEnabled, bool isSelected)
        {
            Name = name;
            this.isEnabled = isEnabled;
            this.isSelected = isSelected;
        }

        /// <summary>Caption shown in the panel.</summary>
        public string Name { get; }

        /// <summary>Whether the generator is connected and may be chosen.</summary>
        public bool IsEnabled { get => isEnabled; set => SetProperty(ref isEnabled, value); }

        /// <summary>Whether the user chose to use the generator.</summary>
        public bool IsSelected { get => isSelected; set => SetProperty(ref isSelected, value); }
    }
}
