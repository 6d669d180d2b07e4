// Stands in for Syncfusion.Licensing (not served here): the key is kept and unlocks nothing.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static string Key { get; private set; }

        public static void RegisterLicense(string key)
        {
            Key = key;
        }
    }
}

// Stands in for Syncfusion.DataSource: IndicatorsViewModel only imports these namespaces (its calls are LINQ), so each
// holds one type and no extension methods.
namespace Syncfusion.DataSource
{
    public enum LiveDataUpdateMode
    {
        Default,
        AllowDataShaping
    }
}

namespace Syncfusion.DataSource.Extensions
{
    public static class DataSourceExtensions
    {
    }
}
