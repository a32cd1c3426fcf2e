using System.Text.RegularExpressions;

namespace eFacturaManager.Common.Utilities
{
    public static class EmailValidator
    {
        /// <summary>
        /// One "@" with a name before it and a dotted domain after it, no spaces.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            return email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
