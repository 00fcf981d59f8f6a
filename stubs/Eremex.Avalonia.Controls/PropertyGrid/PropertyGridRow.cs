// Stand-in for the Eremex Avalonia UI suite: PropertyGridRow, one row of a PropertyGridControl:
// the Caption on the left, the editor built from CellTemplate on the right. The editor inherits the
// row's DataContext, which is the grid's SelectedObject.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;
using Eremex.AvaloniaUI.Controls.Common;

namespace Eremex.AvaloniaUI.Controls.PropertyGrid
{
    public class PropertyGridRow : HostControl
    {
        public static readonly StyledProperty<string> CaptionProperty =
            AvaloniaProperty.Register<PropertyGridRow, string>(nameof(Caption));

        public static readonly StyledProperty<IDataTemplate> CellTemplateProperty =
            AvaloniaProperty.Register<PropertyGridRow, IDataTemplate>(nameof(CellTemplate));

        public static readonly StyledProperty<bool> AllowImmediateEditorValuePostingProperty =
            AvaloniaProperty.Register<PropertyGridRow, bool>(nameof(AllowImmediateEditorValuePosting));

        private readonly Grid _grid;
        private readonly TextBlock _caption;
        private readonly Decorator _cell;
        private bool _cellBuilt;

        public PropertyGridRow()
        {
            _caption = new TextBlock
            {
                Margin = new Thickness(4, 2),
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            var splitter = new GridSplitter
            {
                ResizeDirection = GridResizeDirection.Columns,
                Width = 3,
                Background = new SolidColorBrush(Color.FromArgb(0x30, 0x80, 0x80, 0x80)),
            };
            splitter.DragDelta += (_, _) => Owner?.OnCaptionWidthDragged(_grid.ColumnDefinitions[0].Width.Value);
            _cell = new Decorator { VerticalAlignment = VerticalAlignment.Center };
            _grid = new Grid { ColumnDefinitions = new ColumnDefinitions("120,Auto,*") };
            Grid.SetColumn(_caption, 0);
            Grid.SetColumn(splitter, 1);
            Grid.SetColumn(_cell, 2);
            _grid.Children.Add(_caption);
            _grid.Children.Add(splitter);
            _grid.Children.Add(_cell);
            HostedChild = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1),
                BorderBrush = new SolidColorBrush(Color.FromArgb(0x30, 0x80, 0x80, 0x80)),
                Child = _grid,
            };
        }

        public string Caption
        {
            get => GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }

        /// <summary>Template of the editor; its content gets the row's DataContext.</summary>
        public IDataTemplate CellTemplate
        {
            get => GetValue(CellTemplateProperty);
            set => SetValue(CellTemplateProperty, value);
        }

        public bool AllowImmediateEditorValuePosting
        {
            get => GetValue(AllowImmediateEditorValuePostingProperty);
            set => SetValue(AllowImmediateEditorValuePostingProperty, value);
        }

        internal PropertyGridControl Owner { get; set; }

        internal void SetCaptionWidth(double width)
        {
            if (width >= 0 && !double.IsNaN(width) && !double.IsInfinity(width))
                _grid.ColumnDefinitions[0].Width = new GridLength(width);
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == CaptionProperty)
            {
                // A caption wider than its column is cut short; the whole caption shows as a tooltip.
                _caption.Text = Caption;
                ToolTip.SetTip(_caption, Caption);
            }
            else if (change.Property == CellTemplateProperty)
            {
                _cell.Child = null;
                _cellBuilt = false;
                if (this.IsAttachedToVisualTree())
                    BuildCell();
            }
        }

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            if (!_cellBuilt)
                BuildCell();
        }

        // Built when first shown, after the view that holds the template has finished loading.
        private void BuildCell()
        {
            _cellBuilt = true;
            _cell.Child = CellTemplate?.Build(DataContext);
        }
    }
}
