/*
 * Loads a frequency list from a saved measurement table and reports which listed frequency the
 * user selects. The open button runs Load, which asks for a .dfsb or .dfstek file and hands its
 * path to LoadListFromDataTable. That method reads the XML table with a column layout chosen from
 * the path, shows a LimitWarningFrequences panel to pick a threshold, and fills panelFrequencyList
 * with the frequencies that pass. Selections in that list are passed on through SelectionChanged.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using ParnasBaseControls;
using ParnasBaseControls.MessageBox;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace CYSARIX;

public partial class WarningFrequences : UserControl
{
    /// <summary>
    /// Registered as a styled property with a default of 265, so it can be set or bound from
    /// markup.
    /// </summary>
    public static readonly StyledProperty<double> WidthSetValueProperty =
    AvaloniaProperty.Register<WarningFrequences, double>(nameof(WidthSetValue), defaultValue: 265);

    public double WidthSetValue
    {
        get { return GetValue(WidthSetValueProperty); }
        set { SetValue(WidthSetValueProperty, value); }
    }

    public WarningFrequences()
    {
        InitializeComponent();

        btnOpen.Click += async (_, _) =>
        {
            await Load();
        };

        btnClear.Click += (_, _) =>
        {

        };

        // Index and value are forwarded unchanged. With no subscriber, nothing happens.
        panelFrequencyList.SelectionChanged += (index, value) =>
        {
            SelectionChanged?.Invoke(index, value);
        };
    }

    public async Task Load()
    {
        // The main window owns the dialog. It is null when the app does not run under a classic
        // desktop lifetime.
        var topLevel = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;

        var filePicker = new Avalonia.Controls.OpenFileDialog();
        filePicker.Filters = new List<FileDialogFilter>()
        {
            new FileDialogFilter() { Name = "(*.dfsb)", Extensions = { "dfsb" } },
            new FileDialogFilter() { Name = "(*.dfstek)", Extensions = { "dfstek" } }
        };
        filePicker.Title = "Открытие";

        // Cancelling yields null. Only the first chosen path is used.
        var result = await filePicker.ShowAsync(topLevel);

        if (result != null && result.Length > 0)
        {
            string? path = result[0];
            if (path != null)
                await LoadListFromDataTable(path);
        }
    }

    public async Task<bool> LoadListFromDataTable(string path)
    {
        DataTable dataTable = new DataTable();

        dataTable.TableName = "VHOTab";

        // Any path without ".dfsb" anywhere in it, including .dfstek files, gets the seven-column
        // layout. Columns added by name alone hold strings.
        if (!path.Contains(".dfsb"))
        {
            dataTable.Columns.Add("fMHz");
            dataTable.Columns.Add("FHz");
            dataTable.Columns.Add("Pнес");
            dataTable.Columns.Add("Pс+ш");
            dataTable.Columns.Add("Pш");
            dataTable.Columns.Add("Pc/Pш");
            dataTable.Columns.Add("Pген.");
        }
        else
        {
            dataTable.Columns.Add("f");
            dataTable.Columns.Add("Un");
            dataTable.Columns.Add("UL");
            dataTable.Columns.Add("UR");
            dataTable.Columns.Add("Ud");
            dataTable.Columns.Add("С/Ш");
        }

        // The table name and columns are set first so that the file's rows map onto them. Any read
        // failure returns false without telling the user.
        try
        {
            dataTable.ReadXml(path);
        }
        catch
        {
            return false;
        }

        var panel = new LimitWarningFrequences();
        var result = await MessageBoxWindow.ShowPanel(panel, "Список частот", ParnasBaseControls.MessageBox.TypeButtonsMessageBox.Ok);

        // Dismissing the panel leaves the current list untouched.
        if (!result)
        {
            return false;
        }

        // The list gets the file's frequencies (Hz): all of them, or those whose SNR reaches the
        // panel's threshold. In both layouts the frequency (MHz) is the first column and the SNR
        // the sixth.
        var freqs = ResearchFSTEKViewModel.LoadDataDetection(dataTable, panel.IsAll ? double.NegativeInfinity : panel.Limit,
            dataTable.Columns[0].ColumnName, dataTable.Columns[5].ColumnName);
        // SetCurrentValue swaps in a new collection and keeps any binding on the property.
        panelFrequencyList.SetCurrentValue(FrequencyList.ListFrequenciesProperty, new ObservableCollection<double>(freqs));

        return true;
    }

    public event SelectionChangedHandler? SelectionChanged;
    /// <summary>
    /// Receives the selected item's index and its frequency value.
    /// </summary>
    public delegate void SelectionChangedHandler(int index, double value);
}
