/*
 * Avalonia user control whose code-behind only builds the control from its markup-defined layout
 * when constructed, with no further logic or state of its own.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using Eremex.AvaloniaUI.Controls.Bars;
using Eremex.AvaloniaUI.Controls.Editors;
using Eremex.AvaloniaUI.Icons;
using Eremex.AvaloniaUI.Themes.DeltaDesign;
using MathNet.Numerics.LinearAlgebra;
using AlmeRa;
using ParnasAudio;
using ParnasBaseControls;
using ParnasCharts;
using ParnasData;
using ParnasPeripheralDevices;

namespace CYSARIX.Tabs;

public partial class TabResearch_FSTEK : UserControl
{
    public TabResearch_FSTEK()
    {
        // Loads the control's markup-defined content, so named child controls exist only after
        // this call returns.
        InitializeComponent(true);
    }
}
