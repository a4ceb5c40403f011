/*
 * Holds a write handle on the cancel tracker file from construction until disposal, and creates
 * the file if it is absent. MarkAlive overwrites the file's first byte with zero. Once the lock is
 * disposed or finalized the handle is released, and MarkAlive then does nothing.
 */
using System;
using System.IO;

namespace Routing
{
    public class InstanceLock : IDisposable
    {
        private bool Disposed;

        private FileStream CancelCheckFS;

        public InstanceLock()
        {
            CancelCheckFS = File.Open(AppPaths.CancelTracker, FileMode.OpenOrCreate, FileAccess.Write);
        }

        ~InstanceLock()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void MarkAlive()
        {
            if (CancelCheckFS == null) return;
            CancelCheckFS.Position = 0;
            CancelCheckFS.WriteByte(0);
        }

        private void Dispose(bool disposing)
        {
            // The Disposed flag makes a second Dispose or the finalizer harmless.
            if (Disposed)
                return;

            if (CancelCheckFS != null)
            {
                CancelCheckFS.Dispose();
                CancelCheckFS = null;
            }
            Disposed = true;
        }
    }
}
