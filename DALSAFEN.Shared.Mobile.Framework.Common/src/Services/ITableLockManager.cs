/*
 * Locks a table by entity type asynchronously; unlocking is synchronous.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
    public interface ITableLockManager
    {
        Task LockTable<T>();

        void UnlockTable<T>();
    }
}
