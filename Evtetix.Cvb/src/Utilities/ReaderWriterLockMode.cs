namespace Evtetix.Cvb.Utilities
{
  /// <summary>
  /// Kind of lock a <see cref="ReaderWriterLocker"/> enters.
  /// </summary>
  internal enum ReaderWriterLockMode
  {
    Read,
    Write,
  }
}
