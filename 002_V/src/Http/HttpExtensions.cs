/*
 * HttpClient helpers that send bodies as UTF-8 application/json built with Json.NET and read JSON
 * responses back, plus a reader for a response's Set-Cookie headers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace V.Http
{
    /// <summary>
    /// The JSON (Json.NET) and cookie helpers the HTTP client calls.
    /// </summary>
    public static class HttpExtensions
    {
        /// <summary>
        /// Every JSON body passes through here, so all sends use UTF-8 with the application/json
        /// media type.
        /// </summary>
        static StringContent Json(string json) => new StringContent(json, Encoding.UTF8, "application/json");

        public static async Task<T> ReadAsJsonAsync<T>(this HttpContent content)
        {
            // Reads the whole body into a string before parsing it.
            return JsonConvert.DeserializeObject<T>(await content.ReadAsStringAsync());
        }

        public static Task<HttpResponseMessage> PostAsJsonAsync<T>(this HttpClient client, string url, T value, bool indented)
        {
            // indented selects Formatting.Indented for readable bodies; otherwise the JSON is
            // compact.
            return client.PostAsync(url, Json(JsonConvert.SerializeObject(value, indented ? Formatting.Indented : Formatting.None)));
        }

        public static Task<HttpResponseMessage> PatchAsync(this HttpClient client, string url)
        {
            // Sends a PATCH request with no body.
            return client.PatchAsync(url, null);
        }

        public static Task<HttpResponseMessage> PatchJsonAsync<T>(this HttpClient client, string url, T value)
        {
            // Serialized compactly with Json.NET's default settings.
            return client.PatchAsync(url, Json(JsonConvert.SerializeObject(value)));
        }

        public static Task<HttpResponseMessage> PutAsStringAsync(this HttpClient client, string url, string json)
        {
            // The string is sent as it is, so the caller must supply valid JSON.
            return client.PutAsync(url, Json(json));
        }

        /// <summary>
        /// The cookies the response sets for the given address, by name.
        /// </summary>
        public static Dictionary<string, string> Cookies(this HttpResponseMessage response, Uri uri)
        {
            // A fresh container per call parses each Set-Cookie header against uri, so cookie
            // domain and path rules decide which cookies are kept.
            var container = new CookieContainer();
            if (response.Headers.TryGetValues("Set-Cookie", out var values))
            {
                foreach (var value in values)
                {
                    container.SetCookies(uri, value);
                }
            }
            // Only cookies that match uri are returned, keyed by cookie name.
            return container.GetCookies(uri).Cast<Cookie>().ToDictionary(x => x.Name, x => x.Value);
        }
    }
}
