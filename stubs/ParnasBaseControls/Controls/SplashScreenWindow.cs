// Stand-in for the ParnasBaseControls library: the start-up splash window ("name, Загрузка...").
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace ParnasBaseControls;

/// <summary>A small undecorated window showing <see cref="NameComplex"/> and "Загрузка...".</summary>
public class SplashScreenWindow : Window
{
    public static readonly StyledProperty<string> NameComplexProperty =
        AvaloniaProperty.Register<SplashScreenWindow, string>(nameof(NameComplex));

    public string NameComplex { get => GetValue(NameComplexProperty); set => SetValue(NameComplexProperty, value); }

    public SplashScreenWindow()
    {
        Width = 420;
        Height = 200;
        CanResize = false;
        SystemDecorations = SystemDecorations.None;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;

        var name = new TextBlock { FontSize = 26, FontWeight = FontWeight.Bold, HorizontalAlignment = HorizontalAlignment.Center };
        name.Bind(TextBlock.TextProperty, this.GetObservable(NameComplexProperty));
        Title = "Загрузка...";
        Content = new Border
        {
            BorderThickness = new Thickness(1),
            BorderBrush = Brushes.Gray,
            Child = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Spacing = 12,
                Children =
                {
                    name,
                    new TextBlock { Text = "Загрузка...", HorizontalAlignment = HorizontalAlignment.Center },
                },
            },
        };
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);
        if (change.Property == NameComplexProperty)
            Title = string.IsNullOrEmpty(NameComplex) ? "Загрузка..." : NameComplex;
    }
}
