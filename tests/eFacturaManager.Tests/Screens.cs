using AutoMapper;
using eFacturaManager.Abstract.Services;
using eFacturaManager.Core.Repositories;
using eFacturaManager.Core.Services;
using eFacturaManager.DataAccess;
using eFacturaManager.Model.Mapping;
using eFacturaManager.Model.Settings;
using eFacturaManager.UI.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using System.Windows.Input;

namespace eFacturaManager.Tests
{
    /// <summary>
    /// The screens' view models and the real Core services, joined as App joins them. Only the
    /// dialogs, the region manager and HTTP are the test's.
    /// </summary>
    public class Screens
    {
        public Screens(Func<HttpRequestMessage, HttpResponseMessage> http = null)
        {
            // Any request a test hasn't planned for fails as it would with no network, not with a
            // null response.
            Http = new StubHttpHandler(http ?? (r => throw new HttpRequestException("offline")));
            HttpClient = new HttpClient(Http);
            Settings = new EFacturaSettingsService(Folders);
            // Load must finish before the services below are built, and before Connection is read,
            // since CurrentConnection comes from the loaded document.
            Settings.Load().GetAwaiter().GetResult();
            Licensing = new LicensingService(Settings, HttpClient);
            Updates = new UpdateService(HttpClient);
            EFactura = new EFacturaService(NullLogger<IEFacturaService>.Instance, HttpClient, Settings);
            // Property initializers run before the constructor body, so Extraction and Folders are
            // already set here.
            Processing = new InvoiceProcessingService(new InvoicePdfService(NullLogger<InvoicePdfService>.Instance), Extraction, NullLogger<InvoiceProcessingService>.Instance);
        }

        public TestAppDataFolder Folders { get; } = new();
        public StubHttpHandler Http { get; }
        public HttpClient HttpClient { get; }
        public EFacturaSettingsService Settings { get; }
        public EventAggregator Events { get; } = new();
        public TestFileSystem FileSystem { get; } = new();
        public TestDialogService Dialogs { get; } = new();
        public TestRegionManager Regions { get; } = new();
        public LicensingService Licensing { get; }
        public UpdateService Updates { get; }
        public EFacturaService EFactura { get; }
        public FileExtractionService Extraction { get; } = new();
        public InvoiceProcessingService Processing { get; }
        /// <summary>
        /// Read again on every access, so it follows whatever CurrentConnection is at that moment.
        /// </summary>
        public Connection Connection => Settings.GetDocument<SettingsDocument>().Settings.CurrentConnection;

        public LocalInvoiceViewModel LocalInvoice() => new(Settings, Events, NullLogger<InvoiceViewModel>.Instance,
            FileSystem, Folders, Extraction, Processing, HttpClient);

        public InvoiceViewModel Invoice()
        {
            // Each call opens its own context, but every context from one Screens uses the same
            // test.db file in Folders.Root.
            var database = new ApiDbContext(new DbContextOptionsBuilder<ApiDbContext>()
                .UseSqlite("Data Source=" + Path.Combine(Folders.Root, "test.db")).Options);
            var mapper = new MapperConfiguration(cfg => cfg.AddProfile<ShopProfile>()).CreateMapper();
            return new InvoiceViewModel(Settings, EFactura, Events, new ApiInvoiceRecordRepository(database), mapper,
                NullLogger<InvoiceViewModel>.Instance, new TaxPayerRepository(HttpClient, database, mapper), Folders,
                Extraction, Processing, FileSystem, new EmailPostService(HttpClient), Dialogs, Licensing, HttpClient);
        }

        public MainMenuViewModel MainMenu() => new(Regions, Events, Settings, Licensing, Updates);

        public UserActionsBarViewModel UserActionsBar() => new(Events, Settings);

        /// <summary>
        /// Runs a command as a click does: on this thread, which is the UI thread while it runs.
        /// </summary>
        public void Click(ICommand command)
        {
            // File dialogs compare against this id. The finally resets it to null, so a dialog
            // opened after the command returns, such as from an await continuation, throws.
            FileSystem.UiThread = Environment.CurrentManagedThreadId;
            try
            {
                command.Execute(null);
            }
            finally
            {
                FileSystem.UiThread = null;
            }
        }

        /// <summary>
        /// Completes when the event is next published.
        /// </summary>
        public Task Next<TEvent>() where TEvent : PubSubEvent, new()
        {
            // Continuations run asynchronously, so the awaiting test does not resume inline on the
            // publisher's thread. Call Next before the action that publishes, or the event can be
            // missed.
            var published = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            Events.GetEvent<TEvent>().Subscribe(() => published.TrySetResult());
            // A publication that never comes ends in a TimeoutException after 30 seconds instead
            // of a hung test.
            return published.Task.WaitAsync(TimeSpan.FromSeconds(30));
        }
    }

    /// <summary>
    /// Windows shows the file and folder dialogs on the UI thread only: the pages' load and export
    /// dialogs fail unless opened on the thread of a Screens.Click, while the command runs.
    /// </summary>
    public class TestFileSystem : IFileSystemService
    {
        public int? UiThread { get; set; }
        public string Folder { get; set; } = "";
        public string[] Files { get; set; } = Array.Empty<string>();
        public int MultiFileDialogs { get; private set; }

        public string OpenFolderBrowserDialog() => OnUiThread(Folder);
        /// <summary>
        /// These two don't check the thread. With no Files they return "", as a cancelled dialog
        /// does.
        /// </summary>
        public string OpenFileDialog(string filter = null) => Files.FirstOrDefault() ?? "";
        public string SaveFileDialog(string defaultExt = null, string filter = null) => Files.FirstOrDefault() ?? "";

        public string[] OpenMultiFileDialog(string filter = null)
        {
            // Counted before the thread check, so a call that throws is counted too.
            MultiFileDialogs++;
            return OnUiThread(Files);
        }

        /// <summary>
        /// A null UiThread never equals a thread id, so any dialog outside Click throws.
        /// </summary>
        private T OnUiThread<T>(T answer) => Environment.CurrentManagedThreadId == UiThread
            ? answer : throw new InvalidOperationException("A file dialog was opened off the UI thread.");
    }

    /// <summary>
    /// Keeps each dialog's message and closes it at once.
    /// </summary>
    public class TestDialogService : IDialogService
    {
        public List<string> Messages { get; } = new();

        public void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            // Only the "message" parameter is kept. The callback gets OK at once, so code waiting
            // on the dialog goes on without pausing.
            Messages.Add(parameters.GetValue<string>("message"));
            callback(new DialogResult(ButtonResult.OK));
        }
    }

    public class TestRegionManager : IRegionManager
    {
        public List<string> Requests { get; } = new();

        /// <summary>
        /// Kept as "region/source" so a test can compare navigations as plain strings.
        /// </summary>
        public void RequestNavigate(string regionName, string source) => Requests.Add(regionName + "/" + source);
    }
}
