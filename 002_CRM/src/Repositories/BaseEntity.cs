/*
 * Base row type that gives each table type deriving from it an auto-incremented long primary key.
 */
using SQLite;

namespace CRM.Repositories
{
    public class BaseEntity
    {
        /// <summary>
        /// Id stays 0 until the row is inserted, and Repository relies on that to choose insert
        /// over update.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }
    }
}
