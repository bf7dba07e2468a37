/*
 * Entity Framework context exposing the UploadFiles table. Its static constructor registers
 * UploaderDbInitializer once, before any instance is built. The three constructors pass a default,
 * named or existing connection straight to DbContext.
 */
using System.Data.Common;
using System.Data.Entity;

namespace SelsaRix.UploaderWcfServiceLibrary.Db
{
    public class UploaderDbContext : DbContext
    {
        public DbSet<UploadFile> UploadFiles { get; set; }

        static UploaderDbContext()
        {
            Database.SetInitializer(new UploaderDbInitializer());
        }

        public UploaderDbContext() : base() 
        {
        }

        public UploaderDbContext(string nameOrConnectionString) : base(nameOrConnectionString)
        {
        }

        public UploaderDbContext(DbConnection existingConnection, bool contextOwnsConnection) : base(existingConnection, contextOwnsConnection)
        {
        }
    }
}
