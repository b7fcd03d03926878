/*
 * Entity Framework context that exposes connections, locations and mobile device information as
 * table sets.
 */
using System.Data.Entity;

namespace VelsaRio.Model.Business
{
    public class ConnectionDatabaseContext : DbContext
    {
        public DbSet<Connection> Connections { get; set; }
        public DbSet<LocationInformation> Locations { get; set; }
        public DbSet<MobileDeviceInformation> MobileDeviceInformations { get; set; }
    }
}
