/*
 * Defines the entities and the ObjectContext used by the data tests. ShopEntity gives every entity
 * the state members IEntity asks for, and Patron also exposes Name as IPatron.Title for the mapped
 * repository tests. ShopContext builds an EF connection string from the model files beside the
 * test assembly and a TdsServer that is started once per process and shared by every catalog.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects;
using System.IO;
using ProjectBase.Data.EntityFramework;
using SqlServer;

namespace Tests.Data
{
    public abstract class ShopEntity : IEntity
    {
        public EEntityState EntityState { get; set; }
        /// <summary>
        /// Only ChangeCacheState can change this value, because the setter is private.
        /// </summary>
        public EEntityCacheState CacheState { get; private set; }
        public void ChangeCacheState(EEntityCacheState state) { CacheState = state; }
    }

    public interface IPatron : IEntity
    {
        string Title { get; }
        ICollection<Booking> Bookings { get; }
    }

    public class Patron : ShopEntity, IPatron
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
        public DateTime Joined { get; set; }
        public double Rating { get; set; }
        public decimal Credit { get; set; }
        public long Visits { get; set; }
        public ICollection<Booking> Bookings { get; set; }
        /// <summary>
        /// An explicit, read-only alias of Name that is visible only through IPatron.
        /// </summary>
        string IPatron.Title { get { return Name; } }
    }

    public class Booking : ShopEntity
    {
        public int Id { get; set; }
        public int PatronId { get; set; }
        public string Title { get; set; }
        public Patron Patron { get; set; }
    }

    // The EF4 context over the shop model, connected to the SQL Server stand-in (catalog per test).
    public class ShopContext : ObjectContext
    {
        /// <summary>
        /// Shared by every ShopContext. It is created under a lock on first use, so concurrent
        /// first connections start only one server.
        /// </summary>
        static TdsServer server;
        /// <summary>
        /// Used by the parameterless constructor. It is public and mutable, so changing it
        /// redirects every later context built that way.
        /// </summary>
        public static string Catalog = "shop";

        public ShopContext() : this(Catalog) { }

        public ShopContext(string catalog) : base(ConnectionString(catalog), "ShopContainer") { }

        public static string ConnectionString(string catalog)
        {
            EntityResources.EntityResources.Register();
            // The csdl, ssdl and msl files are read from a Data folder next to the test assembly's
            // location.
            var dir = Path.GetDirectoryName(new Uri(typeof(ShopContext).Assembly.CodeBase).LocalPath) + "/Data/";
            lock (typeof(ShopContext))
                if (server == null)
                {
                    server = new TdsServer(Path.GetTempPath());
                    server.Start(0);
                }
            // The catalog goes into Initial Catalog, and the server's Port is read only after
            // Start.
            return string.Format("metadata={0}Shop.csdl|{0}Shop.ssdl|{0}Shop.msl;provider=System.Data.SqlClient;"
                + "provider connection string=\"Data Source=127.0.0.1,{1};Initial Catalog={2};User ID=sa;Password=x\"", dir, server.Port, catalog);
        }
    }
}
