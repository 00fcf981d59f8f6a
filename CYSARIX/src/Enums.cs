namespace CYSARIX
{
  /// <summary>
  /// Методики, которые разрешает ключ (или демо режим); каждой соответствует группа меню.
  /// </summary>
  public enum TypeMethodHF
  {
    VCHO_FSTEK,
    VCHN_FSTEK,
    VCHP_FSTEK,
    AEMP_FSTEK,
    PEMIN_FSTEK,
    VCHO_FSB,
    VCHN_FSB,
  }

  /// <summary>
  /// Семейство комплекса: определяет, какие устройства отслеживаются.
  /// </summary>
  public enum TypeCysaRix
  {
    CysaRix,
    Parnas_EHO_12E,
    Parnas_Unknown,
    Parnas_Pemin,
  }

  /// <summary>
  /// Регулятор, чья таблица шагов используется по умолчанию.
  /// </summary>
  public enum TypeNMD
  {
    FSB,
    FSTEK,
  }

  /// <summary>
  /// Компонента поля АЭМП: задаёт диапазон, антенну и единицы измерения.
  /// </summary>
  public enum TypeMeasureAEMP
  {
    ElectricalComponentHF,
    MagneticalComponentHF,
    ElectricalSignal,
  }

  /// <summary>
  /// Список тестовых частот НЧ: октавные доли или пользовательский.
  /// </summary>
  public enum TypeListFreuencyLF
  {
    Octave_1_1,
    Octave_1_3,
    Octave_1_6,
    Octave_1_12,
    Octave_1_24,
    Custom,
  }
}
