using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Data.Entity.Infrastructure;

namespace SelsaRix.UploaderWcfServiceLibrary.Db
{
    /// <summary>
    /// Lets Entity Framework create SQLite connections from a bare connection string.
    /// </summary>
    public class SQLiteConnectionFactory : IDbConnectionFactory
    {
        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            return new SQLiteConnection(nameOrConnectionString);
        }
    }

    /// <summary>
    /// Registers SQLite as the Entity Framework provider, under both invariant names, so that
    /// contexts can resolve it.
    /// </summary>
    class SQLiteDbConfiguration : DbConfiguration
    {
        public SQLiteDbConfiguration()
        {
            SetDefaultConnectionFactory(new SQLiteConnectionFactory());
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            // Provider services are fetched from the EF6 provider factory but registered under the
            // plain "System.Data.SQLite" name, the invariant name carried by the SQLite
            // connections created here.
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetProviderFactoryResolver(new SQLiteProviderFactoryResolver());
        }
    }
}
