// Stand-in for the Eremex Avalonia UI suite: ComboBoxEditor, a drop-down list (an Avalonia ComboBox)
// choosing one item of ItemsSource into EditorValue / SelectedItem.
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;

namespace Eremex.AvaloniaUI.Controls.Editors
{
    public class ComboBoxEditor : ItemsEditorBase
    {
        private readonly ComboBox _comboBox;
        private bool _updating;

        public ComboBoxEditor()
        {
            _comboBox = new ComboBox
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                ItemTemplate = new FuncDataTemplate<object>((item, _) => new TextBlock
                {
                    Text = GetDisplayText(item),
                    TextTrimming = TextTrimming.CharacterEllipsis,
                }),
            };
            _comboBox.SelectionChanged += (_, _) =>
            {
                // An item the list does not hold shows as no selection; never write that back.
                if (!_updating && _comboBox.SelectedItem != null)
                    Commit(_comboBox.SelectedItem);
            };
            HostedChild = _comboBox;
        }

        protected override void OnItemsChanged()
        {
            _updating = true;
            try
            {
                _comboBox.ItemsSource = null;
                _comboBox.ItemsSource = ItemsSource;
                _comboBox.SelectedItem = EditorValue;
            }
            finally
            {
                _updating = false;
            }
        }

        protected override void OnValueChanged()
        {
            _updating = true;
            try
            {
                _comboBox.SelectedItem = EditorValue;
            }
            finally
            {
                _updating = false;
            }
        }
    }
}
