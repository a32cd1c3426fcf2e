/*
 * Builds an A4 PDF invoice from a ReportData object with MigraDocCore, then renders and saves it
 * with the PdfSharpCore-based renderer. CreatePdfInvoiceAsync makes a new Document in _document,
 * defines styles, sets margins and the footer, and then calls the section builders in a fixed
 * order. Each builder appends to the same single section, so the call order is the order on the
 * page. Styles must exist before the builders run, because the tables select the "Table" style by
 * name. Any exception is logged and reported as a false result instead of being thrown.
 */
using Microsoft.Extensions.Logging;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using eFacturaManager.Abstract.Services;
using eFacturaManager.Model.Reporting;
using System.Diagnostics;
using Newtonsoft.Json;
using eFacturaManager.Common.Utilities;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using System.IO;

namespace eFacturaManager.Core.Services;

public class InvoicePdfService : IInvoicePdfService
{
    /// <summary>
    /// Replaced at the start of every CreatePdfInvoiceAsync call and read by DefineStyles, which is
    /// why DefineStyles uses the null-forgiving operator; the builders reach the same document
    /// through the Section they are given.
    /// </summary>
    private Document? _document;

    private readonly ILogger _logger;

    public InvoicePdfService(ILogger<InvoicePdfService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Builds the whole document in reading order and writes it to outputPdfFileName. Exceptions
    /// are logged and not rethrown: true is returned once the file is saved, else false.
    /// </summary>
    public async Task<bool> CreatePdfInvoiceAsync(ReportData reportData, string outputPdfFileName)
    {
        try
        {
            // Debug.WriteLine is compiled only into DEBUG builds, so the JSON dump of the input
            // costs nothing in release builds.
            Debug.WriteLine(JsonConvert.SerializeObject(reportData));

            _document = new Document();

            // Setarile documentului
            _document.Info.Title = "Factura " + reportData.InvoiceNumber;
            _document.Info.Subject = "Document generat din XML cu eFacturaManager";
            _document.Info.Author = "https://invoicetool.example";

            // Must run before the section builders: AddParties, AddInvoiceLinesTable and
            // AddInvoiceTotals set table.Style to "Table", which exists only after AddStyle here.
            DefineStyles();

            Section section = _document.AddSection();

            // Setupul paginii
            section.PageSetup.PageFormat = PageFormat.A4;

            // Marginile etc...
            section.PageSetup.TopMargin = Unit.FromCentimeter(1.0);
            section.PageSetup.LeftMargin = Unit.FromCentimeter(1.5);
            section.PageSetup.RightMargin = Unit.FromCentimeter(1.0);
            section.PageSetup.BottomMargin = Unit.FromCentimeter(1.5);
            // FooterDistance is measured from the bottom edge of the page, so the footer sits 5 mm
            // up, inside the 1.5 cm bottom margin.
            section.PageSetup.FooterDistance = Unit.FromMillimeter(5.0);

            // The primary footer repeats on every page; the page and page-count fields are filled
            // in at render time, so page two of three reads "Pagina: 2 din 3".
            Paragraph footerParagraph = section.Footers.Primary.AddParagraph();
            footerParagraph.AddText($"Factura {reportData.InvoiceNumber} din {reportData.InvoiceDate.ToShortDateString()}" + "\nPagina: ");
            footerParagraph.Format.Font.Size = Unit.FromPoint(8);
            footerParagraph.Format.Alignment = ParagraphAlignment.Center;
            footerParagraph.AddPageField();
            footerParagraph.AddText(" din ");
            footerParagraph.AddNumPagesField();

            // A second paragraph in the same footer, so this small right-aligned line prints below
            // the page counter on every page.
            Paragraph reportTitleParagraph = section.Footers.Primary.AddParagraph();
            reportTitleParagraph.AddText("Document generat cu eFactura Manager (https://invoicetool.example)");
            reportTitleParagraph.Format.Font.Size = Unit.FromPoint(6);
            reportTitleParagraph.Format.SpaceBefore = Unit.FromMillimeter(2);
            reportTitleParagraph.Format.Alignment = ParagraphAlignment.Right;

            // Sectiunile documentului
            // ----------------------------------------------------
            AddInvoiceHeader(section, reportData);

            AddParties(section, reportData);

            AddInvoiceLinesTable(section, reportData);

            AddInvoiceTotals(section, reportData);

            AddExtraDetails(section, reportData);

            AddMeasurementUnitsDetails(section, reportData);

            // Salveaza:
            PdfDocumentRenderer renderer = new PdfDocumentRenderer(true);

            renderer.Document = _document;
            renderer.RenderDocument();

            // The method contains no await, so building, rendering and saving all finish on the
            // caller's thread before the returned task completes. Any failure here also ends in a
            // catch block and a false result.
            renderer.PdfDocument.Save(outputPdfFileName);
            return true;
        }
        catch (FileNotFoundException ex)
        {
            // The three catch blocks differ only in the message prefix; each writes to the debug
            // output and the logger, then falls through to return false.
            Debug.WriteLine($"File not found: {ex.Message}");
            _logger.LogError($"File not found: {ex.Message}");
        }
        catch (InvalidOperationException ex)
        {
            Debug.WriteLine($"Invalid operation: {ex.Message}");
            _logger.LogError($"Invalid operation: {ex.Message}");
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"An unexpected error occurred: {ex.Message}");
            _logger.LogError($"An unexpected error occurred: {ex.Message}");
        }

        return false;
    }

    /// <summary>
    /// Adds a legend with one line per distinct unit code used in the invoice lines. The HashSet
    /// removes repeats, so codes A, A, B give two lines, in no guaranteed order. With no invoice
    /// lines, only the heading is printed.
    /// </summary>
    private void AddMeasurementUnitsDetails(Section section, ReportData reportData)
    {
        Paragraph paragraph = section.AddParagraph();
        paragraph.Format.SpaceBefore = Unit.FromMillimeter(4);
        paragraph.Format.Font.Size = Unit.FromPoint(8);
        paragraph.AddText("Unitati de masura:\n");

        var codes = new HashSet<string>();
        foreach (var item in reportData.InvoiceLines)
        {
            codes.Add(item.UMCode);
        }

        foreach (var code in codes)
        {
            // Each entry is ended with "\n" inside the one paragraph, so the legend stays a single
            // block with the 8 pt size set above.
            paragraph.AddText($"{code} = {MeasurementUnitsHelper.GetMeasurementUnit(code)}" + "\n");
        }
    }

    /// <summary>
    /// Changes the built-in Normal, Header and Footer styles and adds "Table" and "Reference", both
    /// based on Normal. It relies on _document having just been created by CreatePdfInvoiceAsync.
    /// </summary>
    private void DefineStyles()
    {
        // fontul se seteaza sa fie Verdana pentru ca cifra 8 sa fie mai clara
        Style style = _document!.Styles["Normal"]!;
        // Normal is the base style for the styles added below, so Verdana carries into them unless
        // they override it.
        style.Font.Name = "Verdana";

        // http://msdn.microsoft.com/en-us/library/system.windows.documents.tabalignment.aspx
        style = _document.Styles["Header"]!;
        // Right-aligned tab at 16 cm in the Header style and a centred tab at 8 cm in the Footer
        // style.
        style.ParagraphFormat.AddTabStop("16cm", TabAlignment.Right);

        style = _document.Styles["Footer"]!;
        style.ParagraphFormat.AddTabStop("8cm", TabAlignment.Center);

        // Tabelul de linii
        style = _document.Styles.AddStyle("Table", "Normal");
        style.Font.Name = "Verdana";
        style.Font.Size = Unit.FromPoint(9);

        style = _document.Styles.AddStyle("Reference", "Normal");
        style.ParagraphFormat.SpaceBefore = Unit.FromMillimeter(5);
        style.ParagraphFormat.SpaceAfter = Unit.FromMillimeter(5);
        style.ParagraphFormat.TabStops.AddTabStop("16cm", TabAlignment.Right);
    }

    /// <summary>
    /// Adds the item table with eight centred columns, one heading row and one row per invoice
    /// line. The cell indexes 0 to 7 in each row must match the column order here.
    /// </summary>
    private void AddInvoiceLinesTable(Section section, ReportData reportData)
    {
        Table table = section.AddTable();
        table.Style = "Table";
        table.Borders.Width = 0.25;

        Column column = table.AddColumn("1cm");
        column.Format.Alignment = ParagraphAlignment.Center;

        column = table.AddColumn("6cm");
        column.Format.Alignment = ParagraphAlignment.Center;

        column = table.AddColumn("1cm");
        column.Format.Alignment = ParagraphAlignment.Center;

        column = table.AddColumn("2cm");
        column.Format.Alignment = ParagraphAlignment.Center;

        column = table.AddColumn("2cm");
        column.Format.Alignment = ParagraphAlignment.Center;

        column = table.AddColumn("1.5cm");
        column.Format.Alignment = ParagraphAlignment.Center;

        column = table.AddColumn("3cm");
        column.Format.Alignment = ParagraphAlignment.Center;

        column = table.AddColumn("2.5cm");
        column.Format.Alignment = ParagraphAlignment.Center;

        Row row = table.AddRow();
        // HeadingFormat makes this row repeat at the top of every page the table runs onto.
        row.HeadingFormat = true;

        // Each heading has exactly three line breaks, so the column numbers 0 to 7 all land on the
        // same bottom line. For example, "Cota\nTVA\n%\n5" puts "5" on the fourth line, like the
        // other headings.
        row.Cells[0].AddParagraph("#" + "\n\n\n" + "0");
        row.Cells[1].AddParagraph("Denumirea produselor sau serviciilor" + "\n\n\n" + "1");
        row.Cells[2].AddParagraph("U.M." + "\n\n\n" + "2");
        row.Cells[3].AddParagraph("Cantitatea" + "\n\n\n" + "3");
        row.Cells[4].AddParagraph("Pret unitar" + "\n(fara TVA)" + "\n\n" + "4");
        row.Cells[5].AddParagraph("Cota" + "\nTVA" + "\n%" + "\n" + "5");
        row.Cells[6].AddParagraph("Valoarea" + "\n\n\n" + "6 (3 x 4)");
        row.Cells[7].AddParagraph("Valoarea TVA" + "\n\n\n" + "7 (6 x 5)");

        foreach (var line in reportData.InvoiceLines)
        {
            Row rowItem = table.AddRow();
            var paragraph = rowItem.Cells[0].AddParagraph(line.Id);
            paragraph.Format.Font.Size = Unit.FromPoint(8);

            var itemNameParagraph = rowItem.Cells[1].AddParagraph(line.Name);
            itemNameParagraph.Format.Alignment = ParagraphAlignment.Left;
            // Stops the product name from being split across a page break.
            itemNameParagraph.Format.KeepTogether = true;
            itemNameParagraph.Format.Font.Size = Unit.FromPoint(9);

            // The description is shown as a second, smaller paragraph only when it is not empty
            // after trimming and differs from the name, ignoring case and surrounding whitespace.
            // Name "Servicii" with description " servicii " prints only the name.
            if (line.Name.ToLower().Trim() != line.Description.ToLower().Trim() && !string.IsNullOrEmpty(line.Description.ToLower().Trim()))
            {
                var itemDescParagraph = rowItem.Cells[1].AddParagraph(line.Description);
                itemDescParagraph.Format.Alignment = ParagraphAlignment.Left;
                itemDescParagraph.Format.Font.Size = Unit.FromPoint(8);
            }

            var umParagraph = rowItem.Cells[2].AddParagraph($"{line.UMCode}");
            umParagraph.Format.Font.Size = Unit.FromPoint(8);

            var qtyParagraph = rowItem.Cells[3].AddParagraph($"{line.Quantity}");
            qtyParagraph.Format.Font.Size = Unit.FromPoint(8);

            // Math.Round to 2 places rounds midpoints to the even digit by default, so 2.345m
            // shows as 2.34. Quantity and the VAT rate are printed without rounding.
            var unitPriceParagraph = rowItem.Cells[4].AddParagraph($"{Math.Round(line.UnitPrice, 2)}");
            unitPriceParagraph.Format.Alignment = ParagraphAlignment.Right;
            unitPriceParagraph.Format.Font.Size = Unit.FromPoint(8);

            var vatPercentageParagraph = rowItem.Cells[5].AddParagraph($"{line.VATPercentage}");
            vatPercentageParagraph.Format.Font.Size = Unit.FromPoint(8);

            var totalParagraph = rowItem.Cells[6].AddParagraph($"{Math.Round(line.LineTotal, 2)}");
            totalParagraph.Format.Alignment = ParagraphAlignment.Right;
            totalParagraph.Format.Font.Size = Unit.FromPoint(8);

            var vatValueParagraph = rowItem.Cells[7].AddParagraph($"{Math.Round(line.VATValue, 2)}");
            vatValueParagraph.Format.Alignment = ParagraphAlignment.Right;
            vatValueParagraph.Format.Font.Size = Unit.FromPoint(8);
        }
    }

    /// <summary>
    /// Each of the three optional lines appears only when its value is neither null nor empty, each
    /// with 2 mm of space above it.
    /// </summary>
    private void AddExtraDetails(Section section, ReportData reportData)
    {
        if (!string.IsNullOrEmpty(reportData.DocumentCurrencyCode))
        {
            Paragraph paragraph1 = section.AddParagraph();
            paragraph1.Format.SpaceBefore = Unit.FromMillimeter(2);
            paragraph1.Format.Font.Size = Unit.FromPoint(8);
            paragraph1.AddText("Moneda: " + reportData.DocumentCurrencyCode);
        }

        if (!string.IsNullOrEmpty(reportData.ContractDocumentReference))
        {
            Paragraph paragraph2 = section.AddParagraph();
            paragraph2.Format.SpaceBefore = Unit.FromMillimeter(2);
            paragraph2.Format.Font.Size = Unit.FromPoint(8);
            paragraph2.AddText("Referinta contract: " + reportData.ContractDocumentReference);
        }

        if (!string.IsNullOrEmpty(reportData.Note))
        {
            Paragraph paragraph3 = section.AddParagraph();
            paragraph3.Format.SpaceBefore = Unit.FromMillimeter(2);
            paragraph3.Format.Font.Size = Unit.FromPoint(8);
            paragraph3.AddText("Nota: " + reportData.Note);
        }
    }

    private void AddInvoiceTotals(Section section, ReportData reportData)
    {
        // An empty paragraph puts a blank line between the items table and the totals.
        section.AddParagraph();

        Table table = section.AddTable();
        table.Style = "Table";
        table.Borders.Width = 0.25;
        // KeepTogether keeps all the total rows on one page.
        table.KeepTogether = true;

        // The 10 cm first column has no text and its borders are hidden in every row, so it only
        // pushes the labels and amounts to the right side.
        var column = table.AddColumn("10cm");
        column = table.AddColumn("3.5cm");
        column.Format.Alignment = ParagraphAlignment.Right;
        column = table.AddColumn("5.5cm");
        column.Format.Alignment = ParagraphAlignment.Right;

        var row = table.AddRow();
        row.Cells[0].Borders.Visible = false;
        row.Cells[1].AddParagraph("Total fara TVA:");
        // The amounts are printed as stored, without the rounding used in the items table.
        row.Cells[2].AddParagraph($"{reportData.TaxExclusiveAmount}");

        row = table.AddRow();
        row.Cells[0].Borders.Visible = false;
        row.Cells[1].AddParagraph("TVA:");
        row.Cells[2].AddParagraph($"{reportData.TaxAmount}");

        row = table.AddRow();
        row.Cells[0].Borders.Visible = false;
        row.Cells[1].AddParagraph("Total:");
        row.Cells[2].AddParagraph($"{reportData.TaxInclusiveAmount}");

        // The prepaid and payable rows appear together when either amount is positive. With
        // Prepaid 0 and Payable 100, both rows show, with "Preplatit: 0".
        if(reportData.PrepaidAmount > 0.00m || reportData.PayableAmount > 0.00m)
        {
            row = table.AddRow();
            row.Cells[0].Borders.Visible = false;
            row.Cells[1].AddParagraph("Preplatit:");
            row.Cells[2].AddParagraph($"{reportData.PrepaidAmount}");

            row = table.AddRow();
            row.Cells[0].Borders.Visible = false;
            row.Cells[1].AddParagraph("Total de plata:");
            row.Cells[2].AddParagraph($"{reportData.PayableAmount}");
        }
    }

    /// <summary>
    /// Stacks plain paragraphs at the top of the page: the small grey label on the right, the bold
    /// red title, then the number and date.
    /// </summary>
    private void AddInvoiceHeader(Section section, ReportData reportData)
    {
        // E-factura logo text
        var titleTop = section.AddParagraph("RO e-factura");
        titleTop.Format.Alignment = ParagraphAlignment.Right;
        titleTop.Format.Font.Size = Unit.FromPoint(12);
        titleTop.Format.Font.Color = new Color(70, 70, 70);

        // Invoice Title
        var title = section.AddParagraph("FACTURA");
        title.Format.Alignment = ParagraphAlignment.Left;
        title.Format.Font.Size = Unit.FromPoint(18);
        title.Format.Font.Bold = true;
        title.Format.Font.Color = new Color(200, 20, 30);

        // Invoice Number
        section.AddParagraph("Numarul: " + reportData.InvoiceNumber);

        // Invoice Date
        section.AddParagraph("Data: " + reportData.InvoiceDate.ToShortDateString());

        // ToShortDateString, here and in the footer, uses the current thread culture, so the date
        // format depends on the machine's regional settings.
        section.AddParagraph("\n\n"); // add some spacing

    }

    /// <summary>
    /// Puts supplier and customer side by side in a borderless two-column table that fills the
    /// width between the margins.
    /// </summary>
    private void AddParties(Section section, ReportData reportData)
    {
        Table table = section.AddTable();
        table.Style = "Table";
        table.Borders.Width = 0;

        // The page width is fixed to the 21 cm A4 width and not read from PageSetup, so it must
        // change along with the page format.
        var pagewidth = Unit.FromCentimeter(21).Point; // A4 paper size in points

        var marginleft = section.PageSetup.LeftMargin;
        var marginright = section.PageSetup.RightMargin;

        // With the margins set in CreatePdfInvoiceAsync: 21 cm minus 1.5 cm minus 1.0 cm leaves
        // 18.5 cm, so each column is 9.25 cm, about 262.2 pt.
        var columnWidth = (pagewidth - marginleft.Point - marginright.Point) / 2.0;

        // The width string has no unit suffix, so MigraDoc reads it as points.
        table.AddColumn(columnWidth.ToString());
        table.AddColumn(columnWidth.ToString());

        var row = table.AddRow();

        var supplierTitle1 = row.Cells[0].AddParagraph("Furnizor:");
        supplierTitle1.Format.Font.Size = Unit.FromPoint(10);

        // A null name becomes an empty paragraph, which keeps the paragraph layout the same in
        // both cells.
        var supplierTitle2 = row.Cells[0].AddParagraph(reportData.Supplier.Name ?? "");
        supplierTitle2.Format.Font.Size = Unit.FromPoint(12);
        supplierTitle2.Format.Font.Bold = true;
        supplierTitle2.Format.Font.Color = new Color(200, 20, 30);

        // The leading "\n" leaves a blank line under the name. City and county are trimmed and
        // then passed to AdministrativeUnitsHelper, and the text it returns is what gets printed.
        var supplierDetails = row.Cells[0].AddParagraph($"\nCIF: {reportData.Supplier.CUI}" +
            $"\nRC: {reportData.Supplier.RegCom}" +
            $"\nAdresa: {reportData.Supplier.StreetName}" +
            $"\nLocalitate: {AdministrativeUnitsHelper.GetSectorName(reportData.Supplier.CityName.Trim())}" +
            $"\nJudet: {AdministrativeUnitsHelper.GetCountyName(reportData.Supplier.County.Trim())}");
        supplierDetails.Format.Font.Size = Unit.FromPoint(10);

        var customerTitle1 = row.Cells[1].AddParagraph("Cumparator:");
        customerTitle1.Format.Font.Size = Unit.FromPoint(10);

        var customerTitle2 = row.Cells[1].AddParagraph(reportData.Customer.Name ?? "");
        customerTitle2.Format.Font.Size = Unit.FromPoint(12);
        customerTitle2.Format.Font.Bold = true;
        customerTitle2.Format.Font.Color = new Color(200, 20, 30);

        var customerDetails = row.Cells[1].AddParagraph($"\nCIF: {reportData.Customer.CUI}" +
            $"\nRC: {reportData.Customer.RegCom}" +
            $"\nAdresa: {reportData.Customer.StreetName}" +
            $"\nLocalitate: {AdministrativeUnitsHelper.GetSectorName(reportData.Customer.CityName.Trim())}" +
            $"\nJudet: {AdministrativeUnitsHelper.GetCountyName(reportData.Customer.County.Trim())}");

        customerDetails.Format.Font.Size = Unit.FromPoint(10);

        // A paragraph of two line breaks adds space before the items table, which
        // AddInvoiceLinesTable adds next.
        section.AddParagraph("\n\n"); // add some spacing
    }
}
