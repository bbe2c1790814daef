/*
 * Disposing hands back a ReaderWriterLock held by the current thread, suiting a using block.
 */
using System.Threading;

namespace App.Geocoding {
  internal class LockReleaser : System.IDisposable {
    private ReaderWriterLock rwLock;
    internal LockReleaser( ReaderWriterLock lockToRelease) {
      rwLock = lockToRelease;
    }
    ~LockReleaser() {}
    public void Dispose() {
      // ReleaseLock drops every nested hold this thread has at once.
      rwLock.ReleaseLock();
      rwLock = null;
    }
  }
}
