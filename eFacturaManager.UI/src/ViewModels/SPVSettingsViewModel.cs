using eFacturaManager.Abstract.Services;
using eFacturaManager.Abstract.Util;
using eFacturaManager.Model.Settings;
using eFacturaManager.UI.Events;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System.Windows.Input;

namespace eFacturaManager.UI.ViewModels
{
    /// <summary>
    /// SPV part of the settings: the company (its CUI), the sign-in with the tax authority and the
    /// tokens of the current connection. The registration's client id, secret and redirect address
    /// and the token and revoke addresses come from App.config.
    /// </summary>
    public class SPVSettingsViewModel : BindableBase
    {
        private readonly IPersistedDocumentService<SettingsDocument> documentService;
        private readonly IEFacturaService eFacturaService;
        private readonly ITokensExportImportService tokensExportImportService;
        private readonly IFileSystemService fileSystemService;
        private readonly IResourceUtil resourceUtil;
        private readonly ISettingsProvider settingsProvider;
        private readonly IDialogService dialogService;
        private bool hasAccessToken;

        public AppSettings Data { get; }

        public bool HasAccessToken
        {
            get { return hasAccessToken; }
            set { SetProperty(ref hasAccessToken, value); }
        }

        public ICommand SignInCommand { get; }
        public ICommand GetTokensCommand { get; }
        public ICommand RefreshTokensCommand { get; }
        public ICommand RevokeTokensCommand { get; }
        public ICommand TestConnectionCommand { get; }
        public ICommand ExportTokensCommand { get; }
        public ICommand ImportTokensCommand { get; }
        public ICommand SaveCommand { get; }

        /// <summary>
        /// This requires a current connection; with none it throws. Every command below goes
        /// through it.
        /// </summary>
        private EFacturaSettings EFacturaSettings => Data.CurrentConnection.EFacturaSettings;
        private string ClientId => settingsProvider.ReadString("SPVClientId");
        private string ClientSecret => settingsProvider.ReadString("SPVClientSecret");
        private string RedirectUrl => settingsProvider.ReadString("SPVRedirectUrl");

        public SPVSettingsViewModel(IPersistedDocumentService<SettingsDocument> documentService, IEFacturaService eFacturaService,
            ITokensExportImportService tokensExportImportService, IFileSystemService fileSystemService, IResourceUtil resourceUtil,
            ISettingsProvider settingsProvider, IDialogService dialogService, IEventAggregator eventAggregator)
        {
            this.documentService = documentService;
            this.eFacturaService = eFacturaService;
            this.tokensExportImportService = tokensExportImportService;
            this.fileSystemService = fileSystemService;
            this.resourceUtil = resourceUtil;
            this.settingsProvider = settingsProvider;
            this.dialogService = dialogService;
            // Data is read once, here, which is why App loads the settings before any view model
            // is made.
            Data = documentService.GetDocument<SettingsDocument>().Settings;

            // This only obtains the authorization code. The tokens come from GetTokensAsync, which
            // sends SPVAuthSettings.AuthorizationCode.
            SignInCommand = new DelegateCommand(async () => await eFacturaService.GetAuthorizationCode(ClientId, RedirectUrl, CancellationToken.None));
            GetTokensCommand = new DelegateCommand(async () => await GetTokensAsync());
            RefreshTokensCommand = new DelegateCommand(async () => await RefreshTokensAsync());
            RevokeTokensCommand = new DelegateCommand(async () => await RevokeTokensAsync());
            TestConnectionCommand = new DelegateCommand(async () => await TestConnectionAsync());
            ExportTokensCommand = new DelegateCommand(async () => await ExportTokensAsync());
            ImportTokensCommand = new DelegateCommand(async () => await ImportTokensAsync());
            SaveCommand = new DelegateCommand(async () => await SaveAsync());

            // A change of connection changes which SPVAuthSettings apply, so the flag is
            // recomputed. The payload is ignored.
            eventAggregator.GetEvent<ConnectionChangeEvent>().Subscribe(_ => UpdateHasAccessToken());
            UpdateHasAccessToken();
        }

        public async Task GetTokensAsync()
        {
            // SPVAuthSettings.AuthorizationCode must already hold the code from sign-in when this
            // runs.
            var tokens = await eFacturaService.GetAuthenticationToken(ClientId, ClientSecret, EFacturaSettings.SPVAuthSettings.AuthorizationCode,
                RedirectUrl, settingsProvider.ReadString("SPVTokenUrl"), CancellationToken.None);
            await StoreTokensAsync(tokens);
        }

        public async Task RefreshTokensAsync()
        {
            // This sends the stored refresh token. A valid answer replaces both stored tokens.
            var tokens = await eFacturaService.RefreshAuthenticationToken(ClientId, ClientSecret, EFacturaSettings.SPVAuthSettings.RefreshToken,
                RedirectUrl, settingsProvider.ReadString("SPVTokenUrl"), CancellationToken.None);
            await StoreTokensAsync(tokens);
        }

        /// <summary>
        /// An empty answer changes nothing and is told to the user.
        /// </summary>
        private async Task StoreTokensAsync((string access_token, string refresh_token, int expires_in) tokens)
        {
            // Only the access token is checked. An answer that has one but no refresh token still
            // overwrites the stored refresh token.
            if (string.IsNullOrEmpty(tokens.access_token))
            {
                ShowMessage("SPV nu a dat tokenurile. Verificați codul de autorizare și încercați din nou.");
                return;
            }

            var auth = EFacturaSettings.SPVAuthSettings;
            auth.AccessToken = tokens.access_token;
            auth.RefreshToken = tokens.refresh_token;
            // The expiry is in local time, counted from now: expires_in 3600 at 10:00 gives 11:00.
            auth.ExpirationTime = DateTime.Now.AddSeconds(tokens.expires_in);
            UpdateHasAccessToken();
            await documentService.Save();
        }

        public async Task RevokeTokensAsync()
        {
            var auth = EFacturaSettings.SPVAuthSettings;
            // The tokens are cleared only when the revoke reports success; a false result keeps
            // them stored. They are set to empty strings, which UpdateHasAccessToken counts as no
            // token.
            if (await eFacturaService.RevokeAuthenticationToken(ClientId, ClientSecret, auth.AccessToken, settingsProvider.ReadString("SPVRevokeUrl"), CancellationToken.None))
            {
                auth.AccessToken = "";
                auth.RefreshToken = "";
                UpdateHasAccessToken();
                await documentService.Save();
            }
        }

        public async Task TestConnectionAsync()
        {
            try
            {
                // Only HttpRequestException is turned into a message. Any other exception leaves
                // this method.
                ShowMessage("Răspuns SPV: " + await eFacturaService.TestAuthentication(EFacturaSettings.SPVAuthSettings.AccessToken, CancellationToken.None));
            }
            catch (HttpRequestException ex)
            {
                ShowMessage("SPV nu răspunde: " + ex.Message);
            }
        }

        public async Task ExportTokensAsync()
        {
            var file = fileSystemService.SaveFileDialog(".json", "Fisiere JSON|*.json");
            // A cancelled dialog gives an empty name, and then nothing is written.
            if (!string.IsNullOrEmpty(file))
            {
                await tokensExportImportService.ExportSettingsAsync(EFacturaSettings.SPVAuthSettings, file);
            }
        }

        public async Task ImportTokensAsync()
        {
            var file = fileSystemService.OpenFileDialog("Fisiere JSON|*.json");
            if (!string.IsNullOrEmpty(file))
            {
                // The imported object replaces the whole SPVAuthSettings of the current
                // connection. It is saved at once.
                EFacturaSettings.SPVAuthSettings = await tokensExportImportService.ImportSettingsAsync(file);
                UpdateHasAccessToken();
                await documentService.Save();
            }
        }

        /// <summary>
        /// A CUI that does not pass the check is not saved.
        /// </summary>
        public async Task SaveAsync()
        {
            // Edits already made to Data stay in memory when this check fails. Any later save of
            // the document, such as the one in App.OnExit, writes them too.
            if (!resourceUtil.ValidateCUI(EFacturaSettings.SupplierSettings.Id))
            {
                ShowMessage("Codul unic de înregistrare nu este valid.");
                return;
            }

            await documentService.Save();
        }

        private void UpdateHasAccessToken()
        {
            // With no current connection this gives false. With a connection, its EFacturaSettings
            // and SPVAuthSettings must be set.
            HasAccessToken = !string.IsNullOrEmpty(Data.CurrentConnection?.EFacturaSettings.SPVAuthSettings.AccessToken);
        }

        private void ShowMessage(string message)
        {
            // The dialog is shown without waiting, and its result is ignored.
            dialogService.Show("MessageDialogView", new DialogParameters { { "message", message } }, r => { });
        }
    }
}
