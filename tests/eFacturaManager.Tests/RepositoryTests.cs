using AutoMapper;
using eFacturaManager.Core.Repositories;
using eFacturaManager.DataAccess;
using eFacturaManager.Model;
using eFacturaManager.Model.DTOs;
using eFacturaManager.Model.Mapping;
using Microsoft.EntityFrameworkCore;
using System.Net;
using Xunit;

namespace eFacturaManager.Tests
{
    public class RepositoryTests
    {
        /// <summary>
        /// Each database is a new SQLite file in a fresh folder, so no test sees another's rows.
        /// </summary>
        private static ApiDbContext NewDatabase() => new(new DbContextOptionsBuilder<ApiDbContext>()
            .UseSqlite("Data Source=" + Path.Combine(TestFiles.NewFolder(), "test.db")).Options);

        /// <summary>
        /// cui is spliced in without quotes and so arrives as a JSON number, which is why the
        /// cached cui is compared with the int 12345674.
        /// </summary>
        private static string Found(string cui, string name) =>
            "{\"cod\":200,\"message\":\"SUCCESS\",\"found\":[{\"date_generale\":{\"cui\":" + cui + ",\"denumire\":\"" + name + "\",\"adresa\":\"Str. Memorandumului 10\",\"nrRegCom\":\"J12/345/2020\"}," +
            "\"adresa_sediu_social\":{\"sdenumire_Localitate\":\"Cluj-Napoca\",\"sdenumire_Judet\":\"CLUJ\",\"scod_JudetAuto\":\"CJ\",\"stara\":\"Romania\"}}],\"notFound\":[]}";

        [Fact]
        public async Task Tax_payers_are_cached_for_90_days()
        {
            using var db = NewDatabase();
            var mapper = new MapperConfiguration(cfg => cfg.AddProfile<ShopProfile>()).CreateMapper();
            var reply = Found("12345674", "Furnizorul Test SRL");
            // The lambda captures reply, so assigning reply later changes what the handler
            // answers.
            var handler = new StubHttpHandler(r => StubHttpHandler.Reply(HttpStatusCode.OK, reply));
            var repository = new TaxPayerRepository(new HttpClient(handler), db, mapper);
            var ask = new[] { new TaxPayerDTO { cui = "12345674", data = "2026-12-14" } };

            var fetched = await repository.GetTaxPayersAsync(ask, CancellationToken.None);
            Assert.Equal("Furnizorul Test SRL", fetched.Single().date_generale.denumire);
            Assert.Single(handler.Requests);

            var cached = await repository.GetTaxPayersAsync(ask, CancellationToken.None);
            Assert.Equal(("Furnizorul Test SRL", 12345674), (cached.Single().date_generale.denumire, cached.Single().date_generale.cui));
            Assert.Single(handler.Requests);

            // 91 days back crosses the 90-day limit. The next call has to fetch again and
            // overwrite the same row, not add a second one.
            db.TaxPayerRecords.Single().LastUpdated = DateTime.UtcNow.AddDays(-91);
            await db.SaveChangesAsync();
            reply = Found("12345674", "Furnizorul Nou SRL");
            var refreshed = await repository.GetTaxPayersAsync(ask, CancellationToken.None);
            Assert.Equal(2, handler.Requests.Count);
            Assert.Equal("Furnizorul Nou SRL", refreshed.Single().date_generale.denumire);
            Assert.Equal("Furnizorul Nou SRL", db.TaxPayerRecords.Single().Denumire);

            // A reply with cod 500 gives an empty result and stores nothing.
            reply = "{\"cod\":500,\"message\":\"eroare\",\"found\":[]}";
            var none = await repository.GetTaxPayersAsync(new[] { new TaxPayerDTO { cui = "98765438", data = "2026-12-14" } }, CancellationToken.None);
            Assert.Empty(none);
            Assert.Single(db.TaxPayerRecords);
        }

        [Fact]
        public async Task Invoice_records_are_added_found_updated_and_deleted()
        {
            using var db = NewDatabase();
            var repository = new ApiInvoiceRecordRepository(db);
            var record = new ApiInvoiceRecord { Id = "4200001", Cif = "12345674", Tip = "FACTURA PRIMITA" };

            await repository.AddAsync(record);
            // Same instance: GetByIdAsync has to return the entity this context already tracks.
            Assert.Same(record, await repository.GetByIdAsync(record.ApiInvoiceRecordId));
            // AddAsync has to fill in ApiInvoiceRecordId; both lookups rely on it.
            Assert.Equal(record.ApiInvoiceRecordId, (await repository.GetByApiIdAsync("4200001")).ApiInvoiceRecordId);

            record.Detalii = "descarcata";
            await repository.UpdateAsync(record);
            var when = new DateTime(2026, 12, 14, 10, 0, 0);
            await repository.UpdateDownloadStatusAsync(record.ApiInvoiceRecordId, true, "/facturi/4200001.zip", when);

            // AsNoTracking reads the row back from the database, so this proves the updates were
            // saved and not just made on the tracked object.
            var stored = await db.ApiInvoiceRecords.AsNoTracking().SingleAsync();
            Assert.Equal(("descarcata", true, "/facturi/4200001.zip", (DateTime?)when), (stored.Detalii, stored.IsDownloaded, stored.FilePath, stored.DateModified));

            await repository.DeleteAsync(record.ApiInvoiceRecordId);
            Assert.Empty(await repository.GetAllAsync());
        }
    }
}
