/*
 * Retrieves taxpayer data of type T for a batch of TaxPayerDTO items, with cancellation.
 */
using eFacturaManager.Model.DTOs;

namespace eFacturaManager.Abstract.Services
{
    public interface ITaxPayerCheckService<T>
    {
        Task<IEnumerable<T>> RetrieveTaxPayersDataAsync(IEnumerable<TaxPayerDTO> items, CancellationToken cancellationToken);
    }
}
