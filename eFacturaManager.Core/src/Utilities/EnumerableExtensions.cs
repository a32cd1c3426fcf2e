namespace eFacturaManager.Core.Utilities
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Splits the items into groups of at most size, in order.
        /// </summary>
        public static IEnumerable<T[]> Batch<T>(this IEnumerable<T> items, int size)
        {
            return items.Chunk(size);
        }
    }
}
