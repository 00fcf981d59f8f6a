namespace CYSARIX.Services.ExportImport
{
  public static class ExtensionsAnalyzer
  {
    /// <summary>
    /// Множитель перевода МГц в Гц.
    /// </summary>
    public const double MHzToHz = 1e6;
  }
}
