using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;

namespace TELRALOR.Common.Data
{
    /// <summary>
    /// The utility's local SQLite database. Its schema is the one the migrations in
    /// TELRALOR.Common.Migrations build; the host applies them with Database.Migrate().
    /// </summary>
    public class AuroraDataContext : DbContext
    {
        private readonly string _dbPath;

        /// <summary>
        /// The repositories create a context per call, each opening the file at dbPath.
        /// </summary>
        public AuroraDataContext(string dbPath)
        {
            _dbPath = dbPath;
        }

        public DbSet<CartridgePrices> CartridgePrices { get; set; }
        public DbSet<LabelSupplyPrice> LabelSupplyPrices { get; set; }
        public DbSet<Notification> Notifications { get; set; }
        public DbSet<PrintAudit> PrintAudits { get; set; }
        public DbSet<Settings> Settings { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The path is used only when no provider was configured before this call.
            if (!optionsBuilder.IsConfigured)
            {
                optionsBuilder.UseSqlite($"Data Source={_dbPath}");
            }
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // One price set per printer.
            modelBuilder.Entity<CartridgePrices>().HasIndex(p => p.PrinterId).IsUnique();
            // A label supply appears at most once within a price set.
            modelBuilder.Entity<LabelSupplyPrice>().HasIndex(p => new { p.CartridgePricesID, p.LabelSupplyId }).IsUnique();
            // Deleting a price set deletes its label supply prices with it.
            modelBuilder.Entity<LabelSupplyPrice>()
                .HasOne(p => p.CartridgePrices)
                .WithMany(p => p.LabelSupplyPrices)
                .HasForeignKey(p => p.CartridgePricesID)
                .OnDelete(DeleteBehavior.Cascade);
            // With IsDeleted in the key, a printer and property key can have one live row and one
            // deleted row. NotificationRepo removes the older deleted row before marking another
            // deleted.
            modelBuilder.Entity<Notification>().HasIndex(n => new { n.PrinterId, n.NotificationPropertyKey, n.IsDeleted }).IsUnique();
            modelBuilder.Entity<PrintAudit>().HasIndex(a => a.PrintDate);
            modelBuilder.Entity<PrintAudit>().HasIndex(a => a.PrintJob);
            modelBuilder.Entity<PrintAudit>().HasIndex(a => a.PrinterId);
            // SQLite treats NULLs as distinct here, so rows with no StartDate never collide.
            modelBuilder.Entity<PrintAudit>().HasIndex(a => new { a.PrinterId, a.StartDate }).IsUnique();
        }

        /// <summary>
        /// Deletes every print audit.
        /// </summary>
        public async Task ClearHistoryAsync()
        {
            // Loads every row before deleting; SaveChanges then issues one delete per row.
            PrintAudits.RemoveRange(await PrintAudits.ToArrayAsync().ConfigureAwait(false));
            await SaveChangesAsync().ConfigureAwait(false);
        }
    }
}
