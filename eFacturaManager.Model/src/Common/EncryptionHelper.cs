using System.Security.Cryptography;
using System.Text;

namespace eFacturaManager.Common.Utilities
{
    /// <summary>
    /// AES encryption of text to Base64 and back. The key text of any length is hashed to a
    /// 256-bit key; the random IV is stored in front of the cipher text.
    /// </summary>
    public static class EncryptionHelper
    {
        public static string EncryptString(string key, string plainText)
        {
            using Aes aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
            return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
        }

        public static string DecryptString(string key, string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using Aes aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            byte[] plain = aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16));
            return Encoding.UTF8.GetString(plain);
        }
    }
}
