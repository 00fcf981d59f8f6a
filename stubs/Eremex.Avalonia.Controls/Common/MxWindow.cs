// Stand-in for the Eremex Avalonia UI suite: MxWindow, the suite's main window, here a plain Avalonia Window.
using System;
using Avalonia.Controls;

namespace Eremex.AvaloniaUI.Controls.Common
{
    public class MxWindow : Window
    {
        // Use the Window look of the loaded theme.
        protected override Type StyleKeyOverride => typeof(Window);
    }
}
