/*
 * Path helpers for joining paths and extracting file names or directories, plus a CUI validity
 * check.
 */
namespace eFacturaManager.Abstract.Util
{
    public interface IResourceUtil
    {
        string CombinePaths(params string[] paths);
        string GetFileName(string path, bool includeExtension = true);
        string GetDirectoryPath(string path);

        bool ValidateCUI(string cui);
    }
}
