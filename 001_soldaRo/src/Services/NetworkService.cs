/*
 * Talks to the server set in the app settings. LoginAsync sends the login and the SHA-1 hash of
 * the password to the auth endpoint and keeps the returned key in _key, which later calls put into
 * their URLs; LogoutAsync clears it. Every request goes through SendAsync, which puts the current
 * server's base address before relative URLs and reports failures in a RequestResult instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using soldaRo.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Xamarin.Forms;

namespace soldaRo.Services
{
    public class NetworkService
    {
        private const string ServerInfoUrl = "resto/get_server_info.jsp?encoding=UTF-8";
        private static readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings { ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() } };
        private readonly HttpClient _client = new HttpClient();
        /// <summary>
        /// Session key from the last login to the settings' server; a failed login stores null, so
        /// it is null whenever the instance is logged out.
        /// </summary>
        private string _key;

        public static NetworkService Instance => DependencyService.Resolve<NetworkService>();

        public string LastHttpErrorText { get; set; }

        public string GetCurrentKey() => _key;

        public string GetServerHost() => GetServerHost(SettingsService.Instance.ApplicationSettings.Server);

        public async Task<bool> LoginAsync() => (_key = await LoginAsync(SettingsService.Instance.ApplicationSettings.Server)) != null;

        public async Task LogoutAsync()
        {
            // The key is cleared before the request, so the instance counts as logged out at once
            // even if the logout call fails.
            var key = _key;
            _key = null;
            if (key != null)
            {
                await SendGetRequestAsync<string>($"resto/api/logout?key={key}");
            }
        }

        public async Task<bool> CheckServerAsync() => (await SendGetRequestAsync<string>(ServerInfoUrl)).IsSuccess;

        public async Task<LicenseInfo> GetLicenseInfoAsync(ServerSettingsModel server = null)
        {
            var host = GetServerHost(server ?? SettingsService.Instance.ApplicationSettings.Server);
            // Without a server argument the current session key is used; with one, a separate
            // login to that server supplies the key and _key is left alone.
            var key = server == null ? _key : await LoginAsync(server);
            var info = (await SendGetRequestAsync<LicenseInfo>($"{host}resto/api/licence/info?key={key}")).Result;
            // A failed request or a null body falls back to the server-info XML, keeping only its
            // version element.
            if (info == null)
            {
                var serverInfo = await SendGetRequestAsync<string>(host + ServerInfoUrl);
                info = new LicenseInfo { Version = serverInfo.IsSuccess ? XElement.Parse(serverInfo.Result).Element("version")?.Value : null };
            }

            // Only the current server's info is saved; for another server the session opened above
            // is closed again.
            if (server == null)
                SettingsService.Instance.SaveLicenseInfo(info);
            else
                await SendGetRequestAsync<string>($"{host}resto/api/logout?key={key}");
            return info;
        }

        public async Task<IList<NomenklaturaItemModel>> GetNomenklaturaAsync() => (await SendGetRequestAsync<List<NomenklaturaItemModel>>($"resto/api/v2/entities/products/list?key={_key}")).Result;

        public Task<RequestResult<T>> SendGetRequestAsync<T>(string url) => SendAsync<T>(url, null);

        public Task<RequestResult<TRes>> PostAsync<TReq, TRes>(string url, TReq body) => SendAsync<TRes>(url, new StringContent(JsonConvert.SerializeObject(body, _jsonSettings), Encoding.UTF8, "application/json"));

        public Task<RequestResult<TRes>> PostAsync<TRes>(string url, HttpContent content) => SendAsync<TRes>(url, content);

        private static string GetServerHost(ServerSettingsModel server) => $"{(server.UseHttps ? "https" : "http")}://{server.Host}:{server.Port}/";

        private async Task<string> LoginAsync(ServerSettingsModel server)
        {
            // The password goes out as the 40-character lowercase hex SHA-1 of its UTF-8 bytes; a
            // null password is hashed as an empty string.
            var hash = string.Concat(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(server.Pwd ?? "")).Select(x => x.ToString("x2")));
            var result = await SendGetRequestAsync<string>($"{GetServerHost(server)}resto/api/auth?login={Uri.EscapeDataString(server.Login ?? "")}&pass={hash}");
            LastHttpErrorText = result.ErrorDescription;
            return result.IsSuccess ? result.Result : null;
        }

        private async Task<RequestResult<T>> SendAsync<T>(string url, HttpContent content)
        {
            var result = new RequestResult<T>();
            try
            {
                // A URL containing "://" is used as given; anything else is taken as a path on the
                // current settings' server.
                url = url.Contains("://") ? url : GetServerHost() + url;
                var response = content == null ? await _client.GetAsync(url) : await _client.PostAsync(url, content);
                var text = await response.Content.ReadAsStringAsync();
                result.StatusCode = response.StatusCode;
                if (!response.IsSuccessStatusCode)
                {
                    result.ErrorDescription = text;
                    return result;
                }

                // For T string the raw body is returned as is, which is how keys and XML pass
                // through; other types are parsed as JSON, without the camel-case settings used
                // for request bodies.
                result.Result = typeof(T) == typeof(string) ? (T)(object)text : JsonConvert.DeserializeObject<T>(text);
                result.IsSuccess = true;
            }
            catch (Exception ex)
            {
                result.ErrorDescription = ex.Message;
            }
            return result;
        }
    }
}
