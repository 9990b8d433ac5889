using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections
{
    /// <summary>
    /// A query over one table, read asynchronously.
    /// </summary>
    internal interface IAsyncTableQuery<T> where T : new()
    {
        Task<int> CountAsync();
        Task<int> CountAsync(Expression<Func<T, bool>> predExpr);
        Task<int> DeleteAsync(Expression<Func<T, bool>> predExpr);
        Task<int> DeleteAsync();
        Task<T> ElementAtAsync(int index);
        Task<T> FirstAsync();
        Task<T> FirstAsync(Expression<Func<T, bool>> predExpr);
        Task<T> FirstOrDefaultAsync();
        Task<T> FirstOrDefaultAsync(Expression<Func<T, bool>> predExpr);
        IAsyncTableQuery<T> OrderBy<U>(Expression<Func<T, U>> orderExpr);
        IAsyncTableQuery<T> OrderByDescending<U>(Expression<Func<T, U>> orderExpr);
        IAsyncTableQuery<T> Skip(int n);
        IAsyncTableQuery<T> Take(int n);
        IAsyncTableQuery<T> ThenBy<U>(Expression<Func<T, U>> orderExpr);
        IAsyncTableQuery<T> ThenByDescending<U>(Expression<Func<T, U>> orderExpr);
        Task<T[]> ToArrayAsync();
        Task<List<T>> ToListAsync();
        IAsyncTableQuery<T> Where(Expression<Func<T, bool>> predExpr);
    }
}
