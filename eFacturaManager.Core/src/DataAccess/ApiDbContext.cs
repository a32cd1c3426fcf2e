using eFacturaManager.Model;
using Microsoft.EntityFrameworkCore;

namespace eFacturaManager.DataAccess
{
    /// <summary>
    /// The program's database (SQLite): invoice records and cached tax payers. The schema is
    /// created when it is missing.
    /// </summary>
    public class ApiDbContext : DbContext
    {
        public ApiDbContext(DbContextOptions<ApiDbContext> options) : base(options)
        {
            Database.EnsureCreated();
        }

        public DbSet<ApiInvoiceRecord> ApiInvoiceRecords { get; set; }
        public DbSet<TaxPayerRecord> TaxPayerRecords { get; set; }
    }
}
