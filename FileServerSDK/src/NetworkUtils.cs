/*
 * Thin HTTP helpers over HttpWebRequest. Both helpers build the request through CreateRequest,
 * which adds the token header. ReadPage then returns a reader on a GET reply, and PostRequest
 * sends a URL-encoded form and returns the whole reply as text.
 */
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace FileServerSDK
{
    public static class NetworkUtils
    {
        static HttpWebRequest CreateRequest(string url, string token)
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            // Same header as FileAPI.UploadData: none at all for an empty token.
            if (token != "")
            {
                request.Headers.Add("Authorization", "Token " + token);
            }
            return request;
        }

        /// <summary>
        /// GET; timeout in seconds.
        /// </summary>
        public static StreamReader ReadPage(string url, int timeout, string token)
        {
            HttpWebRequest request = CreateRequest(url, token);
            // Seconds become milliseconds: a timeout of 30 becomes 30000.
            request.Timeout = timeout * 1000;
            // The caller owns the returned reader and must dispose it, which also closes the
            // response stream.
            return new StreamReader(request.GetResponse().GetResponseStream(), Encoding.UTF8);
        }

        /// <summary>
        /// POST of a form (application/x-www-form-urlencoded); returns the reply text.
        /// </summary>
        public static string PostRequest(string url, NameValueCollection data, string token)
        {
            HttpWebRequest request = CreateRequest(url, token);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            StringBuilder sb = new StringBuilder();
            foreach (string key in data.AllKeys)
            {
                // Keys and values are encoded separately and joined with & from the second pair
                // on; name "a b" with value "x&y" adds a+b=x%26y.
                sb.Append(sb.Length == 0 ? "" : "&").Append(WebUtility.UrlEncode(key)).Append('=').Append(WebUtility.UrlEncode(data[key]));
            }
            byte[] body = Encoding.UTF8.GetBytes(sb.ToString());
            // ContentLength is the byte count of the UTF-8 body, not its character count, so
            // non-ASCII values are counted correctly.
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            using (StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
