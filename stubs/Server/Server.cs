// Stand-in for the maker's servers (the file server that FileServerSDK calls, FileServer.cs, and the web API
// that DorriRo_SDK calls, WebApi.cs), which cannot be had here. One HttpListener on 127.0.0.1; state lives in a
// data folder.
// Usage: mono Server.exe <port> [dataFolder]
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public partial class Server
    {
        HttpListener listener;
        string dataDir;

        static void Main(string[] args)
        {
            var server = new Server();
            server.Start(int.Parse(args[0]), args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/ (data: " + server.dataDir + "); Ctrl+C stops.");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port, string dataDir)
        {
            this.dataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(this.dataDir);
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath).Trim('/');
                try
                {
                    // Files and WebApi take the path (no leading "/", no query) and return false when it is not theirs.
                    if (!Files(ctx, path) && !WebApi(ctx, path))
                        Reply(ctx, Error("Not found"), 404);
                }
                catch (Exception e)
                {
                    try { Reply(ctx, Error(e.Message), 500); } catch (Exception) { }
                }
            }
        }

        // Path of a data folder entry (created with its folders).
        protected string DataPath(params string[] parts)
        {
            string path = Path.Combine(dataDir, Path.Combine(parts));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        protected static string BaseUrl(HttpListenerContext ctx)
        {
            return "http://" + ctx.Request.Url.Authority + "/";
        }

        // The token of "Authorization: Token <token>", or null when none was sent.
        protected static string Token(HttpListenerContext ctx)
        {
            string header = ctx.Request.Headers["Authorization"];
            return header != null && header.StartsWith("Token ") && header.Length > 6 ? header.Substring(6) : null;
        }

        protected static JObject Error(string message)
        {
            return new JObject { ["status"] = "error", ["error"] = message };
        }

        protected static void Reply(HttpListenerContext ctx, JToken json, int status = 200)
        {
            ctx.Response.ContentType = "application/json";
            Reply(ctx, Encoding.UTF8.GetBytes(json.ToString()), status);
        }

        protected static void Reply(HttpListenerContext ctx, byte[] data, int status = 200)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }

        protected static byte[] Body(HttpListenerContext ctx)
        {
            var ms = new MemoryStream();
            ctx.Request.InputStream.CopyTo(ms);
            return ms.ToArray();
        }

        // An application/x-www-form-urlencoded body.
        protected static NameValueCollection Form(HttpListenerContext ctx)
        {
            var form = new NameValueCollection();
            foreach (string pair in Encoding.UTF8.GetString(Body(ctx)).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split(new[] { '=' }, 2);
                form[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "";
            }
            return form;
        }

        // The bytes of the first part of a multipart/form-data body.
        protected static byte[] MultipartFile(HttpListenerContext ctx)
        {
            string boundary = ctx.Request.ContentType.Substring(ctx.Request.ContentType.IndexOf("boundary=") + 9);
            byte[] body = Body(ctx);
            // Headers are ASCII/UTF-8; Latin1 keeps one char per byte so indexes stay byte positions.
            string text = Encoding.GetEncoding(28591).GetString(body);
            int start = text.IndexOf("\r\n\r\n") + 4;
            int end = text.LastIndexOf("\r\n--" + boundary);
            byte[] data = new byte[end - start];
            Array.Copy(body, start, data, 0, data.Length);
            return data;
        }
    }
}
