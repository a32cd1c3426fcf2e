/*
 * Stores and retrieves ApiInvoiceRecord rows through ApiDbContext with Entity Framework Core.
 * Every write method calls SaveChangesAsync itself, so each call is persisted on its own with no
 * separate commit step. Lookups by the numeric key go through FindAsync, while GetByApiIdAsync
 * queries the string Id property instead.
 */
using eFacturaManager.Abstract.Repositories;
using eFacturaManager.DataAccess;
using eFacturaManager.Model;
using Microsoft.EntityFrameworkCore;

namespace eFacturaManager.Core.Repositories
{
    public class ApiInvoiceRecordRepository : IApiInvoiceRecordRepository
    {
        private readonly ApiDbContext _dbContext;

        public ApiInvoiceRecordRepository(ApiDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task AddAsync(ApiInvoiceRecord invoiceRecord)
        {
            await _dbContext.ApiInvoiceRecords.AddAsync(invoiceRecord);
            await _dbContext.SaveChangesAsync();
        }

        public async Task DeleteAsync(int id)
        {
            // When no record has this id, GetByIdAsync returns null and there is nothing to remove.
            var invoiceRecord = await GetByIdAsync(id);
            if (invoiceRecord == null)
            {
                return;
            }
            _dbContext.ApiInvoiceRecords.Remove(invoiceRecord);
            await _dbContext.SaveChangesAsync();
        }

        public async Task<IEnumerable<ApiInvoiceRecord>> GetAllAsync()
        {
            return await _dbContext.ApiInvoiceRecords.ToListAsync();
        }

        public async Task<ApiInvoiceRecord> GetByApiIdAsync(string apiId)
        {
            // FirstOrDefaultAsync yields null when no record has this Id.
            return await _dbContext.ApiInvoiceRecords.FirstOrDefaultAsync(x => x.Id == apiId);
        }

        public async Task<ApiInvoiceRecord> GetByIdAsync(int id)
        {
            // FindAsync searches by primary key, checks entities the context already tracks before
            // querying, and returns null when absent.
            return await _dbContext.ApiInvoiceRecords.FindAsync(id);
        }

        public async Task UpdateAsync(ApiInvoiceRecord invoiceRecord)
        {
            // Update marks the whole entity as modified, so all its columns are written, including
            // unchanged ones.
            _dbContext.ApiInvoiceRecords.Update(invoiceRecord);
            await _dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// The entity from GetByIdAsync is tracked by the context, so setting its properties is
        /// enough for SaveChangesAsync to write them without calling Update.
        /// </summary>
        public async Task UpdateDownloadStatusAsync(int recordId, bool isDownloaded, string filePath, DateTime downloadDate)
        {
            var invoiceRecord = await GetByIdAsync(recordId);
            invoiceRecord.IsDownloaded = isDownloaded;
            invoiceRecord.FilePath = filePath;
            invoiceRecord.DateModified = downloadDate;
            await _dbContext.SaveChangesAsync();
        }
    }
}
