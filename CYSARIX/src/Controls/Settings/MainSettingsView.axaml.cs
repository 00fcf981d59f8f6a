/*
 * Avalonia user control whose two styled properties, the collection of settings pages and the
 * selected page, are the only state, so its markup can bind to both. It has no logic of its own:
 * the pages and the selection come in through bindings set by whoever hosts it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using System.Collections.ObjectModel;

namespace CYSARIX.Controls.Settings
{
  /// <summary>
  /// Панель настроек: слева список страниц, справа выбранная страница.
  /// </summary>
  public partial class MainSettingsView : UserControl
  {
    public static readonly StyledProperty<ObservableCollection<SettingsViewModel>> AllSettingsProperty =
      AvaloniaProperty.Register<MainSettingsView, ObservableCollection<SettingsViewModel>>(nameof(AllSettings));

    /// <summary>
    /// This property binds two-way by default, so a page chosen inside the view is written back to
    /// the bound source without the binding naming a mode.
    /// </summary>
    public static readonly StyledProperty<SettingsViewModel> SelectedSettingProperty =
      AvaloniaProperty.Register<MainSettingsView, SettingsViewModel>(nameof(SelectedSetting), defaultBindingMode: BindingMode.TwoWay);

    public ObservableCollection<SettingsViewModel> AllSettings
    {
      get => GetValue(AllSettingsProperty);
      set => SetValue(AllSettingsProperty, value);
    }

    public SettingsViewModel SelectedSetting
    {
      get => GetValue(SelectedSettingProperty);
      set => SetValue(SelectedSettingProperty, value);
    }

    public MainSettingsView()
    {
      InitializeComponent();
    }
  }
}
