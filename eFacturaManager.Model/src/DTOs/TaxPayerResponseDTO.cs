/*
 * Wraps a lookup reply: a numeric code, a message, and the TaxPayerInfoDTO records held in found.
 */
using Prism.Mvvm;
using System.Collections.Generic;

namespace eFacturaManager.Model.DTOs
{
    public class TaxPayerResponseDTO : BindableBase
    {
        private int _cod;
        private string _message;
        private ICollection<TaxPayerInfoDTO> taxPayerInfos;

        public TaxPayerResponseDTO()
        {
            // Starting found as an empty set means an instance whose JSON omits found still has a
            // collection to iterate rather than null.
            found = new HashSet<TaxPayerInfoDTO>();
        }

        public int cod
        {
            get => _cod;
            set => SetProperty(ref _cod, value);
        }

        public string message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        public ICollection<TaxPayerInfoDTO> found
        {
            get => taxPayerInfos;
            set => SetProperty(ref taxPayerInfos, value);
        }
    }
}
