// Stand-in for the Eremex Avalonia UI suite: Toolbar. In MainMenu mode it is an Avalonia Menu (items with
// sub-items open drop-downs); otherwise a row of buttons (check items are toggle buttons, drop-down items
// small menus). Items with Alignment Right go to the right end. Clicking an item runs its Command.
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Metadata;
using Eremex.AvaloniaUI.Controls.Common;

namespace Eremex.AvaloniaUI.Controls.Bars
{
    /// <summary>How a toolbar is drawn.</summary>
    public enum ToolbarDisplayMode
    {
        Default,
        MainMenu,
        StatusBar,
    }

    public class Toolbar : HostControl
    {
        public static readonly StyledProperty<string> ToolbarNameProperty =
            AvaloniaProperty.Register<Toolbar, string>(nameof(ToolbarName));

        public static readonly StyledProperty<ToolbarDisplayMode> DisplayModeProperty =
            AvaloniaProperty.Register<Toolbar, ToolbarDisplayMode>(nameof(DisplayMode));

        /// <summary>
        /// Rebuild never reads this property, so in this stub setting it to true draws no
        /// customization button, whereas the suite's own toolbar uses it to show one.
        /// </summary>
        public static readonly StyledProperty<bool> ShowCustomizationButtonProperty =
            AvaloniaProperty.Register<Toolbar, bool>(nameof(ShowCustomizationButton));

        private bool _dirty = true;
        private bool _attached;

        public Toolbar()
        {
            Items.CollectionChanged += (_, e) =>
            {
                ToolbarItem.SyncLogicalChildren(LogicalChildren, e);
                InvalidateItems();
            };
        }

        public string ToolbarName
        {
            get => GetValue(ToolbarNameProperty);
            set => SetValue(ToolbarNameProperty, value);
        }

        public ToolbarDisplayMode DisplayMode
        {
            get => GetValue(DisplayModeProperty);
            set => SetValue(DisplayModeProperty, value);
        }

        public bool ShowCustomizationButton
        {
            get => GetValue(ShowCustomizationButtonProperty);
            set => SetValue(ShowCustomizationButtonProperty, value);
        }

        [Content]
        public AvaloniaList<ToolbarItem> Items { get; } = new AvaloniaList<ToolbarItem>();

        /// <summary>Redraw the items (now if shown, else when shown).</summary>
        internal void InvalidateItems()
        {
            _dirty = true;
            if (_attached)
                Rebuild();
        }

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            _attached = true;
            if (_dirty)
                Rebuild();
        }

        protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnDetachedFromVisualTree(e);
            _attached = false;
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == DisplayModeProperty)
                InvalidateItems();
        }

        private void Rebuild()
        {
            _dirty = false;
            // Right-aligned items sit at the right end; the others fill the rest (tool bar buttons wrap
            // to a new line when the toolbar is too narrow).
            var mainMenu = DisplayMode == ToolbarDisplayMode.MainMenu;
            Panel left = mainMenu ? null : new WrapPanel();
            Panel right = mainMenu ? null : new StackPanel { Orientation = Orientation.Horizontal };
            Menu leftMenu = mainMenu ? new Menu() : null;
            Menu rightMenu = mainMenu ? new Menu() : null;
            foreach (var item in Items)
            {
                var atRight = item.Alignment == ToolbarItemAlignment.Right;
                if (mainMenu)
                {
                    (atRight ? rightMenu : leftMenu).Items.Add(CreateMenuItem(item, topLevel: true));
                }
                else if (item is ToolbarMenuItem)
                {
                    // A drop-down item in a tool bar is a one-item menu.
                    var menu = new Menu();
                    menu.Items.Add(CreateMenuItem(item, topLevel: true));
                    (atRight ? right : left).Children.Add(menu);
                }
                else
                {
                    (atRight ? right : left).Children.Add(CreateButton(item));
                }
            }
            Control rightPart = mainMenu ? rightMenu : right;
            DockPanel.SetDock(rightPart, Dock.Right);
            HostedChild = new DockPanel { Children = { rightPart, mainMenu ? leftMenu : left } };
        }

        private static MenuItem CreateMenuItem(ToolbarItem item, bool topLevel)
        {
            var menuItem = new MenuItem();
            var showGlyph = item.DisplayMode != ToolbarItemDisplayMode.Content;
            var showText = item.DisplayMode != ToolbarItemDisplayMode.Glyph;
            if (topLevel)
            {
                // A top-level menu item shows only its header: put the glyph into it.
                menuItem.Header = CreateContent(item, showGlyph, showText);
            }
            else
            {
                menuItem.Bind(HeaderedSelectingItemsControl.HeaderProperty, Bind(item, nameof(ToolbarItem.Header)));
                menuItem.Icon = CreateGlyph(item);
            }
            menuItem.Bind(InputElement.IsEnabledProperty, Bind(item, nameof(ToolbarItem.IsEnabled)));
            menuItem.Bind(Visual.IsVisibleProperty, Bind(item, nameof(ToolbarItem.IsVisible)));
            switch (item)
            {
                case ToolbarButtonItem button:
                    menuItem.Bind(MenuItem.CommandProperty, Bind(button, nameof(ToolbarButtonItem.Command)));
                    break;
                case ToolbarCheckItem check:
                    menuItem.ToggleType = MenuItemToggleType.CheckBox;
                    menuItem.Bind(MenuItem.IsCheckedProperty, Bind(check, nameof(ToolbarCheckItem.IsChecked), BindingMode.TwoWay));
                    break;
                case ToolbarMenuItem menu:
                    foreach (var child in menu.Items)
                        menuItem.Items.Add(CreateMenuItem(child, topLevel: false));
                    break;
            }
            return menuItem;
        }

        private static Control CreateButton(ToolbarItem item)
        {
            var showGlyph = item.DisplayMode != ToolbarItemDisplayMode.Content;
            var showText = item.DisplayMode != ToolbarItemDisplayMode.Glyph;
            Button button;
            if (item is ToolbarCheckItem check)
            {
                var toggle = new ToggleButton();
                toggle.Bind(ToggleButton.IsCheckedProperty, Bind(check, nameof(ToolbarCheckItem.IsChecked), BindingMode.TwoWay));
                button = toggle;
            }
            else
            {
                button = new Button();
                if (item is ToolbarButtonItem commandItem)
                    button.Bind(Button.CommandProperty, Bind(commandItem, nameof(ToolbarButtonItem.Command)));
            }
            button.Content = CreateContent(item, showGlyph, showText);
            button.Margin = new Thickness(1);
            button.Padding = new Thickness(6, 3);
            button.Bind(InputElement.IsEnabledProperty, Bind(item, nameof(ToolbarItem.IsEnabled)));
            button.Bind(Visual.IsVisibleProperty, Bind(item, nameof(ToolbarItem.IsVisible)));
            return button;
        }

        private static Control CreateContent(ToolbarItem item, bool showGlyph, bool showText)
        {
            var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
            if (showGlyph)
                content.Children.Add(CreateGlyph(item));
            if (showText)
            {
                var text = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
                text.Bind(TextBlock.TextProperty, Bind(item, nameof(ToolbarItem.Header)));
                content.Children.Add(text);
            }
            return content;
        }

        private static Image CreateGlyph(ToolbarItem item)
        {
            var image = new Image { Width = 16, Height = 16, VerticalAlignment = VerticalAlignment.Center };
            image.Bind(Image.SourceProperty, Bind(item, nameof(ToolbarItem.Glyph)));
            return image;
        }

        private static Binding Bind(ToolbarItem source, string path, BindingMode mode = BindingMode.OneWay)
            => new Binding(path) { Source = source, Mode = mode };
    }
}
