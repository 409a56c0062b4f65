/*
 * Opens one SQLite async connection for a given file path and creates any missing tables for the
 * six entity types. It then exposes a generic repository per entity, all sharing that connection.
 * Construction blocks until table creation finishes, and a failure there throws out of the
 * constructor with the exception message. CloseAsync closes the shared connection and reports
 * failure as false rather than throwing.
 */
using CRM.Repositories;
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using SQLite;
using Notification = CRM.Repositories.Notification;
using Preserve = Xamarin.Forms.Internals.PreserveAttribute;

namespace CRM.Services.Database
{
    [Preserve(AllMembers = true)]
    public class DatabaseContext
    {
        private readonly string databasePath;
        private readonly SQLiteAsyncConnection database;

        public Repository<Notification> Notifications { get; set; }
        public Repository<User> Users { get; set; }
        public Repository<Companion> Companions { get; set; }
        public Repository<Product> Products { get; set; }
        public Repository<GeoLocation> GeoLocations { get; set; } 
        public Repository<Order> Orders { get; set; }

        public DatabaseContext(string databasePath)
        {
            this.databasePath = databasePath;
            // The true flag makes sqlite-net store DateTime values as ticks.
            this.database = new SQLiteAsyncConnection(databasePath, true);

            // Runs before the repositories are built so every table exists before they first
            // query; it blocks on each creation in turn.
            EnsureUpdated();

            //Sets
            Notifications = new Repository<Notification>(database);
            Users = new Repository<User>(database);
            Companions = new Repository<Companion>(database);
            Products = new Repository<Product>(database);
            GeoLocations = new Repository<GeoLocation>(database);
            Orders = new Repository<Order>(database);
        }

        private bool EnsureUpdated()
        {
            string whoops = String.Empty;
            try
            {
                //Creates tables that don't exist yet.
                database.CreateTableAsync<Notification>().Wait();
                database.CreateTableAsync<User>().Wait();
                database.CreateTableAsync<Companion>().Wait();
                database.CreateTableAsync<Product>().Wait();
                database.CreateTableAsync<GeoLocation>().Wait();
                database.CreateTableAsync<Order>().Wait();
            }
            catch (Exception e)
            {
                whoops += String.Format("\r\nException: {0}", e.Message);
                // Only the message is carried into the new exception; the original exception and
                // its stack trace are not attached.
                throw new Exception(whoops);
            }
            return true;
        }

        public async Task<bool> CloseAsync()
        {
            try
            {
                await database.CloseAsync();
            }
            catch (Exception)
            {
                // Any error while closing is swallowed and reported as false.
                return false;
            }
            return true;
        }

        private class Tables
        {
            // ReSharper disable once InconsistentNaming
            public string name { get; set; }
        }
    }
}
