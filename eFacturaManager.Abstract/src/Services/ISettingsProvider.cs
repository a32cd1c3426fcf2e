/*
 * Reads configuration values by key as strings, integers or connection strings.
 */
namespace eFacturaManager.Abstract.Services
{
    public interface ISettingsProvider
    {
        string ReadString(string key);
        int ReadInt(string key);
        string ReadConnectionString(string key);
    }
}
