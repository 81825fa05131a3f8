/*
 * Compares firmware version strings parsed with System.Version, which throws on null or malformed
 * text. GetLastOta picks the newest entry of a list, and the two-pair checks weigh a device's esp
 * and stm versions together, so neither part decides the result alone.
 */
using prilalin.lorremex.common.Responses;

namespace prilalin.lorremex.services.Helpers
{
    public static class OtaHelper
    {
        /// <summary>
        /// Sorts by major, minor and build only, so entries that differ just in revision keep their
        /// input order, because LINQ ordering is stable. An empty array gives null. An unset build
        /// counts as -1, so "1.2" sorts below "1.2.0".
        /// </summary>
        public static OTAResponse? GetLastOta(OTAResponse[] ota) =>
            ota
                .Select(s => new { Version = new Version(s.Version), Ota = s })
                .OrderByDescending(s => s.Version.Major)
                .ThenByDescending(s => s.Version.Minor)
                .ThenByDescending(s => s.Version.Build)
                .FirstOrDefault()?.Ota;

        /// <summary>
        /// Null or empty input returns false rather than throwing. Unset parts compare as -1, so
        /// "1.2" does not equal "1.2.0".
        /// </summary>
        public static bool IsEqualVersion(string v1, string v2)
        {
            if (string.IsNullOrEmpty(v1) || string.IsNullOrEmpty(v2))
            {
                return false;
            }

            var version1 = new Version(v1);
            var version2 = new Version(v2);

            return version1.CompareTo(version2) == 0;
        }

        /// <summary>
        /// True when neither part is lower and at least one is higher. For example, esp 2.0 vs 1.9
        /// with stm 1.0 vs 1.0 is true, but esp 2.0 vs 1.9 with stm 0.9 vs 1.0 is false.
        /// </summary>
        public static bool IsGreaterOtaVersion(string esp1, string stm1, string esp2, string stm2)
        {
            var espversion1 = new Version(esp1);
            var stmversion1 = new Version(stm1);

            var espversion2 = new Version(esp2);
            var stmversion2 = new Version(stm2);

            if ((espversion1.CompareTo(espversion2) == 0 && stmversion1.CompareTo(stmversion2) > 0) ||
                espversion1.CompareTo(espversion2) > 0 && stmversion1.CompareTo(stmversion2) == 0 ||
                espversion1.CompareTo(espversion2) > 0 && stmversion1.CompareTo(stmversion2) > 0)
                return true;

            return false;
        }

        /// <summary>
        /// The four cases together mean both parts are equal or higher, so a single lower part
        /// gives false.
        /// </summary>
        public static bool IsGreaterOrEqualOtaVersion(string esp1, string stm1, string esp2, string stm2)
        {
            var espversion1 = new Version(esp1);
            var stmversion1 = new Version(stm1);
            var espversion2 = new Version(esp2);
            var stmversion2 = new Version(stm2);

            if (espversion1.CompareTo(espversion2) == 0 && stmversion1.CompareTo(stmversion2) == 0
            || espversion1.CompareTo(espversion2) == 0 && stmversion1.CompareTo(stmversion2) > 0
            || espversion1.CompareTo(espversion2) > 0 && stmversion1.CompareTo(stmversion2) == 0
            || espversion1.CompareTo(espversion2) > 0 && stmversion1.CompareTo(stmversion2) > 0) return true;

            return false;
        }
    }
}
