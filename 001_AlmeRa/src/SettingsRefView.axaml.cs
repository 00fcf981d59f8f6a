using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using PelvizaBaseControls;
using System.Diagnostics.CodeAnalysis;

namespace AlmeRa
{
    public class SettingsRefView : UserControl
    {
        public SettingsRefView()
        {
            InitializeComponent();
        }

        [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.1.0")]
        [ExcludeFromCodeCoverage]
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }
        }

        public static readonly StyledProperty<double> WidthLabelProperty =
            AvaloniaProperty.Register<AmplitudeView, double>(nameof(WidthLabel), 65);

        public double WidthLabel
        {
            get => GetValue(WidthLabelProperty);
            set => SetValue(WidthLabelProperty, value);
        }
    }
}
