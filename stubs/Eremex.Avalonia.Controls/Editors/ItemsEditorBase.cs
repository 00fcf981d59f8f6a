// Stand-in for the Eremex Avalonia UI suite: what ComboBoxEditor and SegmentedEditor share: a list of
// items (ItemsSource), the chosen item (EditorValue and SelectedItem, both two-way and kept equal),
// and the text shown for an item (its DisplayMember property, formatted with DisplayFormatString).
using System;
using System.Collections;
using System.Globalization;
using Avalonia;
using Avalonia.Data;
using Eremex.AvaloniaUI.Controls.Common;

namespace Eremex.AvaloniaUI.Controls.Editors
{
    public abstract class ItemsEditorBase : HostControl
    {
        public static readonly StyledProperty<IEnumerable> ItemsSourceProperty =
            AvaloniaProperty.Register<ItemsEditorBase, IEnumerable>(nameof(ItemsSource));

        public static readonly StyledProperty<object> EditorValueProperty =
            AvaloniaProperty.Register<ItemsEditorBase, object>(nameof(EditorValue), defaultBindingMode: BindingMode.TwoWay);

        public static readonly StyledProperty<object> SelectedItemProperty =
            AvaloniaProperty.Register<ItemsEditorBase, object>(nameof(SelectedItem), defaultBindingMode: BindingMode.TwoWay);

        public static readonly StyledProperty<string> DisplayMemberProperty =
            AvaloniaProperty.Register<ItemsEditorBase, string>(nameof(DisplayMember));

        public static readonly StyledProperty<string> DisplayFormatStringProperty =
            AvaloniaProperty.Register<ItemsEditorBase, string>(nameof(DisplayFormatString));

        private bool _syncing;

        public IEnumerable ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>The chosen item (the item itself, e.g. a Tuple of the list).</summary>
        public object EditorValue
        {
            get => GetValue(EditorValueProperty);
            set => SetValue(EditorValueProperty, value);
        }

        /// <summary>The chosen item; always equal to EditorValue.</summary>
        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>Property path of the item shown as its text, e.g. "Item2".</summary>
        public string DisplayMember
        {
            get => GetValue(DisplayMemberProperty);
            set => SetValue(DisplayMemberProperty, value);
        }

        /// <summary>Composite format for the shown text, e.g. " {0}".</summary>
        public string DisplayFormatString
        {
            get => GetValue(DisplayFormatStringProperty);
            set => SetValue(DisplayFormatStringProperty, value);
        }

        /// <summary>Rebuild the shown items (list or display settings changed).</summary>
        protected abstract void OnItemsChanged();

        /// <summary>Show EditorValue as the chosen item.</summary>
        protected abstract void OnValueChanged();

        /// <summary>The user chose <paramref name="item"/>.</summary>
        protected void Commit(object item)
        {
            SetCurrentValue(EditorValueProperty, item);
            OnValueChanged();
        }

        /// <summary>The text shown for an item.</summary>
        protected string GetDisplayText(object item)
        {
            var value = GetMemberValue(item, DisplayMember);
            var format = DisplayFormatString;
            if (!string.IsNullOrEmpty(format))
            {
                try
                {
                    return string.Format(CultureInfo.CurrentCulture, format, value);
                }
                catch (FormatException)
                {
                    // Not a composite format: show the value as is.
                }
            }
            return Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == ItemsSourceProperty || change.Property == DisplayMemberProperty
                || change.Property == DisplayFormatStringProperty)
            {
                OnItemsChanged();
            }
            else if (change.Property == EditorValueProperty || change.Property == SelectedItemProperty)
            {
                if (!_syncing)
                {
                    _syncing = true;
                    try
                    {
                        var other = change.Property == EditorValueProperty ? SelectedItemProperty : EditorValueProperty;
                        SetCurrentValue(other, change.NewValue);
                    }
                    finally
                    {
                        _syncing = false;
                    }
                }
                OnValueChanged();
            }
        }

        private static object GetMemberValue(object item, string path)
        {
            if (item == null || string.IsNullOrEmpty(path))
                return item;
            var value = item;
            foreach (var name in path.Split('.'))
            {
                if (value == null)
                    return null;
                var property = value.GetType().GetProperty(name);
                if (property != null)
                {
                    value = property.GetValue(value);
                    continue;
                }
                var field = value.GetType().GetField(name);
                if (field == null)
                    return null;
                value = field.GetValue(value);
            }
            return value;
        }
    }
}
