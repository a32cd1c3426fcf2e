using eFacturaManager.Core.Services;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace eFacturaManager.Tests
{
    public class InvoiceConversionTests
    {
        /// <summary>
        /// Real services are used throughout, so these tests run the actual XML reading and PDF
        /// writing.
        /// </summary>
        private static InvoiceProcessingService NewService() =>
            new(new InvoicePdfService(NullLogger<InvoicePdfService>.Instance), new FileExtractionService(),
                NullLogger<InvoiceProcessingService>.Instance);

        [Fact]
        public async Task Xml_is_read_into_report_data_and_written_as_pdf()
        {
            var service = NewService();
            var data = await service.ProcessInvoiceAsync(TestFiles.InvoiceXml);

            Assert.Equal("FCT-2026-0042", data.InvoiceNumber);
            Assert.Equal(new DateTime(2026, 11, 20), data.InvoiceDate);
            Assert.Equal(new DateTime(2026, 12, 20), data.DueDate);
            Assert.Equal("Furnizorul Test SRL", data.Supplier.Name);
            Assert.Equal("RO12345674", data.Supplier.CUI);
            Assert.Equal("RO-CJ", data.Supplier.County);
            Assert.Equal("Clientul Test SA", data.Customer.Name);
            Assert.Equal("98765438", data.Customer.CUI);
            Assert.Equal("SECTOR3", data.Customer.CityName);
            // The totals are 357 with 57 tax, which leaves 300 before tax. Line one's VAT value of
            // 38 is part of those 57.
            Assert.Collection(data.InvoiceLines,
                l => { Assert.Equal("H87", l.UMCode); Assert.Equal(2m, l.Quantity); Assert.Equal(38m, l.VATValue); Assert.Equal("Scaun ergonomic negru", l.Description); },
                l => { Assert.Equal("KGM", l.UMCode); Assert.Equal(12.5m, l.Quantity); Assert.Equal(19m, l.VATPercentage); Assert.Equal("S", l.VATCode); });
            Assert.Equal(357m, data.TaxInclusiveAmount);
            Assert.Equal(57m, data.TaxAmount);
            Assert.Equal("Plata prin transfer bancar", data.Note);
            Assert.Equal("CTR-17", data.ContractDocumentReference);
            Assert.Equal("RON", data.DocumentCurrencyCode);

            var pdf = Path.Combine(TestFiles.NewFolder(), "invoice.pdf");
            Assert.True(await service.CreatePdfFromXmlAsync(TestFiles.InvoiceXml, pdf));
            // The size check only proves that a non-trivial file was written, not what it
            // contains.
            Assert.True(new FileInfo(pdf).Length > 1000);
        }

        [Fact]
        public async Task Supplier_without_street_city_or_county_converts_and_a_pdf_that_cannot_be_saved_is_reported()
        {
            var folder = TestFiles.NewFolder();
            var xml = Path.Combine(folder, "fara-adresa.xml");
            // The replacements match the fixture text exactly. Missing address elements must come
            // out as empty strings, not null.
            File.WriteAllText(xml, File.ReadAllText(TestFiles.InvoiceXml)
                .Replace("<cbc:StreetName>Str. Memorandumului 10</cbc:StreetName>", "")
                .Replace("<cbc:CityName>Cluj-Napoca</cbc:CityName>", "")
                .Replace("<cbc:CountrySubentity>RO-CJ</cbc:CountrySubentity>", ""));
            var service = NewService();

            var data = await service.ProcessInvoiceAsync(xml);
            Assert.Equal(("Furnizorul Test SRL", "", "", ""), (data.Supplier.Name, data.Supplier.StreetName, data.Supplier.CityName, data.Supplier.County));
            Assert.True(await service.CreatePdfFromXmlAsync(xml, Path.Combine(folder, "fara-adresa.pdf")));

            // The folder "lipsa" is never created. Saving into it has to be reported as false
            // rather than thrown.
            Assert.False(await service.CreatePdfFromXmlAsync(xml, Path.Combine(folder, "lipsa", "fara-adresa.pdf")));
        }

        [Fact]
        public async Task Zip_skips_the_signature_and_converts_the_invoice()
        {
            var folder = TestFiles.NewFolder();
            var zip = TestFiles.InvoiceZip(folder);

            // The zip also holds an entry matched by the third argument. The extracted file must
            // be the invoice, 4200001.xml.
            var xml = await new FileExtractionService().ExtractXmlFileToFolderAsync(zip, folder, "semnatura");
            Assert.Equal("4200001.xml", Path.GetFileName(xml));

            var pdf = Path.Combine(folder, "4200001.pdf");
            Assert.True(await NewService().CreatePdfFromZipAsync(zip, pdf));
            Assert.True(new FileInfo(pdf).Length > 1000);
        }

        [Fact]
        public async Task Xml_that_is_no_invoice_gives_invalid_operation()
        {
            var file = Path.Combine(TestFiles.NewFolder(), "note.xml");
            File.WriteAllText(file, "<note><to>nobody</to></note>");

            // XmlSerializer throws InvalidOperationException when the root is not the UBL Invoice
            // element in its namespace, and the service lets it through.
            await Assert.ThrowsAsync<InvalidOperationException>(() => NewService().ProcessInvoiceAsync(file));
        }
    }
}
