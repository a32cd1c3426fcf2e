/*
 * Parses an invoice XML into ReportData, and produces a PDF from either an XML file or a zip
 * archive, reporting success.
 */
using eFacturaManager.Model.Reporting;

namespace eFacturaManager.Abstract.Services
{
    public interface IInvoiceProcessingService
    {
        Task<ReportData> ProcessInvoiceAsync(string xmlFileName);
        Task<bool> CreatePdfFromXmlAsync(string xmlFileName, string pdfOutputFileName);
        Task<bool> CreatePdfFromZipAsync(string zipFileName, string pdfOutputFileName);
    }
}
