/*
 * Scoped lock guard: the constructor takes a read or write lock on the given ReaderWriterLockSlim
 * and keeps the matching exit method, so Dispose, typically from a using block, releases the same
 * kind of lock.
 */
using System;
using System.Threading;

namespace Evtetix.Cvb.Utilities
{
  internal class ReaderWriterLocker : IDisposable
  {
    #region Construction

    public ReaderWriterLocker(ReaderWriterLockSlim rwLock, ReaderWriterLockMode mode)
    {
      switch (mode)
      {
        case ReaderWriterLockMode.Read:
          _release = rwLock.ExitReadLock;
          rwLock.EnterReadLock();
          break;
        case ReaderWriterLockMode.Write:
          _release = rwLock.ExitWriteLock;
          rwLock.EnterWriteLock();
          break;
        default:
          // Any other mode value throws before any lock is entered.
          throw new ArgumentException("Unknown lock mode", "mode");
      }
    }

    ~ReaderWriterLocker()
    {
      // dispose is missing due to the nature of this util
    }

    #endregion
    #region IDisposable

    public void Dispose()
    {
      _release();
      GC.SuppressFinalize(this);
    }

    #endregion
    #region Fields

    private readonly Action _release;

    #endregion
  }
}
