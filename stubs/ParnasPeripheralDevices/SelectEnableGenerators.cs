// Stand-in for the ParnasPeripheralDevices library: the panel, shown in a dialog before a run, where the
// user ticks the generators to use. A check box per entry; entries of absent generators are disabled.
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;

namespace ParnasPeripheralDevices
{
    public class SelectEnableGenerators : UserControl
    {
        public static readonly StyledProperty<ObservableCollection<GeneratorInfo>> GeneratorsInfoProperty =
            AvaloniaProperty.Register<SelectEnableGenerators, ObservableCollection<GeneratorInfo>>(nameof(GeneratorsInfo));

        public ObservableCollection<GeneratorInfo> GeneratorsInfo
        {
            get => GetValue(GeneratorsInfoProperty);
            set => SetValue(GeneratorsInfoProperty, value);
        }

        public SelectEnableGenerators()
        {
            var list = new ItemsControl
            {
                Margin = new Thickness(8),
                ItemTemplate = new FuncDataTemplate<GeneratorInfo>((info, _) =>
                {
                    var check = new CheckBox { Margin = new Thickness(2) };
                    check.Bind(ContentControl.ContentProperty, new Binding(nameof(GeneratorInfo.Name)));
                    check.Bind(ToggleButton.IsCheckedProperty, new Binding(nameof(GeneratorInfo.IsSelected)) { Mode = BindingMode.TwoWay });
                    check.Bind(IsEnabledProperty, new Binding(nameof(GeneratorInfo.IsEnabled)));
                    return check;
                }),
            };
            list.Bind(ItemsControl.ItemsSourceProperty, this.GetObservable(GeneratorsInfoProperty));

            var note = new TextBlock
            {
                Margin = new Thickness(8, 0, 8, 8),
                Text = "Неподключенные генераторы выбрать нельзя.",
                TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            };

            var panel = new StackPanel { Orientation = Orientation.Vertical };
            panel.Children.Add(list);
            panel.Children.Add(note);
            Content = panel;
        }
    }
}
