// Stand-in for the Eremex Avalonia UI suite: its icon set. Every icon is a blank (transparent 16x16)
// placeholder image, usable as a toolbar Glyph and as Image.Source.
using Avalonia;
using Avalonia.Media;

namespace Eremex.AvaloniaUI.Icons
{
    internal static class BlankIcon
    {
        public static IImage Create() => new DrawingImage(new GeometryDrawing
        {
            Geometry = new RectangleGeometry(new Rect(0, 0, 16, 16)),
            Brush = Brushes.Transparent,
        });
    }

    public static class Basic
    {
        public static IImage Cancel { get; } = BlankIcon.Create();
        public static IImage Doc { get; } = BlankIcon.Create();
        public static IImage Flag { get; } = BlankIcon.Create();
        public static IImage Folder_Open { get; } = BlankIcon.Create();
        public static IImage Save { get; } = BlankIcon.Create();
        public static IImage Search { get; } = BlankIcon.Create();
        public static IImage Settings { get; } = BlankIcon.Create();
        public static IImage Table { get; } = BlankIcon.Create();
        public static IImage Table_Check { get; } = BlankIcon.Create();
        public static IImage Table_Clear { get; } = BlankIcon.Create();
        public static IImage Text_Search { get; } = BlankIcon.Create();
    }

    public static class Graphics
    {
        public static IImage All_Cursors { get; } = BlankIcon.Create();
        public static IImage List { get; } = BlankIcon.Create();
        public static IImage Peak { get; } = BlankIcon.Create();
    }

    public static class Dimensional_lines
    {
        public static IImage Ruler { get; } = BlankIcon.Create();
    }
}
