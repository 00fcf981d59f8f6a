/*
 * Code-behind for an Avalonia user control that only loads its interface from its paired markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using AlmeRa;
using ParnasAudio;
using ParnasBaseControls;
using ParnasCharts;
using ParnasData;
using ParnasPeripheralDevices;

namespace CYSARIX.Tabs;

public partial class TabAutoResearchFSTEK : UserControl
{
    public TabAutoResearchFSTEK()
    {
        // Must run before any named child control from the markup is used.
        InitializeComponent();
    }
}
