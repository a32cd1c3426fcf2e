/*
 * Bindable pair of strings, cui and data, whose lowercase names are the keys Json.NET uses for
 * them by default.
 */
using Prism.Mvvm;

namespace eFacturaManager.Model.DTOs
{
    public class TaxPayerDTO : BindableBase
    {
        private string cif;
        private string date;

        public string cui
        {
            get => cif;
            set => SetProperty(ref cif, value);
        }

        public string data
        {
            get => date;
            set => SetProperty(ref date, value);
        }
    }
}
