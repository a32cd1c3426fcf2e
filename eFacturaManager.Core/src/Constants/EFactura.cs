/*
 * Holds the strings for the invoicing web API: an OAuth check call, an authorization URL, test and
 * production base URLs, and relative paths to append to either base.
 */
namespace eFacturaManager.Core.Constants
{
    public static class EFactura
    {
        public static readonly string EFACTURA_OAUTH_TEST_URL = "https://api.anaf.ro/TestOauth/jaxrs/hello?name=SagaImport";
        /// <summary>
        /// %CLIENT_ID% and %REDIRECT_URL% are literal markers that a caller must replace before the
        /// URL is usable.
        /// </summary>
        public static readonly string EFACTURA_AUTH_URL = "https://logincert.anaf.ro/anaf-oauth2/v1/authorize?response_type=code&token_content_type=jwt&client_id=%CLIENT_ID%&redirect_uri=%REDIRECT_URL%";

        public static readonly string EFACTURA_TEST_URL = "https://api.anaf.ro/test/FCTEL/rest/";
        public static readonly string EFACTURA_PROD_URL = "https://api.anaf.ro/prod/FCTEL/rest/";

        /// <summary>
        /// These three paths end with an open query value, so the id or tax code is appended
        /// directly after them.
        /// </summary>
        public static readonly string STARE = "stareMesaj?id_incarcare=";
        public static readonly string UPLOAD = "upload?standard=UBL&cif=";
        public static readonly string DOWNLOAD = "descarcare?id=";
        /// <summary>
        /// The {0}-style slots are positional and meant to be filled with string.Format.
        /// </summary>
        public static readonly string LIST = "listaMesajeFactura?cif={0}&zile={1}";
        public static readonly string LIST_PAGINATION = "listaMesajePaginatieFactura?cif={0}&startTime={1}&endTime={2}&pagina={3}";
    }
}
