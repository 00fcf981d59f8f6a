// Stand-in for the Eremex Avalonia UI suite: SpinEditorProperties, the settings object that tells a table
// column to edit its cells with a spin editor. Callers only create it and hand it on.
namespace Eremex.AvaloniaUI.Controls.Editors
{
    public class SpinEditorProperties
    {
    }
}
