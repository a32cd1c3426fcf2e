namespace eFacturaManager.Common.Utilities
{
    /// <summary>
    /// Names of Romania's counties (ISO 3166-2:RO codes) and of Bucharest's sectors, in plain
    /// ASCII.
    /// </summary>
    public static class AdministrativeUnitsHelper
    {
        private static readonly Dictionary<string, string> Counties = new(StringComparer.OrdinalIgnoreCase)
        {
            { "RO-AB", "Alba" }, { "RO-AR", "Arad" }, { "RO-AG", "Arges" }, { "RO-BC", "Bacau" },
            { "RO-BH", "Bihor" }, { "RO-BN", "Bistrita-Nasaud" }, { "RO-BT", "Botosani" },
            { "RO-BV", "Brasov" }, { "RO-BR", "Braila" }, { "RO-B", "Bucuresti" }, { "RO-BZ", "Buzau" },
            { "RO-CS", "Caras-Severin" }, { "RO-CL", "Calarasi" }, { "RO-CJ", "Cluj" },
            { "RO-CT", "Constanta" }, { "RO-CV", "Covasna" }, { "RO-DB", "Dambovita" }, { "RO-DJ", "Dolj" },
            { "RO-GL", "Galati" }, { "RO-GR", "Giurgiu" }, { "RO-GJ", "Gorj" }, { "RO-HR", "Harghita" },
            { "RO-HD", "Hunedoara" }, { "RO-IL", "Ialomita" }, { "RO-IS", "Iasi" }, { "RO-IF", "Ilfov" },
            { "RO-MM", "Maramures" }, { "RO-MH", "Mehedinti" }, { "RO-MS", "Mures" }, { "RO-NT", "Neamt" },
            { "RO-OT", "Olt" }, { "RO-PH", "Prahova" }, { "RO-SM", "Satu Mare" }, { "RO-SJ", "Salaj" },
            { "RO-SB", "Sibiu" }, { "RO-SV", "Suceava" }, { "RO-TR", "Teleorman" }, { "RO-TM", "Timis" },
            { "RO-TL", "Tulcea" }, { "RO-VS", "Vaslui" }, { "RO-VL", "Valcea" }, { "RO-VN", "Vrancea" },
        };

        /// <summary>
        /// A code that is not a county's comes back unchanged.
        /// </summary>
        public static string GetCountyName(string code)
        {
            return code != null && Counties.TryGetValue(code, out var name) ? name : code;
        }

        /// <summary>
        /// SECTOR1 to SECTOR6 give "Sector 1" to "Sector 6"; any other city comes back unchanged.
        /// </summary>
        public static string GetSectorName(string city)
        {
            if (city != null && city.Length == 7 && city.StartsWith("SECTOR", StringComparison.OrdinalIgnoreCase)
                && city[6] >= '1' && city[6] <= '6')
            {
                return "Sector " + city[6];
            }

            return city;
        }
    }
}
