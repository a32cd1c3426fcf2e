namespace eFacturaManager.Common.Utilities
{
    /// <summary>
    /// Romanian names of the common UN/ECE Recommendation 20 unit codes.
    /// </summary>
    public static class MeasurementUnitsHelper
    {
        /// <summary>
        /// Lookups ignore case, so "kgm" finds "kilogram". Names may repeat: H87 and XPP both give
        /// "bucata".
        /// </summary>
        private static readonly Dictionary<string, string> Units = new(StringComparer.OrdinalIgnoreCase)
        {
            { "H87", "bucata" },
            { "C62", "unitate" },
            { "XPP", "bucata" },
            { "SET", "set" },
            { "PR", "pereche" },
            { "KGM", "kilogram" },
            { "GRM", "gram" },
            { "TNE", "tona" },
            { "MTR", "metru" },
            { "KMT", "kilometru" },
            { "CMT", "centimetru" },
            { "MMT", "milimetru" },
            { "MTK", "metru patrat" },
            { "MTQ", "metru cub" },
            { "LTR", "litru" },
            { "MLT", "mililitru" },
            { "KWH", "kilowatt ora" },
            { "MWH", "megawatt ora" },
            { "HUR", "ora" },
            { "MIN", "minut" },
            { "DAY", "zi" },
            { "WEE", "saptamana" },
            { "MON", "luna" },
            { "ANN", "an" },
            { "LS", "forfetar" },
            { "ACT", "activitate" },
            { "E48", "serviciu" },
            { "XBX", "cutie" },
            { "XPK", "pachet" },
            { "XBO", "sticla" },
            { "XPX", "palet" },
            { "XRO", "rola" },
        };

        /// <summary>
        /// An unknown code comes back unchanged.
        /// </summary>
        public static string GetMeasurementUnit(string code)
        {
            // The null check comes first because TryGetValue throws on a null key. A null code
            // therefore comes back as null.
            return code != null && Units.TryGetValue(code, out var name) ? name : code;
        }
    }
}
