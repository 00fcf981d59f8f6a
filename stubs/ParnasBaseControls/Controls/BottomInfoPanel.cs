// Stand-in for the ParnasBaseControls library: the status bar at the bottom of the main window
// (complex name, extra information, reset button).
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;

namespace ParnasBaseControls;

/// <summary>
/// Shows "<see cref="NameTypeComplex"/> <see cref="NameComplex"/>", then <see cref="OtherInfo"/>
/// when <see cref="IsVisibleOtherInfo"/>, and a "Сброс" button that raises <see cref="Reset"/>.
/// </summary>
public class BottomInfoPanel : Decorator
{
    public static readonly StyledProperty<bool> IsVisibleOtherInfoProperty =
        AvaloniaProperty.Register<BottomInfoPanel, bool>(nameof(IsVisibleOtherInfo));
    public static readonly StyledProperty<string> OtherInfoProperty =
        AvaloniaProperty.Register<BottomInfoPanel, string>(nameof(OtherInfo));
    public static readonly StyledProperty<string> NameComplexProperty =
        AvaloniaProperty.Register<BottomInfoPanel, string>(nameof(NameComplex));
    public static readonly StyledProperty<string> NameTypeComplexProperty =
        AvaloniaProperty.Register<BottomInfoPanel, string>(nameof(NameTypeComplex));

    public bool IsVisibleOtherInfo { get => GetValue(IsVisibleOtherInfoProperty); set => SetValue(IsVisibleOtherInfoProperty, value); }
    public string OtherInfo { get => GetValue(OtherInfoProperty); set => SetValue(OtherInfoProperty, value); }
    public string NameComplex { get => GetValue(NameComplexProperty); set => SetValue(NameComplexProperty, value); }
    public string NameTypeComplex { get => GetValue(NameTypeComplexProperty); set => SetValue(NameTypeComplexProperty, value); }

    /// <summary>Raised when the user presses "Сброс".</summary>
    public event Action Reset;

    private readonly TextBlock name;

    public BottomInfoPanel()
    {
        name = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0) };
        var other = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0) };
        other.Bind(TextBlock.TextProperty, new Binding(nameof(OtherInfo)) { Source = this });
        other.Bind(IsVisibleProperty, new Binding(nameof(IsVisibleOtherInfo)) { Source = this });
        var reset = new Button { Content = "Сброс", Margin = new Thickness(3) };
        reset.Click += (_, _) => Reset?.Invoke();

        var panel = new DockPanel();
        DockPanel.SetDock(reset, Dock.Right);
        DockPanel.SetDock(name, Dock.Left);
        panel.Children.Add(reset);
        panel.Children.Add(name);
        panel.Children.Add(other);
        Child = panel;
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);
        if ((change.Property == NameComplexProperty || change.Property == NameTypeComplexProperty) && name != null)
            name.Text = $"{NameTypeComplex} {NameComplex}".Trim();
    }
}
