/*
 * Holds one client record as bindable properties: identity and source, name and address parts, the
 * CUI and RC codes, and the InSaga, IsSelected and ValidCUI flags. Each setter goes through
 * Prism's SetProperty, which stores the value and raises PropertyChanged only when it differs from
 * the current one, so bound views refresh on real changes only. The class has no logic of its own,
 * and callers fill and read it.
 */
using Newtonsoft.Json;
using Prism.Mvvm;

namespace eFacturaManager.Model.DTOs
{
    /// <summary>
    /// OptOut makes Json.NET serialize every public property under its C# name unless the property
    /// is marked to be ignored. That includes the IsSelected flag, while the private backing fields
    /// are left out.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class ClientDTO : BindableBase
    {
        private int id;
        private string source;
        private string name;
        private string address;
        private string city;
        private string county;
        private string country;
        private string cui;
        private string country_code;
        private string county_code;
        private string rc;
        private bool inSaga;
        private bool isSelected;
        private bool validCUI;

        public int Id
        {
            get => id;
            set => SetProperty(ref id, value);
        }

        public string Source
        {
            get => source;
            set => SetProperty(ref source, value);
        }

        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        public string Address
        {
            get => address;
            set => SetProperty(ref address, value);
        }

        public string City
        {
            get => city;
            set => SetProperty(ref city, value);
        }

        public string County
        {
            get => county;
            set => SetProperty(ref county, value);
        }

        public string Country
        {
            get => country;
            set => SetProperty(ref country, value);
        }

        public string CUI
        {
            get => cui;
            set => SetProperty(ref cui, value);
        }

        public string CountryCode
        {
            get => country_code;
            set => SetProperty(ref country_code, value);
        }

        public string CountyCode
        {
            get => county_code;
            set => SetProperty(ref county_code, value);
        }

        public string RC
        {
            get => rc;
            set => SetProperty(ref rc, value);
        }

        public bool InSaga
        {
            get => inSaga;
            set => SetProperty(ref inSaga, value);
        }

        public bool IsSelected
        {
            get => isSelected;
            set => SetProperty(ref isSelected, value);
        }

        public bool ValidCUI
        {
            get => validCUI;
            set => SetProperty(ref validCUI, value);
        }
    }
}
