// Stands in for Xamarin.Essentials Share and Launcher: requests are handed to the host.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Share
    {
        public static event Action<ShareFileRequest> Requested;

        /// <summary>
        /// Only raises Requested and returns; Xamarin.Essentials opens the platform share sheet
        /// instead.
        /// </summary>
        public static Task RequestAsync(ShareFileRequest request)
        {
            Requested?.Invoke(request);
            return Task.CompletedTask;
        }
    }

    public class ShareFileRequest
    {
        public ShareFileRequest()
        {
        }

        public ShareFileRequest(string title, ShareFile file)
        {
            Title = title;
            File = file;
        }

        public string Title { get; set; }

        public ShareFile File { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath, string contentType = null)
        {
            FullPath = fullPath;
            ContentType = contentType;
        }

        public string FullPath { get; }

        public string ContentType { get; }
    }

    public static class Launcher
    {
        // Whether some app on the phone takes the link; by default only web links.
        public static Func<string, bool> CanOpen { get; set; } = uri => uri.StartsWith("http://") || uri.StartsWith("https://");

        public static event Action<string> Opened;

        /// <summary>
        /// Only raises Opened, without consulting CanOpen; Xamarin.Essentials has the platform open
        /// the URI.
        /// </summary>
        public static Task OpenAsync(string uri)
        {
            Opened?.Invoke(uri);
            return Task.CompletedTask;
        }

        public static Task<bool> TryOpenAsync(string uri)
        {
            if (!CanOpen(uri))
            {
                return Task.FromResult(false);
            }
            Opened?.Invoke(uri);
            return Task.FromResult(true);
        }
    }
}
