using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace Dalnovo.Modules.Clipboard.Database
{
    /// <summary>
    /// Used by EF Core design-time tools, such as migrations, to build a context outside the app.
    /// </summary>
    public class ClipboardDbContextFactory : IDesignTimeDbContextFactory<ClipboardDbContext>
    {
        public ClipboardDbContext CreateDbContext(string[] args)
        {
            var optionsBuilder = new DbContextOptionsBuilder<ClipboardDbContext>();
            
            // The connection string carries the database password, so tooling opens the same
            // encrypted file as the app.
            optionsBuilder
                .UseSqlite(ClipboardDbHelper.DbConnectionString)
                .EnableSensitiveDataLogging(false);

            return new ClipboardDbContext(optionsBuilder.Options);
        }
    }
}
