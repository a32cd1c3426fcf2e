/*
 * Shapes one taxpayer record as two nested bindable objects, date_generale of type GeneralData and
 * adresa_sediu_social of type Address, each built like the outer class with SetProperty-backed
 * properties. The lowercase, underscored property names stay as they are, so Json.NET can bind
 * keys of the same names without attributes. Replacing a nested object raises PropertyChanged on
 * the outer instance, but edits inside it raise it only on the nested one.
 */
using Prism.Mvvm;

namespace eFacturaManager.Model.DTOs
{
    public class TaxPayerInfoDTO : BindableBase
    {
        private GeneralData _dateGenerale;
        private Address _adresaSediuSocial;

        public GeneralData date_generale
        {
            get => _dateGenerale;
            set => SetProperty(ref _dateGenerale, value);
        }

        public Address adresa_sediu_social
        {
            get => _adresaSediuSocial;
            set => SetProperty(ref _adresaSediuSocial, value);
        }

        public class GeneralData : BindableBase
        {
            private int _cui;
            private string _denumire;
            private string _adresa;
            private string _nrRegCom;

            /// <summary>
            /// cui is an int here, unlike TaxPayerDTO.cui and ClientDTO.CUI, which are strings. A
            /// JSON value that is not a whole number fails to bind, and copying it across needs a
            /// conversion.
            /// </summary>
            public int cui
            {
                get => _cui;
                set => SetProperty(ref _cui, value);
            }

            public string denumire
            {
                get => _denumire;
                set => SetProperty(ref _denumire, value);
            }

            public string adresa
            {
                get => _adresa;
                set => SetProperty(ref _adresa, value);
            }

            public string nrRegCom
            {
                get => _nrRegCom;
                set => SetProperty(ref _nrRegCom, value);
            }
        }

        public class Address : BindableBase
        {
            private string _sdenumire_Localitate;
            private string _sdenumire_Judet;
            private string _scod_JudetAuto;
            private string _stara;

            public string sdenumire_Localitate
            {
                get => _sdenumire_Localitate;
                set => SetProperty(ref _sdenumire_Localitate, value);
            }

            public string sdenumire_Judet
            {
                get => _sdenumire_Judet;
                set => SetProperty(ref _sdenumire_Judet, value);
            }

            public string scod_JudetAuto
            {
                get => _scod_JudetAuto;
                set => SetProperty(ref _scod_JudetAuto, value);
            }

            public string stara
            {
                get => _stara;
                set => SetProperty(ref _stara, value);
            }
        }
    }
}
