// Stand-in for the Eremex Avalonia UI suite: MxTabControl and MxTabItem, here Avalonia's TabControl and
// TabItem drawn with the loaded theme's TabControl / TabItem look (with compact tab headers).
using System;
using Avalonia.Controls;

namespace Eremex.AvaloniaUI.Controls
{
    public class MxTabControl : TabControl
    {
        protected override Type StyleKeyOverride => typeof(TabControl);
    }

    public class MxTabItem : TabItem
    {
        public MxTabItem()
        {
            FontSize = 14;
            MinHeight = 32;
        }

        protected override Type StyleKeyOverride => typeof(TabItem);
    }
}
