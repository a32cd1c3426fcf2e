using AutoMapper;
using eFacturaManager.Abstract.Repositories;
using eFacturaManager.Abstract.Services;
using eFacturaManager.Abstract.Util;
using eFacturaManager.Core.Constants;
using eFacturaManager.Core.Repositories;
using eFacturaManager.Core.Services;
using eFacturaManager.Core.Util;
using eFacturaManager.Core.Utilities;
using eFacturaManager.DataAccess;
using eFacturaManager.Model.DTOs;
using eFacturaManager.Model.Mapping;
using eFacturaManager.Model.Settings;
using eFacturaManager.UI.Events;
using eFacturaManager.UI.ViewModels;
using eFacturaManager.UI.Views;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Prism;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using System.Windows;

namespace eFacturaManager.UI
{
    public partial class App : PrismApplication
    {
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The configured data source is taken as relative to the main app data folder. If it
            // is already an absolute path, Path.Combine returns it unchanged.
            var appDataFolderService = new AppDataFolderService();
            var settingsProvider = new SettingsProvider();
            var database = new SqliteConnectionStringBuilder(settingsProvider.ReadConnectionString("ApiDbContext"));
            database.DataSource = Path.Combine(appDataFolderService.GetMainAppDataFolderPath(), database.DataSource);

            containerRegistry.RegisterInstance<IAppDataFolderService>(appDataFolderService);
            containerRegistry.RegisterInstance<ISettingsProvider>(settingsProvider);
            // This single context instance serves every resolve for the life of the app. EF Core
            // contexts do not support overlapping operations, so calls through it must not run in
            // parallel.
            containerRegistry.RegisterInstance(new ApiDbContext(new DbContextOptionsBuilder<ApiDbContext>().UseSqlite(database.ToString()).Options));
            containerRegistry.RegisterInstance(new MapperConfiguration(cfg => cfg.AddProfile<ShopProfile>()).CreateMapper());
            containerRegistry.RegisterInstance(LoggerFactory.Create(builder => builder.AddDebug()));
            // This open generic registration lets any ILogger<T> be resolved. Logger<T> is built
            // from the factory instance registered above, which writes to the debug output.
            containerRegistry.Register(typeof(ILogger<>), typeof(Logger<>));
            // One HttpClient is shared by every consumer. RecordsViewModelBase sets its default
            // Authorization header, so that header applies to all later requests made through it.
            containerRegistry.RegisterInstance(new HttpClient());

            // This is a singleton so that CreateShell, OnExit and every view model work on the
            // same settings document.
            containerRegistry.RegisterSingleton<IPersistedDocumentService<SettingsDocument>, EFacturaSettingsService>();
            containerRegistry.Register<IFileSystemService, FileSystemService>();
            containerRegistry.Register<IFileExtractionService, FileExtractionService>();
            // The class is also registered under its own type so that it can be resolved without
            // the interface. Both registrations are transient, so each resolve gives a new
            // instance.
            containerRegistry.Register<InvoicePdfService, InvoicePdfService>();
            containerRegistry.Register<IInvoicePdfService, InvoicePdfService>();
            containerRegistry.Register<IInvoiceProcessingService, InvoiceProcessingService>();
            containerRegistry.RegisterSingleton<IEFacturaService, EFacturaService>();
            containerRegistry.RegisterSingleton<ILicensingService, LicensingService>();
            containerRegistry.RegisterSingleton<IUpdateService, UpdateService>();
            containerRegistry.Register<IEmailPostService, EmailPostService>();
            containerRegistry.Register<ITokensExportImportService, TokensExportImportService>();
            containerRegistry.Register<ITaxPayerCheckService<ClientDTO>, TaxPayerCheckService>();
            containerRegistry.Register<IXmlSignatureValidatorService, XmlSignatureValidatorService>();
            containerRegistry.Register<IResourceUtil, ResourceUtil>();
            containerRegistry.Register<IApiInvoiceRecordRepository, ApiInvoiceRecordRepository>();
            containerRegistry.Register<ITaxPayerRepository, TaxPayerRepository>();

            containerRegistry.RegisterForNavigation<MainMenuView>();
            containerRegistry.RegisterForNavigation<LocalInvoiceView>();
            containerRegistry.RegisterForNavigation<InvoiceView>();
            containerRegistry.RegisterForNavigation<SendInvoiceView>();
            containerRegistry.RegisterForNavigation<SettingsView>();
            containerRegistry.RegisterDialog<MessageDialogView, MessageDialogViewModel>();
        }

        /// <summary>
        /// The settings are loaded before the shell and its view models are made.
        /// </summary>
        protected override Window CreateShell()
        {
            // This blocks the UI thread until loading ends. SPVSettingsViewModel reads the
            // settings once, in its constructor.
            Container.Resolve<IPersistedDocumentService<SettingsDocument>>().Load().GetAwaiter().GetResult();
            return Container.Resolve<MainWindow>();
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            Container.Resolve<IRegionManager>().RequestNavigate(RegionNames.MainMenu, nameof(MainMenuView));
            // Prism events are not replayed, so only subscribers that already exist at this point
            // get this notice.
            Container.Resolve<IEventAggregator>().GetEvent<ConnectionChangeEvent>().Publish(true);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The save finishes before base.OnExit runs, while the container can still resolve the
            // service.
            Container.Resolve<IPersistedDocumentService<SettingsDocument>>().Save().GetAwaiter().GetResult();
            base.OnExit(e);
        }
    }
}
