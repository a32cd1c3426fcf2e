/*
 * Renders ReportData to the named PDF file and returns a success flag.
 */
using eFacturaManager.Model.Reporting;

namespace eFacturaManager.Abstract.Services
{
    public interface IInvoicePdfService
    {
        Task<bool> CreatePdfInvoiceAsync(ReportData reportData, string outputPdfFileName);
    }
}
