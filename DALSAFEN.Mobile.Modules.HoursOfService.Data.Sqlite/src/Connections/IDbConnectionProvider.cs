using System.Threading.Tasks;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections
{
    internal interface IDbConnectionProvider
    {
        Task<IDbConnection> GetConnectionAsync();
        /// <summary>
        /// Callers pair LockTable and UnlockTable for the same entity type around a write.
        /// </summary>
        Task LockTable<T>();
        void UnlockTable<T>();
    }
}
