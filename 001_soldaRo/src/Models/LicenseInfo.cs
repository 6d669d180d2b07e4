/*
 * Holds seven integer counts and a version string describing a license; no logic is attached.
 */
namespace soldaRo.Models
{
    public class LicenseInfo
    {
        public int RMS { get; set; }

        public int Rest5 { get; set; }

        public int Rest10 { get; set; }

        public int Rest50 { get; set; }

        public int Olap { get; set; }

        public int TelegramBot { get; set; }

        public int MarketCount { get; set; }

        public string Version { get; set; }
    }
}
