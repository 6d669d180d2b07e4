// Stands in for Xamarin.Essentials FileSystem and FilePicker: folders under the data folder, the picked file chosen by the host.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        // The host names the data folder through this environment variable, read on each call.
        public const string DataFolderVariable = "SOLDARO_DATA_DIR";

        public static string CacheDirectory => Ensure(Path.Combine(DataFolder, "cache"));

        internal static string DataFolder =>
            Ensure(Environment.GetEnvironmentVariable(DataFolderVariable) is string dir && dir.Length > 0 ? dir : Path.Combine(Path.GetTempPath(), "soldaRo"));

        private static string Ensure(string dir)
        {
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    public static class FilePicker
    {
        // The host's choice; a null answer (or no host) means the user cancelled.
        public static Func<PickOptions, FileResult> HostPick { get; set; }

        public static Task<FileResult> PickAsync(PickOptions options = null) => Task.FromResult(HostPick?.Invoke(options));
    }

    public class PickOptions
    {
        public static PickOptions Images { get; } = new PickOptions();
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }
}
