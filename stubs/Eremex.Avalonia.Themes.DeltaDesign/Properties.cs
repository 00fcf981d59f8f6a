// Stand-in for the Eremex Avalonia UI suite: XAML namespace mapping of the suite's xmlns URL.
using Avalonia.Metadata;

[assembly: XmlnsDefinition("http://schemas.eremexcontrols.net/avalonia/2024/xaml/presentation", "Eremex.AvaloniaUI.Themes.DeltaDesign")]
