/*
 * Code-behind for an MxWindow whose constructor only loads its markup-defined layout through
 * InitializeComponent.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Eremex.AvaloniaUI.Controls.Common;

namespace CYSARIX.Views
{
    public partial class CustomMainWindow : MxWindow
    {
        public CustomMainWindow()
        {
            InitializeComponent();
        }
    }
}
