// Stand-in for the Eremex Avalonia UI suite: the items of a Toolbar. They only hold what the views set
// and bind; the Toolbar draws them (as menu items or as buttons) and runs their commands.
using System.Collections.Specialized;
using System.Windows.Input;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Data;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Metadata;

namespace Eremex.AvaloniaUI.Controls.Bars
{
    /// <summary>How a toolbar item shows itself.</summary>
    public enum ToolbarItemDisplayMode
    {
        Default,
        Content,
        Glyph,
        ContentAndGlyph,
    }

    /// <summary>Which end of the toolbar an item goes to.</summary>
    public enum ToolbarItemAlignment
    {
        Default,
        Left,
        Right,
    }

    public abstract class ToolbarItem : StyledElement
    {
        public static readonly StyledProperty<object> HeaderProperty =
            AvaloniaProperty.Register<ToolbarItem, object>(nameof(Header));

        public static readonly StyledProperty<IImage> GlyphProperty =
            AvaloniaProperty.Register<ToolbarItem, IImage>(nameof(Glyph));

        public static readonly StyledProperty<bool> IsEnabledProperty =
            AvaloniaProperty.Register<ToolbarItem, bool>(nameof(IsEnabled), true);

        public static readonly StyledProperty<bool> IsVisibleProperty =
            AvaloniaProperty.Register<ToolbarItem, bool>(nameof(IsVisible), true);

        public static readonly StyledProperty<ToolbarItemDisplayMode> DisplayModeProperty =
            AvaloniaProperty.Register<ToolbarItem, ToolbarItemDisplayMode>(nameof(DisplayMode));

        public static readonly StyledProperty<ToolbarItemAlignment> AlignmentProperty =
            AvaloniaProperty.Register<ToolbarItem, ToolbarItemAlignment>(nameof(Alignment));

        public static readonly StyledProperty<string> CategoryProperty =
            AvaloniaProperty.Register<ToolbarItem, string>(nameof(Category));

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public IImage Glyph
        {
            get => GetValue(GlyphProperty);
            set => SetValue(GlyphProperty, value);
        }

        public bool IsEnabled
        {
            get => GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        public bool IsVisible
        {
            get => GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public ToolbarItemDisplayMode DisplayMode
        {
            get => GetValue(DisplayModeProperty);
            set => SetValue(DisplayModeProperty, value);
        }

        public ToolbarItemAlignment Alignment
        {
            get => GetValue(AlignmentProperty);
            set => SetValue(AlignmentProperty, value);
        }

        public string Category
        {
            get => GetValue(CategoryProperty);
            set => SetValue(CategoryProperty, value);
        }

        /// <summary>Adds/removes items as logical children, so their bindings see the toolbar's DataContext.</summary>
        internal static void SyncLogicalChildren(IAvaloniaList<ILogical> logicalChildren, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (ToolbarItem item in e.OldItems)
                    logicalChildren.Remove(item);
            if (e.NewItems != null)
                foreach (ToolbarItem item in e.NewItems)
                    logicalChildren.Add(item);
        }
    }

    public class ToolbarButtonItem : ToolbarItem
    {
        public static readonly StyledProperty<ICommand> CommandProperty =
            AvaloniaProperty.Register<ToolbarButtonItem, ICommand>(nameof(Command));

        /// <summary>Run when the user clicks the item.</summary>
        public ICommand Command
        {
            get => GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }
    }

    public class ToolbarCheckItem : ToolbarItem
    {
        public static readonly StyledProperty<bool> IsCheckedProperty =
            AvaloniaProperty.Register<ToolbarCheckItem, bool>(nameof(IsChecked), defaultBindingMode: BindingMode.TwoWay);

        public bool IsChecked
        {
            get => GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }
    }

    /// <summary>An item that opens a sub-menu of the items it holds.</summary>
    public class ToolbarMenuItem : ToolbarItem
    {
        public ToolbarMenuItem()
        {
            Items.CollectionChanged += (_, e) =>
            {
                SyncLogicalChildren(LogicalChildren, e);
                this.FindLogicalAncestorOfType<Toolbar>()?.InvalidateItems();
            };
        }

        [Content]
        public AvaloniaList<ToolbarItem> Items { get; } = new AvaloniaList<ToolbarItem>();
    }
}
