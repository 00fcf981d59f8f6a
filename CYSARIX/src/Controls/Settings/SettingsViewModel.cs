using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;

namespace CYSARIX.Controls.Settings
{
  /// <summary>
  /// Страница панели настроек: заголовок и её представление.
  /// </summary>
  public partial class SettingsViewModel : ObservableObject
  {
    [ObservableProperty]
    private string header = "";

    [ObservableProperty]
    private Control view;
  }
}
