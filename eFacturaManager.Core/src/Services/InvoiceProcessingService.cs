using eFacturaManager.Abstract.Services;
using eFacturaManager.Model.Reporting;
using System.Diagnostics;
using System.Xml.Linq;
using UblSharp;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace eFacturaManager.Core.Services
{
    /// <summary>
    /// Provides services for processing and converting invoice data from XML to PDF formats.
    /// </summary>
    public class InvoiceProcessingService : IInvoiceProcessingService
    {
        /// <summary>
        /// The InvoicePdfService instance used for generating invoice PDFs.
        /// </summary>
        private readonly InvoicePdfService _invoicePdfService;

        /// <summary>
        /// The FileExtractionService instance used for extracting files from ZIP archives.
        /// </summary>
        private readonly IFileExtractionService _fileExtractionService;

        /// <summary>
        /// The ILogger instance used for logging messages.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="InvoiceProcessingService"/> class.
        /// </summary>
        /// <param name="invoicePdfService">The service responsible for generating invoice PDFs.</param>
        /// <param name="fileExtractionService">The service responsible for file extraction operations.</param>
        /// <param name="logger">The logger instance for logging service activities.</param>
        public InvoiceProcessingService(InvoicePdfService invoicePdfService, IFileExtractionService fileExtractionService, ILogger<InvoiceProcessingService> logger)
        {
            _invoicePdfService = invoicePdfService;
            _fileExtractionService = fileExtractionService;
            _logger = logger;
        }

        /// <summary>
        /// Creates a PDF from an XML file and saves it to a specified output file asynchronously.
        /// </summary>
        /// <param name="xmlFileName">The path of the XML file to be processed.</param>
        /// <param name="pdfOutputFileName">The path where the PDF should be saved.</param>
        /// <returns>Returns true if the PDF is created successfully, otherwise false.</returns>
        /// <exception cref="FileNotFoundException">Thrown when the specified XML file does not exist.</exception>
        public async Task<bool> CreatePdfFromXmlAsync(string xmlFileName, string pdfOutputFileName)
        {
            // The existence check comes before any logging or parsing, so a missing path raises
            // FileNotFoundException carrying the path instead of an XML load error.
            // ProcessInvoiceAsync checks again, so a file removed in between still fails the same
            // way.
            if (File.Exists(xmlFileName))
            {
                _logger.LogInformation("XML file exists: " + xmlFileName + ", output: " + pdfOutputFileName);
                try
                {
                    // Call the ProcessInvoiceAsync method with the provided XML file name

                    ReportData reportData = await ProcessInvoiceAsync(xmlFileName);
                    // The full mapped ReportData, including party names, addresses and tax
                    // identifiers, is written to the information log on every call.
                    _logger.LogInformation("ReportData: " + JsonConvert.SerializeObject(reportData));
                    // The boolean result comes only from the PDF service. Exceptions are not
                    // turned into false; they are logged below and propagate.
                    return await _invoicePdfService.CreatePdfInvoiceAsync(reportData, pdfOutputFileName);
                }
                catch (Exception ex)
                {
                    // Only the message is logged, not the exception object. The bare throw keeps
                    // the original stack trace for the caller.
                    _logger.LogError("Eroare: " + ex.Message);
                    throw;
                }
            }
            else
            {
                throw new FileNotFoundException("The specified XML file does not exist.", xmlFileName);
            }
        }

        /// <summary>
        /// Creates a PDF from a compressed ZIP file and saves it to a specified output file asynchronously.
        /// </summary>
        /// <param name="zipFileName">The path of the ZIP file containing the documents to be processed.</param>
        /// <param name="pdfOutputFileName">The path where the PDF should be saved.</param>
        /// <returns>Returns true if the PDF is successfully created, otherwise false.</returns>
        /// <exception cref="FileNotFoundException">Thrown when the specified ZIP file does not exist.</exception>
        public async Task<bool> CreatePdfFromZipAsync(string zipFileName, string pdfOutputFileName)
        {
            if (File.Exists(zipFileName))
            {
                // The extracted path goes straight into CreatePdfFromXmlAsync, which rechecks that
                // the file exists, so an extraction that produced no file ends in
                // FileNotFoundException.
                string xmlFileName = await _fileExtractionService.ExtractXmlFileToTempAsync(zipFileName, "semnatura"); 
                return await CreatePdfFromXmlAsync(xmlFileName, pdfOutputFileName);
            } 
            else
            {
                throw new FileNotFoundException("The specified XML file does not exist.", zipFileName);
            }
        }

        /// <summary>
        /// Processes an invoice XML file and returns the report data asynchronously.
        /// </summary>
        /// <param name="xmlFileName">The path of the XML file to be processed.</param>
        /// <returns>Returns the report data of the processed invoice.</returns>
        /// <exception cref="FileNotFoundException">Thrown when the specified XML file does not exist.</exception>
        /// <exception cref="InvalidOperationException">Thrown when the XML file does not contain a valid invoice.</exception>
        public async Task<ReportData> ProcessInvoiceAsync(string xmlFileName)
        {
            if (!File.Exists(xmlFileName))
            {
                throw new FileNotFoundException("The specified XML file does not exist.", xmlFileName);
            }

            try
            {
                // Task.Run moves the synchronous XDocument load and UBL deserialization off the
                // caller's thread. Exceptions from the lambda are rethrown at the await unchanged,
                // so the handlers below see their original types.
                return await Task.Run(() =>
                {
                    InvoiceType invoice = LoadInvoiceFromXml(xmlFileName);
                    return MapInvoiceToReportData(invoice);
                });
            }
            catch (InvalidOperationException ex)
            {
                // Log the exception
                Debug.WriteLine("Error processing invoice: " + ex.Message);
                // Both handlers write only to Debug output, not to the injected logger, and
                // rethrow. Callers get InvalidOperationException for files that are not invoices
                // and any other exception type as it was.
                throw;
            }
            catch (Exception ex)
            {
                // Log any other unexpected exceptions
                Debug.WriteLine("Unexpected error: " + ex.Message);
                throw;
            }
        }
     
        /// <summary>
        /// Loads an invoice from an XML file and returns the corresponding invoice type.
        /// </summary>
        /// <param name="xmlFilePath">The path of the XML file containing the invoice to be loaded.</param>
        /// <returns>Returns the invoice type of the loaded invoice.</returns>
        /// <exception cref="InvalidOperationException">Thrown when the XML file does not contain a valid invoice.</exception>
        private InvoiceType LoadInvoiceFromXml(string xmlFilePath)
        {
            try
            {
                XDocument xmlDoc = XDocument.Load(xmlFilePath);
                // Loading happens in two steps: XML parsing, then UBL deserialization into
                // InvoiceType. Malformed XML and well-formed XML that is not an invoice both end
                // in the catch below.
                return UblDocument.Load<InvoiceType>(xmlDoc);
            }
            catch (Exception ex)
            {
                // Check if the XML file contains a known Romanian error message
                string errorMessage = TryParseKnownErrorMessage(xmlFilePath);
                // TryParseKnownErrorMessage reads the file from disk again and swallows its own
                // failures. A message it finds replaces the generic text, and the original
                // exception is kept as InnerException in both branches.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    throw new InvalidOperationException(errorMessage, ex);
                }
                else
                {
                    throw new InvalidOperationException("The XML file does not contain a valid invoice.", ex);
                }
            }
        }
      

        /// <summary>
        /// Attempts to parse a known error message from an XML file. 
        /// </summary>
        /// <param name="xmlFilePath">The path of the XML file to be parsed.</param>
        /// <returns>Returns the error message if found, otherwise returns null.</returns>
        private string TryParseKnownErrorMessage(string xmlFilePath)
        {
            try
            {
                var xmlDoc = XDocument.Load(xmlFilePath);
                // XNamespace comparison is ordinal, so this string must match the error document's
                // namespace character for character as written. Any change stops these errors from
                // being recognised.
                XNamespace ns = "mfp:anaf:dgti:efactura:mesajEroriFactuta:v1";
                // Element() on an XDocument looks only at the root, so this matches only when the
                // root itself is the header element in that namespace.
                XElement header = xmlDoc.Element(ns + "header");
                if (header != null)
                {
                    // The Error element must be in the same namespace, but errorMessage is read as
                    // an unqualified attribute.
                    XElement errorElement = header.Element(ns + "Error");
                    if (errorElement != null)
                    {
                        // The explicit string cast yields null when the attribute is missing,
                        // which the caller treats as no known message.
                        return (string)errorElement.Attribute("errorMessage");
                    }
                }
            }
            catch
            {
                // Ignore exceptions during error parsing
            }
            // Null also covers load failures and documents with any other root; the caller then
            // uses the generic message.
            return null;
        }

        /// <summary>
        /// Maps an invoice to report data.
        /// </summary>
        /// <param name="invoice">The invoice to map.</param>
        /// <returns>Returns the report data created from the invoice.</returns>
        private ReportData MapInvoiceToReportData(InvoiceType invoice)
        {
            // Text fields are trimmed and default to "" when any link in the chain is null. CUI
            // differs: the first PartyTaxScheme CompanyID is taken untrimmed if present; otherwise
            // the first PartyIdentification ID is taken trimmed. If neither exists, CUI is null,
            // not "". For the supplier, AccountingSupplierParty.Party is dereferenced directly in
            // CUI, so an invoice without it throws NullReferenceException.
            ReportData reportData = new ReportData
            {
                // Map supplier details
                Supplier = new Party
                {
                    Name = invoice.AccountingSupplierParty?.Party?.PartyLegalEntity?.FirstOrDefault()?.RegistrationName?.Value?.Trim() ?? "",
                    CityName = invoice.AccountingSupplierParty?.Party?.PostalAddress?.CityName?.Value?.Trim() ?? "",
                    StreetName = invoice.AccountingSupplierParty?.Party?.PostalAddress?.StreetName?.Value?.Trim() ?? "",
                    RegCom = invoice.AccountingSupplierParty?.Party?.PartyLegalEntity?.FirstOrDefault()?.CompanyID?.Value?.Trim() ?? "",
                    County = invoice.AccountingSupplierParty?.Party?.PostalAddress?.CountrySubentity?.Value?.Trim() ?? "",
                    CUI = invoice.AccountingSupplierParty.Party.PartyTaxScheme?.FirstOrDefault()?.CompanyID?.Value != null ? invoice.AccountingSupplierParty.Party.PartyTaxScheme?.FirstOrDefault()?.CompanyID?.Value : invoice.AccountingSupplierParty.Party.PartyIdentification?.FirstOrDefault()?.ID?.Value.Trim()
                },
                // Map customer details
                Customer = new Party
                {
                    Name = invoice.AccountingCustomerParty?.Party?.PartyLegalEntity?.FirstOrDefault()?.RegistrationName?.Value?.Trim() ?? "",
                    CityName = invoice.AccountingCustomerParty?.Party?.PostalAddress?.CityName?.Value?.Trim() ?? "",
                    StreetName = invoice.AccountingCustomerParty?.Party?.PostalAddress?.StreetName?.Value?.Trim() ?? "",
                    RegCom = invoice.AccountingCustomerParty?.Party?.PartyLegalEntity?.FirstOrDefault()?.CompanyID?.Value?.Trim() ?? "",
                    County = invoice.AccountingCustomerParty?.Party?.PostalAddress?.CountrySubentity?.Value?.Trim() ?? "",
                    CUI = invoice.AccountingCustomerParty?.Party?.PartyTaxScheme?.FirstOrDefault()?.CompanyID?.Value != null ? invoice.AccountingCustomerParty?.Party?.PartyTaxScheme?.FirstOrDefault()?.CompanyID?.Value : invoice.AccountingCustomerParty?.Party?.PartyIdentification?.FirstOrDefault()?.ID?.Value.Trim()
                }
            };

            // Map invoice lines
            foreach (var line in invoice.InvoiceLine)
            {
                // Line ID has no null fallback, unlike the other fields. VATValue is computed from
                // the line net amount and the first tax category's percent rather than read from
                // the invoice. For example, 250.00 at 19 gives 47.50. No rounding is applied.
                DetailLine detailLine = new DetailLine
                {
                    Id = line.ID.Value,
                    UMCode = line.InvoicedQuantity?.unitCode ?? "",
                    VATCode = line.Item?.ClassifiedTaxCategory?.FirstOrDefault()?.ID ?? "",
                    Name = line.Item?.Name?.Value ?? "",
                    Description = line.Item?.Description?.FirstOrDefault()?.Value ?? "",
                    VATPercentage = line.Item?.ClassifiedTaxCategory?.FirstOrDefault()?.Percent ?? 0.0M,
                    UnitPrice = line.Price?.PriceAmount?.Value ?? 0.0M,
                    Quantity = line.InvoicedQuantity?.Value ?? 0.0M,
                    LineTotal = line.LineExtensionAmount?.Value ?? 0.0M,
                    VATValue = (line.LineExtensionAmount?.Value ?? 0.0M) * (line.Item?.ClassifiedTaxCategory?.FirstOrDefault()?.Percent ?? 0.0M)/100
                };
                // Lines keep document order. InvoiceLines is never assigned here, so ReportData
                // must create the collection itself.
                reportData.InvoiceLines.Add(detailLine);
            }

            // Map other invoice details
            reportData.InvoiceNumber = invoice.ID?.Value ?? "N/A";
            // Missing dates become DateTime.MinValue rather than null, so consumers must read
            // MinValue as absent.
            reportData.InvoiceDate = invoice.IssueDate?.DateTime ?? DateTime.MinValue;
            reportData.DueDate = invoice.DueDate?.DateTime ?? DateTime.MinValue;
            reportData.TaxExclusiveAmount = invoice.LegalMonetaryTotal?.TaxExclusiveAmount?.Value ?? 0;
            reportData.TaxInclusiveAmount = invoice.LegalMonetaryTotal?.TaxInclusiveAmount?.Value ?? 0;
            reportData.LineExtensionAmount = invoice.LegalMonetaryTotal?.LineExtensionAmount?.Value ?? 0;
            reportData.PrepaidAmount = invoice.LegalMonetaryTotal?.PrepaidAmount?.Value ?? 0;
            reportData.PayableAmount = invoice.LegalMonetaryTotal?.PayableAmount?.Value ?? 0;
            // TaxAmount is derived, not read from the invoice's tax totals. For example, inclusive
            // 1190.00 minus exclusive 1000.00 gives 190.00. A missing total counts as 0, so
            // without an exclusive amount the whole inclusive amount shows as tax.
            reportData.TaxAmount = reportData.TaxInclusiveAmount - reportData.TaxExclusiveAmount;
            // Only the first Note and the first contract reference are kept; any others are
            // dropped.
            reportData.Note = invoice.Note?.FirstOrDefault()?.Value ?? string.Empty;
            reportData.ContractDocumentReference = invoice.ContractDocumentReference?.FirstOrDefault()?.ID?.Value ?? string.Empty;
            reportData.DocumentCurrencyCode = invoice.DocumentCurrencyCode?.Value ?? string.Empty;

            return reportData;
        }
    }
}
