/*
 * Asynchronous storage contract for ApiInvoiceRecord entries, looked up by integer id or by API id
 * string.
 */
using eFacturaManager.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace eFacturaManager.Abstract.Repositories
{
    public interface IApiInvoiceRecordRepository
    {
        Task<IEnumerable<ApiInvoiceRecord>> GetAllAsync();
        Task<ApiInvoiceRecord> GetByIdAsync(int id);
        Task AddAsync(ApiInvoiceRecord invoiceRecord);
        Task UpdateAsync(ApiInvoiceRecord invoiceRecord);
        Task DeleteAsync(int id);
        Task<ApiInvoiceRecord> GetByApiIdAsync(string apiId);
        /// <summary>
        /// Sets the download flag, file path and date on one record, found by its integer id.
        /// </summary>
        Task UpdateDownloadStatusAsync(int recordId, bool isDownloaded, string filePath, DateTime downloadDate);
    }
}
