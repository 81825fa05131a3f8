/*
 * Culture codes for the supported languages. Because these are const, their values are copied into
 * calling assemblies at build time, so changing one means rebuilding every caller.
 */
namespace prilalin.lorremex.services.Services
{
    public static class PrilalinLanguages
    {
        public const string Italian = "it-IT";
        public const string French = "fr-FR";
        public const string Spanish = "es-ES";
        public const string English = "en-US";
        public const string Portuguese = "pt-PT";
        public const string German = "de-DE";
        public const string Polish = "pl-PL";
    }
}
