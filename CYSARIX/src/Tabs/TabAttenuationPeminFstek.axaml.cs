/*
 * Avalonia user control whose code-behind only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace CYSARIX.Tabs
{
    public partial class TabAttenuationPeminFstek : UserControl
    {
        public TabAttenuationPeminFstek()
        {
            InitializeComponent();
        }
    }
}
