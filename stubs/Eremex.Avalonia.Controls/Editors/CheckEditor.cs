// Stand-in for the Eremex Avalonia UI suite: CheckEditor, a CheckBox whose EditorValue follows IsChecked
// (both bind two-way).
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;

namespace Eremex.AvaloniaUI.Controls.Editors
{
    public class CheckEditor : CheckBox
    {
        public static readonly StyledProperty<object> EditorValueProperty =
            AvaloniaProperty.Register<CheckEditor, object>(nameof(EditorValue), defaultBindingMode: BindingMode.TwoWay);

        private bool _syncing;

        /// <summary>The checked state as a value (bool, or null when undetermined).</summary>
        public object EditorValue
        {
            get => GetValue(EditorValueProperty);
            set => SetValue(EditorValueProperty, value);
        }

        protected override Type StyleKeyOverride => typeof(CheckBox);

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (_syncing)
                return;
            _syncing = true;
            try
            {
                if (change.Property == EditorValueProperty)
                    SetCurrentValue(IsCheckedProperty, ToBool(change.NewValue));
                else if (change.Property == IsCheckedProperty)
                    SetCurrentValue(EditorValueProperty, IsChecked);
            }
            finally
            {
                _syncing = false;
            }
        }

        private static bool? ToBool(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case bool b:
                    return b;
                case string s:
                    return bool.TryParse(s, out var parsed) ? parsed : null;
                default:
                    try { return Convert.ToBoolean(value); }
                    catch (Exception e) when (e is FormatException || e is InvalidCastException) { return null; }
            }
        }
    }
}
