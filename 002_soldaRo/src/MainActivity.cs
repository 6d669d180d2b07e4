/*
 * Android entry activity that starts the Forms app and handles the intent it was launched with.
 * For a soldaro link, the id query parameter is stored through TelegramBotService before the app
 * loads, and after loading, navigation is cleared to a new LoaderView. Any other viewed URI is
 * read whole as text and imported.
 */
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using soldaRo.Services;
using soldaRo.Views;

namespace soldaRo.Droid
{
    [Activity(Label = "soldaRo", MainLauncher = true)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            if (Intent?.Data?.Scheme == "soldaro")
            {
                // The id is stored before LoadApplication, so it is already set when the App is
                // built.
                TelegramBotService.SetTelegramId(Intent.Data.GetQueryParameter("id"));
            }

            LoadApplication(new App());
            OpenIntent(Intent);
        }

        // A settings file opened with the app (.iikoinfo2 export or old plist), or the bot's link soldaro://telegram?id=...
        private async void OpenIntent(Intent intent)
        {
            if (intent?.Action != Intent.ActionView || intent.Data == null)
            {
                return;
            }

            if (intent.Data.Scheme == "soldaro")
            {
                NavigationService.Instance.NavigationWithClear(new LoaderView(true));
                return;
            }

            string content;
            using (var reader = new StreamReader(ContentResolver.OpenInputStream(intent.Data)))
            {
                content = reader.ReadToEnd();
            }

            // The test is case-sensitive: a path ending in .IIKOINFO2 goes to ImportOldAsync.
            if (intent.Data.Path.EndsWith(".iikoinfo2"))
            {
                await ImportSettingsService.Instance.ImportAsync(content);
            }
            else
            {
                await ImportSettingsService.Instance.ImportOldAsync(content);
            }
        }
    }
}
