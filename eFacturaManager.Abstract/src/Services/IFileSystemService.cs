/*
 * Wraps the folder, open, multi-open and save dialogs and returns the selected paths; the filter
 * and default extension are optional.
 */
namespace eFacturaManager.Abstract.Services
{
    public interface IFileSystemService
    {
        string OpenFolderBrowserDialog();
        string OpenFileDialog(string filter = null);
        string[] OpenMultiFileDialog(string filter = null);
        string SaveFileDialog(string defaultExt = null, string filter = null);
    }
}
