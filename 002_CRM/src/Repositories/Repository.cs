/*
 * Generic async data access over one SQLite table, used with any entity type deriving from
 * BaseEntity. Reads and single-row writes catch every exception and return a fallback of 0, null,
 * false or default. As a result, callers cannot tell a failure from an empty result. The two batch
 * methods rethrow instead. Single-row saves choose between insert and update from Id, treating 0
 * as a new row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;

namespace CRM.Repositories
{
    /// <summary>
    /// sqlite-net's Table&lt;T&gt; needs the new() constraint so it can create instances when
    /// mapping rows.
    /// </summary>
    public class Repository<T> : IRepository<T> where T : BaseEntity, new()
    {
        /// <summary>
        /// Declared internal so other code in this assembly can reach the same connection.
        /// </summary>
        internal readonly SQLiteAsyncConnection context;

        public Repository(SQLiteAsyncConnection databaseContext)
        {
            context = databaseContext;
        }
        /// <summary>
        /// Id is the primary key, so this returns 1 or 0. A database error also gives 0.
        /// </summary>
        public async Task<int> FindCount(long id)
        {
            try
            {
                return await context.Table<T>().Where(x =>
                    x.Id == id).CountAsync();
            }
            catch (Exception) { return 0; }
        }
        public async Task<int> FindCount(Expression<Func<T, bool>> predicate)
        {
            try
            {
                return await context.Table<T>().Where(predicate).CountAsync();
            }
            catch (Exception) { return 0; }
        }
        /// <summary>
        /// Loads every match into a list and then takes the first one. The result is null when
        /// nothing matches or on error.
        /// </summary>
        public async Task<T> FindAsync(long id)
        {
            try
            {
                return (await context.Table<T>().Where(x =>
                    x.Id == id).ToListAsync()).FirstOrDefault();
            }
            catch (Exception) { return null; }
        }
        /// <summary>
        /// Example: a predicate matching three rows returns only the first of them, in the order
        /// the table returns them.
        /// </summary>
        public async Task<T> FindAsync(Expression<Func<T, bool>> predicate)
        {
            try
            {
                return (await context.Table<T>().Where(predicate).ToListAsync()).FirstOrDefault();
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Returns null rather than an empty sequence on error, so callers must check for null
        /// before enumerating.
        /// </summary>
        public async Task<IEnumerable<T>> GetAsync()
        {
            try
            {
                return await context.Table<T>().ToListAsync().ConfigureAwait(false);
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Unlike FindAsync, FirstOrDefaultAsync lets SQLite stop at the first match instead of
        /// materializing a list.
        /// </summary>
        public async Task<T> GetAsync(long id)
        {
            try
            {
                return await context.Table<T>().Where(x =>
                    x.Id == id).FirstOrDefaultAsync();
            }
            catch (Exception) { return null; }
        }

        public async Task<IEnumerable<T>> GetAsync(Expression<Func<T, bool>> predicate)
        {
            try
            {
                return await context.Table<T>().Where(predicate).ToListAsync();
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// An Id of 0 marks an unsaved row. InsertAsync writes it and sqlite-net stores the new
        /// auto-incremented key back into entity.Id. Any other Id updates the existing row.
        /// AddAsync and UpdateAsync follow the same logic.
        /// </summary>
        public async Task<bool> AddAsync(T entity)
        {
            try
            {
                if (entity.Id == 0)
                {
                    await context.InsertAsync(entity);
                }
                else
                {
                    await context.UpdateAsync(entity);
                }
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Same insert-or-update rule as AddAsync, so calling it on an entity with Id 0 inserts it.
        /// </summary>
        public async Task<bool> UpdateAsync(T entity)
        {
            try
            {
                if (entity.Id == 0)
                {
                    await context.InsertAsync(entity);
                }
                else
                {
                    await context.UpdateAsync(entity);
                }
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Fetches the row first. If no row has that id, or the lookup fails, the result is false.
        /// </summary>
        public async Task<bool> RemoveAsync(long id)
        {
            try
            {
                var entity = await GetAsync(id);
                if (entity != null)
                    return await RemoveAsync(entity);
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// A null entity returns false without touching the database.
        /// </summary>
        public async Task<bool> RemoveAsync(T entity)
        {
            try
            {
                if (entity != null)
                {
                    await context.DeleteAsync(entity);
                    return true;
                }
                return false;
            }
            catch (Exception) { return false; }
        }
        /// <summary>
        /// Deletes all the entities inside one transaction, so a failure partway rolls back all of
        /// them. The method returns true once the transaction completes, and exceptions propagate
        /// to the caller.
        /// </summary>
        public async Task<bool> RemoveAsync(IEnumerable<T> entities)
        {
            int effectedRecords = 0;
            try
            {
                effectedRecords = 0;
                await context.RunInTransactionAsync(con =>
                {
                    foreach (var entity in entities)
                        effectedRecords += con.Delete(entity);
                });
                return true;
            }
            catch (Exception) { throw; }
        }
        /// <summary>
        /// Applies updates and then inserts inside one transaction, skipping a null or empty
        /// collection. Example: with 3 updates and 2 inserts, either all 5 changes commit or none
        /// do. Exceptions reach the caller.
        /// </summary>
        public async Task<bool> UpdateOrInsertAsync(IEnumerable<T> updates, IEnumerable<T> inserts)
        {
            int effectedRecords = 0;
            try
            {
                effectedRecords = 0;
                await context.RunInTransactionAsync(con =>
                {
                    if (updates != null && updates.Count() > 0)
                        effectedRecords += con.UpdateAll(updates);
                    if (inserts != null && inserts.Count() > 0)
                        effectedRecords += con.InsertAll(inserts);
                });
                return true;
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Behaves the same as GetAsync with a predicate, including returning null on error.
        /// </summary>
        public async Task<IEnumerable<T>> QueryAsync(Expression<Func<T, bool>> predicate)
        {
            try
            {
                return await context.Table<T>().Where(predicate).ToListAsync();
            }
            catch (Exception) { return null; }
        }
        /// <summary>
        /// Runs raw SQL with positional ? parameters and maps result columns onto T by name. The
        /// result is null on error.
        /// </summary>
        public async Task<IEnumerable<T>> QueryAsync(string query, params object[] args)
        {
            try
            {
                return await context.QueryAsync<T>(query, args);
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Returns a deferred query that callers can chain further. Nothing runs until the query is
        /// awaited, so errors at that point are not caught here.
        /// </summary>
        public AsyncTableQuery<T> Query()
        {
            try
            {
                return context.Table<T>();
            }
            catch (Exception) { return null; }
        }
        /// <summary>
        /// On error this returns default(TResult), for example 0 for an int count, which callers
        /// cannot tell apart from a real zero.
        /// </summary>
        public async Task<TResult> ExecuteScalarAsync<TResult>(string query, params object[] args)
        {
            try
            {
                return await context.ExecuteScalarAsync<TResult>(query, args);
            }
            catch (Exception ex)
            {
                var msg = ex.Message;
                return default(TResult);
            }
        }
    }
}
