/*
 * Exposes sqlite-net's AsyncTableQuery<T> through the module's IAsyncTableQuery<T> interface by
 * forwarding each call to one wrapped query. Composing calls (Where, OrderBy, ThenBy, Skip, Take
 * and the descending variants) wrap the new query that sqlite-net returns in a fresh wrapper, so a
 * chain keeps the interface type. The Task-returning calls hand back the library's task unchanged,
 * and nothing runs against the database until one of them is awaited.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections
{
    internal class AsyncTableQueryWrapper<T> : IAsyncTableQuery<T> where T : new()
    {
        /// <summary>
        /// The query that every call forwards to. It is set once in the constructor and never
        /// replaced, so one wrapper always stands for one fixed query.
        /// </summary>
        private AsyncTableQuery<T> _source;

        public AsyncTableQueryWrapper(AsyncTableQuery<T> source)
        {
            _source = source;
        }

        public Task<int> CountAsync()
        {
            return _source.CountAsync();
        }

        public Task<int> CountAsync(Expression<Func<T, bool>> predExpr)
        {
            return _source.CountAsync(predExpr);
        }

        /// <summary>
        /// The returned number is the count of rows removed, as sqlite-net reports it. The
        /// parameterless overload below applies no predicate of its own, so it removes whatever the
        /// wrapped query selects.
        /// </summary>
        public Task<int> DeleteAsync(Expression<Func<T, bool>> predExpr)
        {
            return _source.DeleteAsync(predExpr);
        }

        public Task<int> DeleteAsync()
        {
            return _source.DeleteAsync();
        }

        public Task<T> ElementAtAsync(int index)
        {
            return _source.ElementAtAsync(index);
        }

        /// <summary>
        /// FirstAsync throws when no row matches. FirstOrDefaultAsync instead yields default(T),
        /// which is null for a class row type.
        /// </summary>
        public Task<T> FirstAsync()
        {
            return _source.FirstAsync();
        }

        public Task<T> FirstAsync(Expression<Func<T, bool>> predExpr)
        {
            return _source.FirstAsync(predExpr);
        }

        public Task<T> FirstOrDefaultAsync()
        {
            return _source.FirstOrDefaultAsync();
        }

        public Task<T> FirstOrDefaultAsync(Expression<Func<T, bool>> predExpr)
        {
            return _source.FirstOrDefaultAsync(predExpr);
        }

        /// <summary>
        /// Wrapping the result again keeps a chain such as Where, OrderBy, Take typed as
        /// IAsyncTableQuery&lt;T&gt;. ThenBy and ThenByDescending add secondary keys after an
        /// earlier OrderBy.
        /// </summary>
        public IAsyncTableQuery<T> OrderBy<U>(Expression<Func<T, U>> orderExpr)
        {
            return new AsyncTableQueryWrapper<T>(_source.OrderBy(orderExpr));
        }

        public IAsyncTableQuery<T> OrderByDescending<U>(Expression<Func<T, U>> orderExpr)
        {
            return new AsyncTableQueryWrapper<T>(_source.OrderByDescending(orderExpr));
        }

        public IAsyncTableQuery<T> Skip(int n)
        {
            return new AsyncTableQueryWrapper<T>(_source.Skip(n));
        }

        public IAsyncTableQuery<T> Take(int n)
        {
            return new AsyncTableQueryWrapper<T>(_source.Take(n));
        }

        public IAsyncTableQuery<T> ThenBy<U>(Expression<Func<T, U>> orderExpr)
        {
            return new AsyncTableQueryWrapper<T>(_source.ThenBy(orderExpr));
        }

        public IAsyncTableQuery<T> ThenByDescending<U>(Expression<Func<T, U>> orderExpr)
        {
            return new AsyncTableQueryWrapper<T>(_source.ThenByDescending(orderExpr));
        }

        public Task<T[]> ToArrayAsync()
        {
            return _source.ToArrayAsync();
        }

        public Task<List<T>> ToListAsync()
        {
            return _source.ToListAsync();
        }

        public IAsyncTableQuery<T> Where(Expression<Func<T, bool>> predExpr)
        {
            return new AsyncTableQueryWrapper<T>(_source.Where(predExpr));
        }
    }
}
