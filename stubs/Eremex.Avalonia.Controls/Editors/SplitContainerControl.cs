// Stand-in for the Eremex Avalonia UI suite: SplitContainerControl, two panels with a splitter between
// them (an Avalonia Grid with a GridSplitter); Orientation Horizontal puts them side by side,
// Vertical one above the other.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Eremex.AvaloniaUI.Controls.Common;

namespace Eremex.AvaloniaUI.Controls.Editors
{
    public class SplitContainerControl : HostControl
    {
        public static readonly StyledProperty<Control> Panel1Property =
            AvaloniaProperty.Register<SplitContainerControl, Control>(nameof(Panel1));

        public static readonly StyledProperty<Control> Panel2Property =
            AvaloniaProperty.Register<SplitContainerControl, Control>(nameof(Panel2));

        public static readonly StyledProperty<Orientation> OrientationProperty =
            AvaloniaProperty.Register<SplitContainerControl, Orientation>(nameof(Orientation), Orientation.Horizontal);

        private readonly Grid _grid = new Grid();
        private readonly Decorator _host1 = new Decorator();
        private readonly Decorator _host2 = new Decorator();
        private readonly GridSplitter _splitter = new GridSplitter();

        public SplitContainerControl()
        {
            _grid.Children.Add(_host1);
            _grid.Children.Add(_splitter);
            _grid.Children.Add(_host2);
            HostedChild = _grid;
            ApplyOrientation();
        }

        public Control Panel1
        {
            get => GetValue(Panel1Property);
            set => SetValue(Panel1Property, value);
        }

        public Control Panel2
        {
            get => GetValue(Panel2Property);
            set => SetValue(Panel2Property, value);
        }

        public Orientation Orientation
        {
            get => GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == Panel1Property)
                _host1.Child = Panel1;
            else if (change.Property == Panel2Property)
                _host2.Child = Panel2;
            else if (change.Property == OrientationProperty)
                ApplyOrientation();
        }

        private void ApplyOrientation()
        {
            var horizontal = Orientation == Orientation.Horizontal;
            _grid.ColumnDefinitions = new ColumnDefinitions(horizontal ? "*,Auto,*" : "*");
            _grid.RowDefinitions = new RowDefinitions(horizontal ? "*" : "*,Auto,*");
            _splitter.ResizeDirection = horizontal ? GridResizeDirection.Columns : GridResizeDirection.Rows;
            _splitter.Width = horizontal ? 5 : double.NaN;
            _splitter.Height = horizontal ? double.NaN : 5;
            _splitter.HorizontalAlignment = HorizontalAlignment.Stretch;
            _splitter.VerticalAlignment = VerticalAlignment.Stretch;
            var i = 0;
            foreach (var child in new Control[] { _host1, _splitter, _host2 })
            {
                Grid.SetColumn(child, horizontal ? i : 0);
                Grid.SetRow(child, horizontal ? 0 : i);
                i++;
            }
        }
    }
}
