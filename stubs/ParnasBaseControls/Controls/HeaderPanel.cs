// Stand-in for the ParnasBaseControls library: a titled group box whose content can be collapsed
// with a button in its header.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Metadata;

namespace ParnasBaseControls;

/// <summary>
/// Shows <see cref="HeaderText"/> above its single child (<see cref="Content"/>). The header
/// button (shown when <see cref="IsVisibleButtonCollapsed"/>) collapses and expands the content;
/// without that button the content is always shown. The header row is hidden when there is
/// neither text nor button.
/// </summary>
public class HeaderPanel : Control
{
    public static readonly StyledProperty<string> HeaderTextProperty =
        AvaloniaProperty.Register<HeaderPanel, string>(nameof(HeaderText));
    public static readonly StyledProperty<bool> IsCollapsedProperty =
        AvaloniaProperty.Register<HeaderPanel, bool>(nameof(IsCollapsed));
    public static readonly StyledProperty<bool> IsVisibleButtonCollapsedProperty =
        AvaloniaProperty.Register<HeaderPanel, bool>(nameof(IsVisibleButtonCollapsed), true);
    public static readonly StyledProperty<Control> ContentProperty =
        AvaloniaProperty.Register<HeaderPanel, Control>(nameof(Content));

    public string HeaderText { get => GetValue(HeaderTextProperty); set => SetValue(HeaderTextProperty, value); }
    public bool IsCollapsed { get => GetValue(IsCollapsedProperty); set => SetValue(IsCollapsedProperty, value); }
    public bool IsVisibleButtonCollapsed { get => GetValue(IsVisibleButtonCollapsedProperty); set => SetValue(IsVisibleButtonCollapsedProperty, value); }

    [Content]
    public Control Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

    private readonly Button collapseButton;
    private readonly TextBlock headerText;
    private readonly Grid headerRow;
    private readonly Border body;

    public HeaderPanel()
    {
        collapseButton = new Button
        {
            Padding = new Thickness(4, 0),
            MinWidth = 22,
            VerticalAlignment = VerticalAlignment.Center,
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
        };
        collapseButton.Click += (_, _) => SetCurrentValue(IsCollapsedProperty, !IsCollapsed);
        headerText = new TextBlock { FontWeight = FontWeight.Bold, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(3, 2) };
        headerRow = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        headerRow.Children.Add(collapseButton);
        Grid.SetColumn(headerText, 1);
        headerRow.Children.Add(headerText);

        body = new Border { Margin = new Thickness(0, 2, 0, 0) };
        var stack = new DockPanel();
        DockPanel.SetDock(headerRow, Dock.Top);
        stack.Children.Add(headerRow);
        stack.Children.Add(body);

        var frame = new Border
        {
            Child = stack,
            Margin = new Thickness(3),
            Padding = new Thickness(3),
            CornerRadius = new CornerRadius(5),
            BorderThickness = new Thickness(1),
            BorderBrush = new SolidColorBrush(Colors.Gray, 0.4),
        };
        LogicalChildren.Add(frame);
        VisualChildren.Add(frame);
        Update();
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);
        if (change.Property == ContentProperty)
        {
            if (body != null)
                body.Child = Content;
        }
        else if (change.Property == HeaderTextProperty || change.Property == IsCollapsedProperty
                 || change.Property == IsVisibleButtonCollapsedProperty)
            Update();
    }

    private void Update()
    {
        if (body == null)
            return;
        bool hasButton = IsVisibleButtonCollapsed;
        headerText.Text = HeaderText;
        collapseButton.IsVisible = hasButton;
        collapseButton.Content = IsCollapsed && hasButton ? "▸" : "▾";
        headerRow.IsVisible = hasButton || !string.IsNullOrEmpty(HeaderText);
        body.IsVisible = !IsCollapsed || !hasButton;
    }
}
