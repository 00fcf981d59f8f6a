// Stand-in for the Eremex Avalonia UI suite: SpinEditor, a NumericUpDown whose EditorValue (two-way)
// follows Value; the value is written back in the type it came in (double, int, ...).
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;

namespace Eremex.AvaloniaUI.Controls.Editors
{
    public class SpinEditor : NumericUpDown
    {
        public static readonly StyledProperty<object> EditorValueProperty =
            AvaloniaProperty.Register<SpinEditor, object>(nameof(EditorValue), defaultBindingMode: BindingMode.TwoWay);

        public static readonly StyledProperty<bool> ShowEditorButtonsProperty =
            AvaloniaProperty.Register<SpinEditor, bool>(nameof(ShowEditorButtons), true);

        private bool _syncing;
        private Type _valueType = typeof(double);

        public object EditorValue
        {
            get => GetValue(EditorValueProperty);
            set => SetValue(EditorValueProperty, value);
        }

        /// <summary>Shows or hides the up/down buttons.</summary>
        public bool ShowEditorButtons
        {
            get => GetValue(ShowEditorButtonsProperty);
            set => SetValue(ShowEditorButtonsProperty, value);
        }

        protected override Type StyleKeyOverride => typeof(NumericUpDown);

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == ShowEditorButtonsProperty)
            {
                ShowButtonSpinner = ShowEditorButtons;
                return;
            }
            if (_syncing)
                return;
            _syncing = true;
            try
            {
                if (change.Property == EditorValueProperty)
                {
                    var value = change.NewValue;
                    if (value != null && value is not DBNull)
                        _valueType = value.GetType();
                    SetCurrentValue(ValueProperty, ToDecimal(value));
                }
                else if (change.Property == ValueProperty)
                {
                    SetCurrentValue(EditorValueProperty, FromDecimal(Value));
                }
            }
            finally
            {
                _syncing = false;
            }
        }

        private static decimal? ToDecimal(object value)
        {
            if (value == null || value is DBNull)
                return null;
            try
            {
                var d = Convert.ToDouble(value, CultureInfo.CurrentCulture);
                if (double.IsNaN(d) || double.IsInfinity(d))
                    return null;
                return Convert.ToDecimal(value, CultureInfo.CurrentCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return null;
            }
        }

        private object FromDecimal(decimal? value)
        {
            if (value == null)
                return null;
            var type = Nullable.GetUnderlyingType(_valueType) ?? _valueType;
            try
            {
                return type == typeof(string) ? value.Value.ToString(CultureInfo.CurrentCulture)
                     : Convert.ChangeType(value.Value, type, CultureInfo.CurrentCulture);
            }
            catch (Exception e) when (e is InvalidCastException || e is OverflowException || e is FormatException)
            {
                return (double)value.Value;
            }
        }
    }
}
