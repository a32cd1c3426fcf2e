/*
 * Wraps a few System.IO path helpers and checks a Romanian fiscal code (CUI) against its check
 * digit.
 */
using eFacturaManager.Abstract.Util;

namespace eFacturaManager.Core.Util
{
    public class ResourceUtil:IResourceUtil
    {

        public string CombinePaths(params string[] paths)
        {
            return Path.Combine(paths);
        }


        public string GetDirectoryPath(string path)
        {
            return Path.GetDirectoryName(path);
        }

        public string GetFileName(string path, bool includeExtension = true)
        {
            if (includeExtension)
            {
                return Path.GetFileName(path);
            }

            return Path.GetFileNameWithoutExtension(path);

        }


        public bool ValidateCUI(string cui)
        {
            if (string.IsNullOrEmpty(cui))
            {
                return false;
            }

            // Delete any letter (RO prefix)
            string numericPart = new string(cui.Where(char.IsDigit).ToArray());
            string lettersPart = new string(cui.Where(char.IsLetter).ToArray()).ToUpper();

            // Check validity
            if (numericPart.Length > 10 || numericPart.Length < 2 || (!string.IsNullOrEmpty(lettersPart) && lettersPart != "RO"))
                return false;

            // Constant sequence for CUI validation
            int controlConstant = 753217532;
            // A ten-digit code above int.MaxValue fails to parse and is reported invalid.
            bool areAllInteger = int.TryParse(numericPart, out int cuiNumber);
            if (!areAllInteger)
            {
                return false;
            }
            int controlDigit = cuiNumber % 10;
            cuiNumber /= 10;

            int sum = 0;
            // The digits before the check digit are paired right to left with the key's digits, so
            // a shorter code uses only the key's rightmost digits.
            while (cuiNumber > 0)
            {
                sum += (cuiNumber % 10) * (controlConstant % 10);
                cuiNumber /= 10;
                controlConstant /= 10;
            }

            // Calculate control digit
            int remainder = (sum * 10) % 11;
            remainder = remainder % 10;

            return controlDigit == remainder;
        }

    }
}
