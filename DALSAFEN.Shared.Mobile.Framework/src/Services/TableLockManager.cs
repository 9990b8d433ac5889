/*
 * Gives each type T its own async mutex, a SemaphoreSlim with count 1, kept in a static dictionary
 * shared by all instances. LockTable returns the wait on that semaphore and UnlockTable releases
 * it, so callers must await a lock and later call the matching unlock. Dictionary lookups and
 * insertions are guarded by a monitor, and any exception is logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Shared.Mobile.Framework.Services
{
    public class TableLockManager
    {
        static readonly Dictionary<Type, SemaphoreSlim> _tableLocks
            = new Dictionary<Type, SemaphoreSlim>();

        static object _threadLock = new object();
        object ThreadLock
        {
            get
            {
                if (_threadLock == null)
                {
                    _threadLock = new object();
                }
                return _threadLock;
            }
        }

        public Task LockTable<T>()
        {
            var t = typeof(T);

            try
            {
                SemaphoreSlim semaphore;
                // Creating the semaphore under the monitor ensures concurrent first callers for a
                // type end up sharing one semaphore.
                lock(ThreadLock)
                {
                    if(!_tableLocks.TryGetValue(t, out semaphore))
                    {
                        semaphore = new SemaphoreSlim(1,1);
                        _tableLocks[t] = semaphore;
                    }
                }

                // The semaphore is looked up under the lock; entries are never removed.
                return semaphore.WaitAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            // This is reached only when the lookup throws; the caller then continues after 10 ms
            // without holding the semaphore.
            return Task.Delay(10);
        }

        public void UnlockTable<T>()
        {
            var t = typeof(T);

            try
            {
                SemaphoreSlim semaphore;
                lock(ThreadLock)
                {
                    if(!_tableLocks.TryGetValue(t, out semaphore))
                    {
                        // Unlocking a type that was never locked creates a semaphore already at
                        // its maximum of 1.
                        semaphore = new SemaphoreSlim(1,1);
                        _tableLocks[t] = semaphore;
                    }
                }

                // Releasing a semaphore already at 1, as after a double unlock, throws
                // SemaphoreFullException, which the catch logs.
                semaphore.Release();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
    }
}
