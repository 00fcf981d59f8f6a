// Stand-in for the Eremex Avalonia UI suite: PropertyGridControl, a list of rows, each a caption and an
// editor built from the row's CellTemplate. The rows work on SelectedObject (it is their DataContext);
// the caption column can be resized by dragging its edge, and the width is written to CaptionColumnWidth.
using System.Collections.Specialized;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Metadata;
using Avalonia.Threading;
using Eremex.AvaloniaUI.Controls.Common;

namespace Eremex.AvaloniaUI.Controls.PropertyGrid
{
    public class PropertyGridControl : HostControl
    {
        public static readonly StyledProperty<object> SelectedObjectProperty =
            AvaloniaProperty.Register<PropertyGridControl, object>(nameof(SelectedObject));

        public static readonly StyledProperty<double> CaptionColumnWidthProperty =
            AvaloniaProperty.Register<PropertyGridControl, double>(nameof(CaptionColumnWidth), 120,
                defaultBindingMode: BindingMode.TwoWay);

        public static readonly StyledProperty<bool> ShowSearchPanelProperty =
            AvaloniaProperty.Register<PropertyGridControl, bool>(nameof(ShowSearchPanel));

        public static readonly StyledProperty<bool> AllowImmediateEditorValuePostingProperty =
            AvaloniaProperty.Register<PropertyGridControl, bool>(nameof(AllowImmediateEditorValuePosting));

        private readonly StackPanel _panel = new StackPanel();

        public PropertyGridControl()
        {
            Rows.CollectionChanged += OnRowsChanged;
            HostedChild = new Border
            {
                BorderThickness = new Thickness(1),
                BorderBrush = new SolidColorBrush(Color.FromArgb(0x30, 0x80, 0x80, 0x80)),
                Child = _panel,
            };
        }

        /// <summary>The object the rows show and edit (the DataContext of every row).</summary>
        public object SelectedObject
        {
            get => GetValue(SelectedObjectProperty);
            set => SetValue(SelectedObjectProperty, value);
        }

        public double CaptionColumnWidth
        {
            get => GetValue(CaptionColumnWidthProperty);
            set => SetValue(CaptionColumnWidthProperty, value);
        }

        public bool ShowSearchPanel
        {
            get => GetValue(ShowSearchPanelProperty);
            set => SetValue(ShowSearchPanelProperty, value);
        }

        public bool AllowImmediateEditorValuePosting
        {
            get => GetValue(AllowImmediateEditorValuePostingProperty);
            set => SetValue(AllowImmediateEditorValuePostingProperty, value);
        }

        [Content]
        public AvaloniaList<PropertyGridRow> Rows { get; } = new AvaloniaList<PropertyGridRow>();

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == SelectedObjectProperty || change.Property == DataContextProperty)
                UpdateRowsDataContext(deferred: true);
            else if (change.Property == CaptionColumnWidthProperty)
            {
                foreach (var row in Rows)
                    row.SetCaptionWidth(CaptionColumnWidth);
            }
        }

        /// <summary>
        /// The rows inherit the grid's DataContext when it is the SelectedObject (the usual
        /// SelectedObject="{Binding}"); otherwise they get SelectedObject as their own DataContext.
        /// Setting a DataContext while Avalonia is still handing a new DataContext down the tree
        /// breaks the bindings below, so that case waits for the dispatcher.
        /// </summary>
        private void UpdateRowsDataContext(bool deferred)
        {
            if (!IsSet(SelectedObjectProperty) || ReferenceEquals(SelectedObject, DataContext))
            {
                _panel.ClearValue(DataContextProperty);
                return;
            }
            if (deferred)
                Dispatcher.UIThread.Post(() => UpdateRowsDataContext(deferred: false));
            else if (!ReferenceEquals(_panel.DataContext, SelectedObject))
                _panel.DataContext = SelectedObject;
        }

        /// <summary>Called by a row when the user drags the caption column's edge.</summary>
        internal void OnCaptionWidthDragged(double width)
        {
            if (width >= 0 && !double.IsNaN(width))
                SetCurrentValue(CaptionColumnWidthProperty, width);
        }

        private void OnRowsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (PropertyGridRow row in e.OldItems)
                {
                    _panel.Children.Remove(row);
                    row.Owner = null;
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (var child in _panel.Children)
                    if (child is PropertyGridRow old) old.Owner = null;
                _panel.Children.Clear();
                for (var i = 0; i < Rows.Count; i++)
                    Attach(Rows[i], i);
            }
            else if (e.NewItems != null)
            {
                var index = e.NewStartingIndex < 0 ? _panel.Children.Count : e.NewStartingIndex;
                foreach (PropertyGridRow row in e.NewItems)
                    Attach(row, index++);
            }
        }

        private void Attach(PropertyGridRow row, int index)
        {
            row.Owner = this;
            row.SetCaptionWidth(CaptionColumnWidth);
            _panel.Children.Insert(index, row);
        }
    }
}
