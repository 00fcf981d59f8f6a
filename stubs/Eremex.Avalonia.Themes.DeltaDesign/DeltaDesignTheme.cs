// Stand-in for the Eremex Avalonia UI suite: DeltaDesignTheme, the suite's theme, here Avalonia's Fluent
// theme with the DataGrid's Fluent styles, plus the few theme brushes the views name.
// The app places one in Application.Styles and one in many windows and user controls: an instance made
// while the Application's styles already hold the Fluent theme only carries the brushes, so nesting it
// costs next to nothing; any other instance (the Application's own) loads the Fluent styles.
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;

namespace Eremex.AvaloniaUI.Themes.DeltaDesign
{
    public class DeltaDesignTheme : Styles
    {
        private static readonly Uri s_baseUri = new Uri("avares://Eremex.Avalonia.Themes.DeltaDesign/");
        private static readonly Uri s_dataGridFluent = new Uri("avares://Avalonia.Controls.DataGrid/Themes/Fluent.xaml");

        public DeltaDesignTheme()
        {
            Resources.ThemeDictionaries[ThemeVariant.Light] = ThemeBrushes(0xFFFFFFFF, 0xFFF3F3F3, 0x1F000000);
            Resources.ThemeDictionaries[ThemeVariant.Dark] = ThemeBrushes(0xFF1F1F1F, 0xFF2B2B2B, 0x33FFFFFF);
            if (!ApplicationHasFluent())
            {
                HasLoadedStyles = true;
                Add(new FluentTheme());
                Add(new StyleInclude(s_baseUri) { Source = s_dataGridFluent });
            }
        }

        /// <summary>True when this instance carries the Fluent styles.</summary>
        public bool HasLoadedStyles { get; private set; }

        private static bool ApplicationHasFluent()
        {
            var app = Application.Current;
            return app != null && HasFluent(app.Styles);
        }

        private static bool HasFluent(Styles styles)
        {
            foreach (var style in styles)
            {
                if (style is FluentTheme)
                    return true;
                if (style is Styles nested && HasFluent(nested))
                    return true;
            }
            return false;
        }

        private static ResourceDictionary ThemeBrushes(uint primary, uint secondary, uint outline)
        {
            return new ResourceDictionary
            {
                ["Fill/Neutral/Primary/Enabled"] = new ImmutableSolidColorBrush(Color.FromUInt32(primary)),
                ["Fill/Neutral/Secondary/Enabled"] = new ImmutableSolidColorBrush(Color.FromUInt32(secondary)),
                ["Outline/Neutral/Transparent/Medium"] = new ImmutableSolidColorBrush(Color.FromUInt32(outline)),
            };
        }
    }
}
