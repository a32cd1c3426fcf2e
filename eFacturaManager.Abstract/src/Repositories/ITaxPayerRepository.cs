/*
 * Contract for fetching taxpayer details as TaxPayerInfoDTO for a batch of TaxPayerDTO inputs,
 * with cancellation.
 */
using eFacturaManager.Model.DTOs;

namespace eFacturaManager.Abstract.Repositories
{
    public interface ITaxPayerRepository
    {
        Task<IEnumerable<TaxPayerInfoDTO>> GetTaxPayersAsync(IEnumerable<TaxPayerDTO> taxPayerIds, CancellationToken cancellationToken);
        
    }
}
