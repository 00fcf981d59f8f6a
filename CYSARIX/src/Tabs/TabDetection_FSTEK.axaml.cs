using Avalonia.Controls;

namespace CYSARIX.Tabs
{
    /// <summary>
    /// Interaction logic for TabDetection_FSTEK.axaml
    /// </summary>
    public partial class TabDetection_FSTEK : UserControl
    {
        public TabDetection_FSTEK() {
            // Loads the paired XAML; its controls and bindings exist only after this call.
            this.InitializeComponent(true);
        }
    }
}
