namespace Evtetix.Cvb.WebStreaming
{
  /// <summary>
  /// Kind of converter the native library creates; passed to it as a plain number.
  /// </summary>
  internal enum ConverterType
  {
    Raw = 0,
    Rgba = 1,
    Jpeg = 2,
  }
}
