/*
 * Resolves tax payer information for a set of tax codes. It serves a code from the database cache
 * when its entry is at most 90 days old and queries the VAT payer web service for the rest. Remote
 * lookups go out as JSON POSTs in batches of 500, each batch taking at least one second. Each
 * payer the service finds replaces its cached row with a freshly timestamped one. Results from the
 * cache and the service are merged into one collection.
 */
using AutoMapper;
using eFacturaManager.Abstract.Repositories;
using eFacturaManager.Core.Constants;
using eFacturaManager.Core.Utilities;
using eFacturaManager.DataAccess;
using eFacturaManager.Model;
using eFacturaManager.Model.DTOs;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Text;

namespace eFacturaManager.Core.Repositories
{
    public class TaxPayerRepository : ITaxPayerRepository
    {
        private readonly HttpClient _httpClient;
        private readonly ApiDbContext _dbContext;
        private readonly IMapper _mapper;

        public TaxPayerRepository(HttpClient httpClient, ApiDbContext dbContext, IMapper mapper)
        {
            _httpClient = httpClient;
            _dbContext = dbContext;
            _mapper = mapper;
        }

        public async Task<IEnumerable<TaxPayerInfoDTO>> GetTaxPayersAsync(IEnumerable<TaxPayerDTO> taxPayerIds, CancellationToken cancellationToken)
        {
            // A HashSet drops duplicates only if TaxPayerInfoDTO defines value equality; otherwise
            // reference equality applies.
            var records = new HashSet<TaxPayerInfoDTO>();
           

            var taxPayersToFetch = new List<TaxPayerDTO>();

            foreach (var taxPayerId in taxPayerIds)
            {
                // The input code is trimmed before matching, so codes with surrounding spaces
                // still hit the cache; this runs one synchronous query per input.
                var cachedData = _dbContext.TaxPayerRecords.FirstOrDefault(tp => tp.CUI == taxPayerId.cui.Trim());
                if (cachedData != null)
                {
                    var now = DateTime.UtcNow;
                    var difference = now- cachedData.LastUpdated;
                    // An entry exactly 90 days old is still fresh; one 90.5 days old goes to the
                    // fetch list.
                    if (difference.TotalDays <= 90)
                    {
                        Debug.WriteLine($"Found cached data for {taxPayerId.cui}: {JsonConvert.SerializeObject(cachedData)}");
                        var mappedData = _mapper.Map<TaxPayerInfoDTO>(cachedData);
                        Debug.WriteLine($"Mapped data for {taxPayerId.cui}: {JsonConvert.SerializeObject(mappedData)}");
                        records.Add(mappedData);
                    }
                    else
                    {

                        taxPayersToFetch.Add(taxPayerId);
                    }
                }
                else
                {
                    taxPayersToFetch.Add(taxPayerId);
                }
            }

            var batches = taxPayersToFetch.Batch(500);

            foreach (var batch in batches)
            {
                // Cancellation is only checked between batches; the results gathered so far are
                // still returned.
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                // Serialize IDs into JSON
                string body = JsonConvert.SerializeObject(batch);
                StringContent httpContent = new StringContent(body, Encoding.UTF8, "application/json");

                // Capture the start time
                var startTime = DateTimeOffset.UtcNow;

                // Make the API call
                using var httpResponse = await _httpClient.PostAsync(Endpoints.ANAF_TVA_URL, httpContent, cancellationToken);
                // A failed HTTP status, or a cod other than 200 in the body, skips the batch
                // without error, so its codes are missing from the result.
                if (httpResponse.IsSuccessStatusCode && httpResponse.Content != null)
                {
                    var responseContent = await httpResponse.Content.ReadAsStringAsync();
                    var taxPayerResponse = JsonConvert.DeserializeObject<TaxPayerResponseDTO>(responseContent);
                    if (taxPayerResponse?.cod == 200)
                    {
                        foreach (var foundTaxPayer in taxPayerResponse.found)
                        {
                            Debug.WriteLine($"Adding data for {JsonConvert.SerializeObject(foundTaxPayer)}");
                            records.Add(foundTaxPayer);
                            // cui is converted with ToString for the comparison with the stored
                            // CUI.
                            var cachedData = _dbContext.TaxPayerRecords.FirstOrDefault(tp => tp.CUI == foundTaxPayer.date_generale.cui.ToString());
                            if (cachedData != null)
                            {
                                Debug.WriteLine($"Removing cached data for {foundTaxPayer.date_generale.cui}: {JsonConvert.SerializeObject(cachedData)}");
                                // The old row is removed and a new one added rather than updated
                                // in place; both changes are saved in the same SaveChangesAsync
                                // call below.
                                _dbContext.TaxPayerRecords.Remove(cachedData);
                            }
                            // Convert foundTaxPayer to TaxPayerRecord using automapper
                            var mappedData = _mapper.Map<TaxPayerRecord>(foundTaxPayer);  
                            Debug.WriteLine($"Mapped data for {foundTaxPayer.date_generale.cui}: {JsonConvert.SerializeObject(mappedData)}");
                            // This timestamp feeds the 90-day freshness check on later calls.
                            mappedData.LastUpdated = DateTime.UtcNow;
                            await _dbContext.TaxPayerRecords.AddAsync(mappedData);
                            // Saving per payer keeps each entry persisted even if a later batch
                            // throws.
                            await _dbContext.SaveChangesAsync();
                        }
                    }
                }
                

                // Calculate elapsed time
                var endTime = DateTimeOffset.UtcNow;
                // elapsed covers the request and its processing; when it is under one second, a
                // full extra second is waited, so a 300 ms batch takes about 1.3 s.
                var elapsed = endTime - startTime;

                // If elapsed time is less than a second, wait a second
                if (elapsed.TotalSeconds < 1)
                {
                    await Task.Delay(1000);
                }
            }
            await _dbContext.SaveChangesAsync();
            // Cached and fetched entries are returned together; codes the service did not list as
            // found do not appear.
            return records;
        }

    }
}
