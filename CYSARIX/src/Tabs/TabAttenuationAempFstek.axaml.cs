/*
 * Avalonia user control whose content is defined in its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CYSARIX.Tabs;

public partial class TabAttenuationAempFstek : UserControl
{
    public TabAttenuationAempFstek()
    {
        // Builds the XAML content; named controls stay unset until this runs.
        InitializeComponent();
    }
}
