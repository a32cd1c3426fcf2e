/*
 * Looks up tax payer records by posting the given items to the ANAF_TVA_URL endpoint in batches
 * and turning each found entry into a ClientDTO. The whole loop runs on a pool thread through
 * Task.Run, and one HttpClient serves every batch. Each batch is sent as JSON, and the reply is
 * read as a TaxPayerResponseDTO. Failed statuses, codes other than 200 and unreadable replies are
 * skipped, so the result holds only data that was read successfully. Consecutive batches are
 * spaced at least one second apart.
 */
using eFacturaManager.Abstract.Services;
using eFacturaManager.Core.Constants;
using eFacturaManager.Core.Utilities;
using eFacturaManager.Model.DTOs;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Text;

namespace eFacturaManager.Core.Services
{
    /// <inheritdoc/>
    public class TaxPayerCheckService : ITaxPayerCheckService<ClientDTO>
    {
        /// <inheritdoc/>
        public async Task<IEnumerable<ClientDTO>> RetrieveTaxPayersDataAsync(IEnumerable<TaxPayerDTO> items, CancellationToken cancellationToken)
        {
            return await Task.Run(async () =>
            {
                // Results are collected in a HashSet, but whether repeated CUIs collapse into one
                // entry depends on ClientDTO's equality.
                HashSet<ClientDTO> records = new HashSet<ClientDTO>();
                using (HttpClient httpClient = new HttpClient())
                {
                    foreach (var batch in items.Batch(500))
                    {
                        // If cancellation is requested between batches, the loop stops and the
                        // records gathered so far are returned. If cancellation happens during
                        // PostAsync, it surfaces as an exception instead.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            break; // Exit the loop
                        }
                        string body = JsonConvert.SerializeObject(batch);
                        StringContent httpContent = new StringContent(body, Encoding.UTF8, "application/json");
                        DateTimeOffset start = DateTimeOffset.UtcNow;
                        using (HttpResponseMessage httpResponse = await httpClient.PostAsync(Endpoints.ANAF_TVA_URL, httpContent, cancellationToken))
                        {
                            if (httpResponse.IsSuccessStatusCode && httpResponse.Content != null)
                            {
                                string responseContent = await httpResponse.Content.ReadAsStringAsync();

                                // This try also covers the mapping below. A null nested field
                                // throws here and is logged, which keeps the records already added
                                // from this batch but drops the rest of it.
                                try
                                {
                                    TaxPayerResponseDTO taxPayerResponse = JsonConvert.DeserializeObject<TaxPayerResponseDTO>(responseContent);
                                    if (taxPayerResponse.cod == 200)
                                    {
                                        foreach (TaxPayerInfoDTO item in taxPayerResponse.found)
                                        {
                                            // Country falls back to "ROMANIA" when stara is null
                                            // or empty.
                                            var record = new ClientDTO
                                            {
                                                CUI = item.date_generale.cui.ToString(),
                                                Name = item.date_generale.denumire,
                                                RC = item.date_generale.nrRegCom,
                                                Address = item.date_generale.adresa,
                                                City = item.adresa_sediu_social.sdenumire_Localitate,
                                                County = item.adresa_sediu_social.sdenumire_Judet,
                                                CountyCode = item.adresa_sediu_social.scod_JudetAuto,
                                                Country = string.IsNullOrEmpty(item.adresa_sediu_social.stara) ? "ROMANIA" : item.adresa_sediu_social.stara
                                            };
                                            records.Add(record);
                                        }
                                    }
                                }
                                catch
                                {
                                    Debug.WriteLine(@"Serviciul ANAF a intors un raspuns eronat: " + responseContent);
                                }
                            }
                        }
                        // Throttles requests: a batch answered in 300 ms waits a further 1000 ms,
                        // while one that took 1.5 s continues at once. The delay also runs after a
                        // failed response.
                        if ((DateTimeOffset.UtcNow - start).TotalSeconds < 1) await Task.Delay(1000);
                    }
                }
                return records;
            }, cancellationToken);
        }
    }
}
