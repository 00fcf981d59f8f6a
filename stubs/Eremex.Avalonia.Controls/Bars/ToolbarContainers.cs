// Stand-in for the Eremex Avalonia UI suite: ToolbarManager (holds the toolbar containers of a view) and
// ToolbarContainerControl (stacks its toolbars one under another).
using Avalonia.Controls;
using Avalonia.Layout;

namespace Eremex.AvaloniaUI.Controls.Bars
{
    public class ToolbarManager : Decorator
    {
    }

    public class ToolbarContainerControl : StackPanel
    {
        public ToolbarContainerControl()
        {
            Orientation = Orientation.Vertical;
        }
    }
}
