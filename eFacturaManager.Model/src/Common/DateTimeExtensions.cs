namespace eFacturaManager.Common.Utilities
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Milliseconds since 1970-01-01 UTC; an unspecified kind is taken as local time.
        /// </summary>
        public static long ConvertToUnixTimeMilliseconds(this DateTime dateTime)
        {
            return new DateTimeOffset(dateTime).ToUnixTimeMilliseconds();
        }
    }
}
