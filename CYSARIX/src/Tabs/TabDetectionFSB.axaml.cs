/*
 * Avalonia user control whose constructor loads its XAML layout and then subscribes a handler to
 * DataContextChanged; the handler's body is empty.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using Eremex.AvaloniaUI.Controls.Bars;
using Eremex.AvaloniaUI.Controls.Editors;
using Eremex.AvaloniaUI.Icons;
using AlmeRa;
using ParnasAudio;
using ParnasBaseControls;
using ParnasCharts;
using ParnasData;
using ParnasPeripheralDevices;

namespace CYSARIX.Tabs
{
    public partial class TabDetectionFSB : UserControl
    {
        public TabDetectionFSB()
        {
            // Load the XAML first, so its controls exist before any handler can run.
            this.InitializeComponent();
            DataContextChanged += TabDetectionFSB_DataContextChanged;
        }

        /// <summary>
        /// Raised after each data context change.
        /// </summary>
        private void TabDetectionFSB_DataContextChanged(object? sender, EventArgs e)
        {
        }
    }
}
