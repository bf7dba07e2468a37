using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;

namespace SelsaRix.UploaderWcfServiceLibrary.Db
{
    /// <summary>
    /// Names the provider factory of SQLite connections for Entity Framework; the netstandard
    /// SQLite build (used under Mono) does not expose it from the connection itself.
    /// </summary>
    class SQLiteProviderFactoryResolver : IDbProviderFactoryResolver
    {
        public DbProviderFactory ResolveProviderFactory(DbConnection connection)
        {
            return connection is SQLiteConnection ? SQLiteFactory.Instance : DbProviderFactories.GetFactory(connection);
        }
    }
}
