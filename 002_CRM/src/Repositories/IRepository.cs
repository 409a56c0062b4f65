using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;

namespace CRM.Repositories
{
    /// <summary>
    /// T needs new() because SQLite-net's AsyncTableQuery&lt;T&gt; requires a parameterless
    /// constructor. Ids are long throughout.
    /// </summary>
    public interface IRepository<T> where T : BaseEntity, new()
    {
        Task<int> FindCount(long id);
        Task<int> FindCount(Expression<Func<T, bool>> predicate);
        Task<T> FindAsync(long id);
        Task<T> FindAsync(Expression<Func<T, bool>> predicate);
        Task<IEnumerable<T>> GetAsync();
        Task<T> GetAsync(long id);
        Task<IEnumerable<T>> GetAsync(Expression<Func<T, bool>> predicate);
        Task<bool> AddAsync(T entity);
        Task<bool> UpdateAsync(T entity);
        Task<bool> RemoveAsync(long id);
        Task<bool> RemoveAsync(T entity);
        Task<bool> RemoveAsync(IEnumerable<T> entities);
        /// <summary>
        /// Both sets go in one call; each returns a success flag rather than a count.
        /// </summary>
        Task<bool> UpdateOrInsertAsync(IEnumerable<T> updates, IEnumerable<T> inserts);
        Task<IEnumerable<T>> QueryAsync(Expression<Func<T, bool>> predicate);
        Task<IEnumerable<T>> QueryAsync(string query, params object[] args);
        AsyncTableQuery<T> Query();
        Task<TResult> ExecuteScalarAsync<TResult>(string query, params object[] args);
    }
}
