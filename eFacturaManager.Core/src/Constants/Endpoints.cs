namespace eFacturaManager.Core.Constants
{
    public static class Endpoints
    {
        /// <summary>
        /// The tax authority's VAT payer lookup, which TaxPayerRepository and TaxPayerCheckService
        /// post to.
        /// </summary>
        public const string ANAF_TVA_URL = "https://webservicesp.anaf.ro/PlatitorTvaRest/api/v8/ws/tva";
        public const string LICENSING_INFO_URL = "https://licensing.example/getefm";
        public const string EMAIL_COLLECT_URL = "https://licensing.example/collect";
        public const string VERSION_INFO_URL = "https://licensing.example/version";
    }
}
