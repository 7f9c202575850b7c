namespace EPPlus.Data
{
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.Entity.Core.Common;
    using System.Data.Entity.Infrastructure;
    using System.Data.SQLite;
    using System.Data.SQLite.EF6;

    /// <summary>
    /// Registers the SQLite provider of the address contexts with Entity Framework (App.config names
    /// this class). The served SQLite build does not tell a connection's factory, so it is resolved
    /// here.
    /// </summary>
    public class AddressDbConfiguration : DbConfiguration, IDbProviderFactoryResolver
    {
        public AddressDbConfiguration()
        {
            SetProviderServices("System.Data.SQLite.EF6", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetProviderFactoryResolver(this);
        }

        public DbProviderFactory ResolveProviderFactory(DbConnection connection)
        {
            return connection is SQLiteConnection ? SQLiteProviderFactory.Instance : DbProviderFactories.GetFactory(connection);
        }
    }
}
