// Stand-in for the Eremex Avalonia UI suite: base of the stand-in controls that show one child
// built in code (so they need no control template, only Avalonia's own controls).
using Avalonia;
using Avalonia.Controls;

namespace Eremex.AvaloniaUI.Controls.Common
{
    public abstract class HostControl : Control
    {
        private Control _hostedChild;

        /// <summary>The single visual and logical child that draws this control.</summary>
        protected Control HostedChild
        {
            get => _hostedChild;
            set
            {
                if (ReferenceEquals(_hostedChild, value))
                    return;
                if (_hostedChild != null)
                {
                    LogicalChildren.Remove(_hostedChild);
                    VisualChildren.Remove(_hostedChild);
                }
                _hostedChild = value;
                if (_hostedChild != null)
                {
                    LogicalChildren.Add(_hostedChild);
                    VisualChildren.Add(_hostedChild);
                }
                InvalidateMeasure();
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            if (_hostedChild == null)
                return default;
            _hostedChild.Measure(availableSize);
            return _hostedChild.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _hostedChild?.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
