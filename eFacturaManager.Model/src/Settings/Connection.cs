/*
 * Defines the settings tree of one connection. It holds a name and license fields, e-invoice
 * settings (supplier data, SPV authorization tokens and mode flags), and main settings with output
 * folders. The constructors build each child object, so a new Connection already has every child
 * in place. When serialized with Newtonsoft.Json, the two tokens go through
 * EncryptingJsonConverter. Mapping classes for countries, counties, units and VAT rates are also
 * declared here; Connection holds no Mappings object.
 */
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using eFacturaManager.Common.Converters;
using Newtonsoft.Json;

namespace eFacturaManager.Model.Settings
{
    /// <summary>
    /// One saved connection. Its name and license fields start null, while its child settings
    /// objects are created in the constructor.
    /// </summary>
    public class Connection : BindableBase
    {
        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                SetProperty(ref name, value);
            }
        }

        private string licenseKey;
        public string LicenseKey
        {
            get { return licenseKey; }
            set
            {
                SetProperty(ref licenseKey, value);
            }
        }

        private string licenseName;
        public string LicenseName
        {
            get { return licenseName; }
            set
            {
                SetProperty(ref licenseName, value);
            }
        }

        private EFacturaSettings eFacturaSettings;
        public EFacturaSettings EFacturaSettings
        {
            get
            {
                return eFacturaSettings;
            }
            set
            {
                SetProperty(ref eFacturaSettings, value);
            }
        }

        private MainSettings mainSettings;
        public MainSettings MainSettings
        {
            get
            {
                return mainSettings;
            }
            set
            {
                SetProperty(ref mainSettings, value);
            }
        }

        /// <summary>
        /// Creates both child objects, so code can reach EFacturaSettings.SPVAuthSettings or
        /// MainSettings.OutputFolder on a fresh instance without null checks.
        /// </summary>
        public Connection()
        {
            EFacturaSettings = new EFacturaSettings();
            MainSettings = new MainSettings();
        }
    }

    /// <summary>
    /// Groups the e-invoicing options: supplier data, SPV tokens and two mode flags.
    /// </summary>
    public class EFacturaSettings : BindableBase
    {
        /// <summary>
        /// A new instance starts with TestMode and SPVUpload both true and with its two child
        /// objects created.
        /// </summary>
        public EFacturaSettings()
        {
            SupplierSettings = new SupplierSettings();
            SPVAuthSettings = new SPVAuthSettings();
            TestMode = true;
            SPVUpload = true;
        }

        private SupplierSettings _supplierSettings;
        public SupplierSettings SupplierSettings
        {
            get { return _supplierSettings; }
            set { SetProperty(ref _supplierSettings, value); }
        }

        private SPVAuthSettings _spv_auth_settings;
        public SPVAuthSettings SPVAuthSettings
        {
            get { return _spv_auth_settings; }
            set { SetProperty(ref _spv_auth_settings, value); }
        }


        private bool _test_mode;
        public bool TestMode
        {
            get { return _test_mode; }
            set { SetProperty(ref _test_mode, value); }
        }


        private bool _spvUpload;
        public bool SPVUpload
        {
            get
            {
                return _spvUpload;
            }
            set
            {
                SetProperty(ref _spvUpload, value);
            }
        }
    }

    /// <summary>
    /// Pairs a display name with a code; both start as empty strings rather than null.
    /// </summary>
    public class LocationMapping : BindableBase
    {
        private string _name;
        private string _code;

        public LocationMapping()
        {
            Name = "";
            Code = "";
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public string Code
        {
            get { return _code; }
            set { SetProperty(ref _code, value); }
        }
    }

    /// <summary>
    /// Four lists pairing names or VAT rates with codes. All are created empty in the constructor,
    /// so items can be added directly.
    /// </summary>
    public class Mappings : BindableBase
    {
        public ObservableCollection<LocationMapping> CountryMappings { get; set; }
        public ObservableCollection<LocationMapping> CountyMappings { get; set; }
        public ObservableCollection<UnitMapping> UnitMappings { get; set; }
        public ObservableCollection<VATMapping> VATMappings { get; set; }

        public Mappings()
        {
            CountryMappings = new ObservableCollection<LocationMapping>();
            CountyMappings = new ObservableCollection<LocationMapping>();
            UnitMappings = new ObservableCollection<UnitMapping>();
            VATMappings = new ObservableCollection<VATMapping>();
        }
    }

    /// <summary>
    /// Holds the SPV authorization state: access and refresh tokens, the authorization code and the
    /// token expiry.
    /// </summary>
    public class SPVAuthSettings : BindableBase
    {
        /// <summary>
        /// Passed as the constructor argument of EncryptingJsonConverter on both token properties,
        /// so both share one converter setting.
        /// </summary>
        private const string EncryptionKey = "REPLACE_WITH_32_CHARACTER_KEY___";

        private string _access_token;
        /// <summary>
        /// Newtonsoft.Json builds the named converter with EncryptionKey as its argument and uses
        /// it whenever this property is written or read as JSON. The in-memory value is unaffected.
        /// </summary>
        [JsonConverter(typeof(EncryptingJsonConverter), EncryptionKey)]
        public string AccessToken
        {
            get { return _access_token; }
            set { SetProperty(ref _access_token, value); }
        }

        private string _refresh_token;
        [JsonConverter(typeof(EncryptingJsonConverter), EncryptionKey)]
        public string RefreshToken
        {
            get { return _refresh_token; }
            set { SetProperty(ref _refresh_token, value); }
        }


        /// <summary>
        /// Carries no converter attribute, so unlike the two tokens it is serialized as a plain
        /// JSON string.
        /// </summary>
        private string _authorizationCode;
        public string AuthorizationCode
        {
            get { return _authorizationCode; }
            set { SetProperty(ref _authorizationCode, value); }
        }

        private DateTime _expirationTime;
        public DateTime ExpirationTime
        {
            get { return _expirationTime; }
            set { SetProperty(ref _expirationTime, value); }
        }

        /// <summary>
        /// Starts every string as empty and the expiry at DateTime.MinValue. That value is earlier
        /// than any real timestamp, so a fresh instance never holds a future expiry.
        /// </summary>
        public SPVAuthSettings()
        {
            AccessToken = "";
            RefreshToken = "";
            AuthorizationCode = "";
            ExpirationTime = DateTime.MinValue;
        }
    }


    /// <summary>
    /// Supplier identity and address. The constructor sets nothing, so each field is null until
    /// filled, unlike the empty-string defaults in sibling classes.
    /// </summary>
    public class SupplierSettings : BindableBase
    {
        public SupplierSettings()
        {
                
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        private string _id;
        public string Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        private string _vat;
        public string VAT
        {
            get { return _vat; }
            set { SetProperty(ref _vat, value); }
        }

        private string _street;
        public string Street
        {
            get { return _street; }
            set { SetProperty(ref _street, value); }
        }

        private string _city;
        public string City
        {
            get { return _city; }
            set { SetProperty(ref _city, value); }
        }

        private string _county;
        public string County
        {
            get { return _county; }
            set { SetProperty(ref _county, value); }
        }
        private string _country;
        public string Country
        {
            get { return _country; }
            set { SetProperty(ref _country, value); }
        }
    }


    /// <summary>
    /// Pairs a unit name with a code; both fields start null.
    /// </summary>
    public class UnitMapping : BindableBase
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        private string _code;
        public string Code
        {
            get { return _code; }
            set { SetProperty(ref _code, value); }
        }
    }

    /// <summary>
    /// Pairs a VAT rate with a code. The rate is a decimal defaulting to 0, and the code starts
    /// null.
    /// </summary>
    public class VATMapping :BindableBase
    {
        private decimal _vatPercentage;
        public decimal VATPercentage
        {
            get { return _vatPercentage; }
            set { SetProperty(ref _vatPercentage, value); }
        }

        private string _vatCode;
        public string VATCode
        {
            get { return _vatCode; }
            set { SetProperty(ref _vatCode, value); }
        }
    }

    /// <summary>
    /// Holds output folder paths. The constructor sets both to empty strings, so they are never
    /// null on a new instance.
    /// </summary>
    public class MainSettings : BindableBase
    {

        private string outputFolder;
        public string OutputFolder
        {
            get
            {
                return outputFolder;
            }
            set
            {
                SetProperty(ref outputFolder, value);
            }
        }

        private string pdfOutputFolder;
        public string PdfOutputFolder
        {
            get
            {
                return pdfOutputFolder;
            }
            set
            {
                SetProperty(ref pdfOutputFolder, value);
            }
        }

        public MainSettings()
        {
            OutputFolder = "";
            PdfOutputFolder = "";
        }
    }
}
