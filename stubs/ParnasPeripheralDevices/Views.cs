// Stand-in for the ParnasPeripheralDevices library: the generator, switch and generator reference clock
// panels. No device is attached, so each panel says that none is connected.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace ParnasPeripheralDevices
{
    internal static class NoDeviceText
    {
        public static TextBlock Create(string text) => new TextBlock
        {
            Text = text,
            Margin = new Thickness(4),
            TextWrapping = TextWrapping.Wrap,
            Opacity = 0.7,
        };
    }

    /// <summary>HF generator panel; DataContext is a <see cref="ManagerGenerators"/>.</summary>
    public class GeneratorsView : UserControl
    {
        /// <summary>Whether the generator's settling delay row is shown (only exists with a generator).</summary>
        public static readonly StyledProperty<bool> IsVisibleDelayProperty =
            AvaloniaProperty.Register<GeneratorsView, bool>(nameof(IsVisibleDelay));

        public bool IsVisibleDelay
        {
            get => GetValue(IsVisibleDelayProperty);
            set => SetValue(IsVisibleDelayProperty, value);
        }

        public GeneratorsView()
        {
            Content = NoDeviceText.Create("Генератор ВЧ не подключен");
        }
    }

    /// <summary>Antenna switch panel; DataContext is a <see cref="ManagerSwitchesViewModel"/>.</summary>
    public class SwitchesView : UserControl
    {
        public SwitchesView()
        {
            var mode = NoDeviceText.Create("");
            mode.Bind(TextBlock.TextProperty, new Binding(nameof(ManagerSwitchesViewModel.SelectedModeControl))
            {
                StringFormat = "Режим управления: {0}",
            });
            var panel = new StackPanel { Orientation = Orientation.Vertical };
            panel.Children.Add(NoDeviceText.Create("Коммутатор не подключен"));
            panel.Children.Add(mode);
            Content = panel;
        }
    }

    /// <summary>Settings page for the HF generator reference clock; DataContext is a <see cref="ManagerGenerators"/>.</summary>
    public class SettingsRefClockGeneratorView : UserControl
    {
        public SettingsRefClockGeneratorView()
        {
            Content = NoDeviceText.Create("Генератор не подключен");
        }
    }
}
