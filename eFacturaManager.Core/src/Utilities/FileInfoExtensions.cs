/*
 * Computes a file's SHA-256 digest as 64 lowercase hex characters. The dashes in BitConverter's
 * uppercase output are removed and the result is lowercased, so "AB-CD" becomes "abcd".
 */
using System.Security.Cryptography;
namespace eFacturaManager.Core.Utilities
{
    public static class FileInfoExtensions
    {
        public static string ComputeSha256Hash(this FileInfo fileInfo)
        {
            using (SHA256 sha256 = SHA256.Create())
            using (FileStream stream = fileInfo.OpenRead())
            {
                byte[] hashBytes = sha256.ComputeHash(stream);
                return BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
