/*
 * Shows modal file, multi-file, folder and save dialogs from Microsoft.Win32 and returns the
 * chosen path or paths. When the user cancels, each method returns an empty string or an empty
 * array, never null. File filters default to a single all-files entry.
 */
using eFacturaManager.Abstract.Services;
using Microsoft.Win32;

namespace eFacturaManager.Core.Services
{
    public class FileSystemService : IFileSystemService
    {
        public string OpenFileDialog(string? filter = null)
        {
            var openFileDialog = new OpenFileDialog();
            // Filters are "Description|pattern" pairs, for example "XML files (*.xml)|*.xml".
            openFileDialog.Filter = filter ?? "All files (*.*)|*.*";
            // ShowDialog returns bool?, so comparing with true treats both false and null as a
            // cancel.
            if (openFileDialog.ShowDialog() == true)
            {
                return openFileDialog.FileName;
            }

            return string.Empty;
        }

        public string[] OpenMultiFileDialog(string? filter = null)
        {
            var openMultiFileDialog = new OpenFileDialog();
            openMultiFileDialog.Filter = filter ?? "All files (*.*)|*.*";
            openMultiFileDialog.Multiselect = true;
            if (openMultiFileDialog.ShowDialog() == true)
            {
                // FileNames holds one full path for each selected file.
                return openMultiFileDialog.FileNames;
            }

            return new string[0];
        }

        public string OpenFolderBrowserDialog()
        {
            var openFolderDialog = new OpenFolderDialog();
            openFolderDialog.Title = "Select Folder";
            // The dialog opens in the user's Documents folder.
            openFolderDialog.DefaultDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            if (openFolderDialog.ShowDialog() == true)
            {
                return openFolderDialog.FolderName;
            }

            return string.Empty;
        }

        public string SaveFileDialog(string? defaultExt = null, string? filter = null)
        {
            var saveFileDialog = new SaveFileDialog();
            // This extension is appended when the typed file name has none.
            saveFileDialog.DefaultExt= defaultExt;
            saveFileDialog.Filter = filter ?? "All files (*.*)|*.*";
            if (saveFileDialog.ShowDialog() == true)
            {
                return saveFileDialog.FileName;
            }

            return string.Empty;
        }
    }
}
