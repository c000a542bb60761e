using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace DorriRo_SDK
{
    /// <summary>
    /// Requests to the web API, with "Authorization: Token &lt;token&gt;" when there is a token. GET and form
    /// POST are the file server client's own.
    /// </summary>
    public static class NetworkUtils
    {
        public static StreamReader ReadPage(string url, int timeout, string token)
        {
            return FileServerSDK.NetworkUtils.ReadPage(url, timeout, token ?? "");
        }

        public static string PostRequest(string url, NameValueCollection data, string token)
        {
            return FileServerSDK.NetworkUtils.PostRequest(url, data, token ?? "");
        }

        public static string PostJsonRequest(string url, string json, string token)
        {
            using (var client = new WebClient() { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                if (!string.IsNullOrEmpty(token))
                {
                    client.Headers[HttpRequestHeader.Authorization] = "Token " + token;
                }
                return client.UploadString(url, json);
            }
        }

        /// <summary>
        /// GET with the signed-in account's token.
        /// </summary>
        public static string GetRequestWithToken(string url)
        {
            using (var reader = ReadPage(url, 10, Account.Instance.Token))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
