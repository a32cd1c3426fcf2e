/*
 * Holds the name, street, city, county, CUI and trade-register number of one invoice party.
 * ReportData uses it for both supplier and customer. Setters raise PropertyChanged only when the
 * value changes.
 */
namespace eFacturaManager.Model.Reporting
{
    using Prism.Mvvm;

    public class Party : BindableBase
    {


        /// <summary>
        /// Unlike the fields in DetailLine, these have no initializer, so every value is null until
        /// the party is filled.
        /// </summary>
        private string _name;
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        private string _streetName;
        public string StreetName
        {
            get { return _streetName; }
            set { SetProperty(ref _streetName, value); }
        }

        private string _cityName;
        public string CityName
        {
            get { return _cityName; }
            set { SetProperty(ref _cityName, value); }
        }

        private string _county;
        public string County
        {
            get { return _county; }
            set { SetProperty(ref _county, value); }
        }

        private string _cui;
        public string CUI
        {
            get { return _cui; }
            set { SetProperty(ref _cui, value); }
        }

        private string _regCom;
        public string RegCom
        {
            get { return _regCom; }
            set { SetProperty(ref _regCom, value); }
        }
    }

}
