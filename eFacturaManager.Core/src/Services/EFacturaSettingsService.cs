/*
 * Holds the application's SettingsDocument in memory and persists it as indented JSON in
 * SettingsDocument.json under the main app-data folder. Load must run before GetDocument returns
 * anything useful. Load reads the file, or builds one demo connection whose output folders point
 * to the documents folder, and then resolves the current connection. Save writes the document
 * back. Load and Save report failures as false rather than throwing.
 */
using System.Diagnostics;
using System.Reflection;
using eFacturaManager.Abstract.Services;
using eFacturaManager.Model.Settings;
using Newtonsoft.Json;

namespace eFacturaManager.Core.Services;

public class EFacturaSettingsService : IPersistedDocumentService<SettingsDocument>
{
    /// <summary>
    /// Kept non-public on purpose: GetDocument scans only non-public instance properties, and this
    /// is how it finds the document. It stays null until Load succeeds.
    /// </summary>
    protected SettingsDocument SettingsDocument { get; set; }
    private readonly IAppDataFolderService _appDataFolderService;
    /// <summary>
    /// The assembly folder is only an initial value; the constructor replaces it with the app-data
    /// path.
    /// </summary>
    private readonly string documentLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
    private readonly string fileName = "SettingsDocument.json";

    public EFacturaSettingsService(IAppDataFolderService appDataFolderService)
    {
        _appDataFolderService = appDataFolderService;
        documentLocation = appDataFolderService.GetMainAppDataFolderPath();
    }

    public Task<bool> Load()
    {
        return Task.Run(() =>
        {
            try
            {
                string json;
                var loadPath = Path.Combine(documentLocation, fileName);
                Debug.WriteLine("Loading settings from " + loadPath + "...");
                if (System.IO.File.Exists(loadPath))
                {
                    Debug.WriteLine("File found...");
                    json = System.IO.File.ReadAllText(loadPath);
                    SettingsDocument = JsonConvert.DeserializeObject<SettingsDocument>(json);
                    SetCurrentSettings();
                }
                else
                {
                    Debug.WriteLine("File not found. Generating demo settings....");
                    // we need some default/demo for debugging
                    var demoConnection = new Connection
                    {
                        Name = "Demo",
                        LicenseName = "DEMO",
                        LicenseKey = "DEMO-KEY",
                    };
                    demoConnection.MainSettings.OutputFolder = _appDataFolderService.GetDocumentsFolderPath();
                    demoConnection.MainSettings.PdfOutputFolder = _appDataFolderService.GetDocumentsFolderPath();
                    var settings = new AppSettings();
                    settings.Connections.Add(demoConnection);
                    SettingsDocument = new SettingsDocument
                    {
                        Settings = settings,
                    };
                    SetCurrentSettings();
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        });
    }

    /// <summary>
    /// When a current connection is stored, the entry in Connections with the same Name replaces
    /// it, so both refer to one object; if no name matches, the stored object is left as is. When
    /// no current connection is stored, the first connection is used, and an empty list leaves it
    /// null.
    /// </summary>
    private void SetCurrentSettings()
    {
        if (SettingsDocument != null && SettingsDocument.Settings != null)
        {
            var defaultConnection = SettingsDocument.Settings.Connections.FirstOrDefault();
            if (SettingsDocument.Settings.CurrentConnection != null)
            {
                defaultConnection =
                    SettingsDocument.Settings.Connections.FirstOrDefault(
                        x => string.Equals(x.Name, SettingsDocument.Settings.CurrentConnection.Name));
            }

            if (defaultConnection != null)
            {
                SettingsDocument.Settings.CurrentConnection = defaultConnection;
            }
        }
    }

    public Task<bool> Save()
    {
        return Task.Run(() =>
        {
            try
            {
                var json = JsonConvert.SerializeObject(SettingsDocument, Formatting.Indented);
                System.IO.File.WriteAllText(Path.Combine(documentLocation, fileName), json);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        });
    }

    public T GetDocument<T>()
    {
        // GetDocument<SettingsDocument>() returns the protected property; any other T finds no
        // matching property and gets default.
        PropertyInfo[] info = GetType().GetProperties(BindingFlags.NonPublic | BindingFlags.Instance);
        foreach (var item in info)
        {
            if (item.PropertyType == typeof(T))
            {
                return (T)item.GetValue(this)!;
            }
        }

        return default(T)!;
    }
}
