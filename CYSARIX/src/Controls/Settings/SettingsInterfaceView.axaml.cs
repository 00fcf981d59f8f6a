/*
 * Settings page that keeps the interface scale in a two-way styled property and stores it under
 * the "interface" section of the main configuration. SetConfig must run first to attach that
 * section. Until then, scale changes stay in memory only. After it, every change is written back
 * as invariant-culture text.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using ParnasBaseControls;
using System;
using System.Globalization;

namespace CYSARIX.Controls.Settings
{
  /// <summary>
  /// Страница "Интерфейс": масштаб интерфейса, хранится в конфигурации.
  /// </summary>
  public partial class SettingsInterfaceView : UserControl
  {
    public static readonly StyledProperty<double> ScaleProperty =
      AvaloniaProperty.Register<SettingsInterfaceView, double>(nameof(Scale), 1, defaultBindingMode: BindingMode.TwoWay);

    public double Scale
    {
      get => GetValue(ScaleProperty);
      set => SetValue(ScaleProperty, value);
    }

    private SectionMainConfig section;
    private const string ScaleKey = "scale";

    public SettingsInterfaceView()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Применяет сохранённый масштаб и далее сохраняет каждое его изменение.
    /// </summary>
    public void SetConfig(MainConfig config)
    {
      // The section is assigned before Scale is set, so the change raised by the next line already
      // finds it and writes the same value back.
      section = new SectionMainConfig("interface", config);
      // A missing, unparseable or non-positive stored value leaves Scale as it is (default 1). For
      // example, "1.25" gives 1.25, while "0" or "abc" are skipped.
      if (double.TryParse(section.GetValue(ScaleKey), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) && value > 0)
        Scale = value;
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
      base.OnPropertyChanged(change);
      // While SetConfig has not yet run, section is null, and the null-conditional call drops the
      // write. Invariant culture keeps a dot separator, so the TryParse in SetConfig reads the
      // text back in any locale.
      if (change.Property == ScaleProperty)
        section?.SetValue(ScaleKey, Scale.ToString(CultureInfo.InvariantCulture));
    }
  }
}
