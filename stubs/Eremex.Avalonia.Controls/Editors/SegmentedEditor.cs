// Stand-in for the Eremex Avalonia UI suite: SegmentedEditor, a row of toggle buttons, one per item of
// ItemsSource; the pressed one is EditorValue / SelectedItem.
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

namespace Eremex.AvaloniaUI.Controls.Editors
{
    public class SegmentedEditor : ItemsEditorBase
    {
        private readonly UniformGrid _panel = new UniformGrid { Rows = 1 };
        private readonly List<(ToggleButton Button, object Item)> _buttons = new List<(ToggleButton, object)>();

        public SegmentedEditor()
        {
            HostedChild = _panel;
        }

        protected override void OnItemsChanged()
        {
            _panel.Children.Clear();
            _buttons.Clear();
            if (ItemsSource == null)
                return;
            foreach (var item in ItemsSource)
            {
                var button = new ToggleButton
                {
                    Content = new TextBlock { Text = GetDisplayText(item), TextTrimming = TextTrimming.CharacterEllipsis },
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(1, 0),
                };
                var chosen = item;
                button.Click += (_, _) => Commit(chosen);
                _buttons.Add((button, item));
                _panel.Children.Add(button);
            }
            OnValueChanged();
        }

        protected override void OnValueChanged()
        {
            foreach (var (button, item) in _buttons)
                button.IsChecked = Equals(item, EditorValue);
        }
    }
}
