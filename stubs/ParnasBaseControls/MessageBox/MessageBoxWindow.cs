// Stand-in for the ParnasBaseControls library: modal message boxes (error, information,
// question) and a dialog hosting any control with OK / Cancel, returning what the user chose.
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;

namespace ParnasBaseControls.MessageBox;

/// <summary>Buttons of a message box. OKCancel is the older spelling of OkCancel.</summary>
public enum TypeButtonsMessageBox
{
    Ok,
    OkCancel,
    OKCancel = OkCancel,
    YesNo,
}

/// <summary>The button the user pressed; None when the window was closed otherwise.</summary>
public enum MessageBoxResult
{
    None,
    Ok,
    Cancel,
    Yes,
    No,
}

public static class MessageBoxWindow
{
    /// <summary>Shows an error with an OK button and waits until it is closed.</summary>
    public static async Task ShowError(string text)
    {
        await ShowAsync(() => CreateText(text), "Ошибка", TypeButtonsMessageBox.Ok, double.NaN, double.NaN, false);
    }

    /// <summary>Shows a message; true when the user pressed OK.</summary>
    public static async Task<bool> ShowInfo(string text, TypeButtonsMessageBox buttons = TypeButtonsMessageBox.Ok)
    {
        return IsPositive(await ShowAsync(() => CreateText(text), "Информация", buttons, double.NaN, double.NaN, false));
    }

    /// <summary>Asks a yes/no question; true when the user pressed "Да".</summary>
    public static async Task<bool> ShowQuestion(string text, string caption)
    {
        string title = string.IsNullOrEmpty(caption) ? "Вопрос" : caption;
        return IsPositive(await ShowAsync(() => CreateText(text), title, TypeButtonsMessageBox.YesNo, double.NaN, double.NaN, false));
    }

    /// <summary>
    /// Shows <paramref name="content"/> in a dialog with the given buttons; true when the user
    /// pressed OK. A NaN width or height sizes the window to its content in that direction. The
    /// control is released from the dialog when it closes, so it can be shown again.
    /// </summary>
    public static async Task<bool> ShowPanel(Control content, string title,
        TypeButtonsMessageBox buttons = TypeButtonsMessageBox.OkCancel,
        double width = double.NaN, double height = double.NaN, bool resizable = false)
    {
        return IsPositive(await ShowAsync(() => content, title, buttons, width, height, resizable));
    }

    private static bool IsPositive(MessageBoxResult result)
        => result == MessageBoxResult.Ok || result == MessageBoxResult.Yes;

    private static Control CreateText(string text) => new TextBlock
    {
        Text = text,
        TextWrapping = TextWrapping.Wrap,
        MaxWidth = 520,
        Margin = new Thickness(16, 16, 16, 8),
        VerticalAlignment = VerticalAlignment.Center,
    };

    /// <summary>Runs the dialog on the UI thread; the body is created there.</summary>
    private static Task<MessageBoxResult> ShowAsync(Func<Control> body, string title, TypeButtonsMessageBox buttons,
        double width, double height, bool resizable)
    {
        if (!Dispatcher.UIThread.CheckAccess())
            return Dispatcher.UIThread.InvokeAsync(() => ShowAsync(body, title, buttons, width, height, resizable));
        return ShowOnUIThreadAsync(body(), title, buttons, width, height, resizable);
    }

    private static async Task<MessageBoxResult> ShowOnUIThreadAsync(Control body, string title,
        TypeButtonsMessageBox buttons, double width, double height, bool resizable)
    {
        // A control still hosted by an earlier dialog is taken out of it first.
        if (body.Parent is Decorator oldHost)
            oldHost.Child = null;

        var result = MessageBoxResult.None;
        var window = new Window
        {
            Title = title ?? string.Empty,
            CanResize = resizable,
            ShowInTaskbar = false,
            MinWidth = 260,
            MinHeight = 120,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
        };
        if (!double.IsNaN(width)) window.Width = width;
        if (!double.IsNaN(height)) window.Height = height;
        window.SizeToContent = (double.IsNaN(width), double.IsNaN(height)) switch
        {
            (true, true) => SizeToContent.WidthAndHeight,
            (true, false) => SizeToContent.Width,
            (false, true) => SizeToContent.Height,
            _ => SizeToContent.Manual,
        };

        var buttonsPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Spacing = 6,
            Margin = new Thickness(8),
        };
        void AddButton(string text, MessageBoxResult value, bool isDefault, bool isCancel)
        {
            var button = new Button { Content = text, MinWidth = 80, IsDefault = isDefault, IsCancel = isCancel,
                HorizontalContentAlignment = HorizontalAlignment.Center };
            button.Click += (_, _) => { result = value; window.Close(); };
            buttonsPanel.Children.Add(button);
        }
        switch (buttons)
        {
            case TypeButtonsMessageBox.OkCancel:
                AddButton("OK", MessageBoxResult.Ok, true, false);
                AddButton("Отмена", MessageBoxResult.Cancel, false, true);
                break;
            case TypeButtonsMessageBox.YesNo:
                AddButton("Да", MessageBoxResult.Yes, true, false);
                AddButton("Нет", MessageBoxResult.No, false, true);
                break;
            default:
                AddButton("OK", MessageBoxResult.Ok, true, false);
                break;
        }

        var host = new Border { Child = body, Margin = new Thickness(4) };
        var root = new DockPanel();
        DockPanel.SetDock(buttonsPanel, Dock.Bottom);
        root.Children.Add(buttonsPanel);
        root.Children.Add(host);
        window.Content = root;

        var closed = new TaskCompletionSource<bool>();
        window.Closed += (_, _) =>
        {
            host.Child = null;
            closed.TrySetResult(true);
        };

        Window owner = FindOwner();
        if (owner != null)
        {
            await window.ShowDialog(owner);
        }
        else
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.Show();
        }
        await closed.Task;
        return result;
    }

    /// <summary>
    /// The window that owns a new dialog: the active window of the desktop lifetime, else its
    /// main window, else the last visible window; null when there is none.
    /// </summary>
    private static Window FindOwner()
    {
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return null;
        var visible = desktop.Windows.Where(w => w.IsVisible).ToList();
        return visible.FirstOrDefault(w => w.IsActive)
               ?? (desktop.MainWindow is { IsVisible: true } main ? main : null)
               ?? visible.LastOrDefault();
    }
}

/// <summary>Standard questions of the suite.</summary>
public static class BaseMessages
{
    /// <summary>Asks whether to switch the instrument off; true for "Да".</summary>
    public static Task<bool> ShowMessageShutdownAsync()
        => MessageBoxWindow.ShowQuestion("Выключить прибор?", "Выключение");
}
