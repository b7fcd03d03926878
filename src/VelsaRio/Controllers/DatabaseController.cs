/*
 * Singleton that persists Connection entities through an Entity Framework
 * ConnectionDatabaseContext, opening a new context for each call and disposing it before
 * returning.
 */
using System;
using System.Web;
using VelsaRio.Model.Business;

namespace VelsaRio.Controllers
{
    public class DatabaseController
    {
        // Singleton boilerplate
        private static readonly Lazy<DatabaseController> instance = new Lazy<DatabaseController>(() => new DatabaseController());
        public static DatabaseController Instance { get { return instance.Value; } }
        private DatabaseController()
        {

        }

        public void ReinitializeDatabase()
        {
            using (var context = new ConnectionDatabaseContext())
            {
                // Passing true forces the database initializer to run again even if it already ran
                // for this context type.
                context.Database.Initialize(true);
                context.SaveChanges();
            }
        }

        public Connection InitializeNewConnection()
        {
            using (var context = new ConnectionDatabaseContext())
            {
                Connection connection = new Connection();
                context.Connections.Add(connection);
                // After SaveChanges, store-generated keys are filled in on the entity, so the
                // caller receives them.
                context.SaveChanges();

                return connection;
            }
        }

        public void UpdateConnection(Connection connection)
        {
            using (var context = new ConnectionDatabaseContext())
            {
                context.Connections.Attach(connection);
                // Marking the entity Modified makes SaveChanges write all of its properties, not
                // only the changed ones.
                context.Entry(connection).State = System.Data.Entity.EntityState.Modified;
                context.SaveChanges();
            }
        }

        public Connection RetrieveConnection(int key)
        {
            using (var context = new ConnectionDatabaseContext())
            {
                // Find returns null when no row has this key.
                Connection connection = context.Connections.Find(key);
                return connection;
            }
        }
    }
}
