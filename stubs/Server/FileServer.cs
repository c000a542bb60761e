// Stand-in for the maker's file server as FileServerSDK calls it: chunked upload (create, upload_part,
// resume), delete, download, and folder listing. Each file is <data>/files/<guid>.json (name, folder, size,
// created_time) beside <guid>.bin (the bytes received so far).
using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public partial class Server
    {
        bool Files(HttpListenerContext ctx, string path)
        {
            string[] p = path.Split('/');
            bool post = ctx.Request.HttpMethod == "POST";
            if (p[0] == "files" && p.Length == 2 && !post)
            {
                // GET files/{guid}: the download_link given by files/create
                JObject meta = FileMeta(p[1]);
                if (meta == null)
                    Reply(ctx, Error("No such file"), 404);
                else
                    Reply(ctx, File.ReadAllBytes(DataPath("files", p[1] + ".bin")));
                return true;
            }
            if (p[0] == "folders" && p.Length > 2 && p[2] != "" && !post)
            {
                // GET folders/{folder}/{name}: a listed file by its name
                JToken file = ListFolder(p[1]).FirstOrDefault(f => (string)f["name"] == string.Join("/", p.Skip(2)));
                if (file == null)
                    Reply(ctx, Error("No such file"), 404);
                else
                    Reply(ctx, File.ReadAllBytes(DataPath("files", file["guid"] + ".bin")));
                return true;
            }
            if (p[0] != "files" && p[0] != "folders")
                return false;
            if (Token(ctx) == null)
            {
                Reply(ctx, Error("Authentication credentials were not provided."));
                return true;
            }
            if (p[0] == "folders")
            {
                // GET folders/{folder}: the complete files of a folder, each fetched at base_url + name
                var files = new JArray(ListFolder(p[1]).Select(f => new JObject { ["name"] = f["name"], ["created_time"] = f["created_time"] }));
                Reply(ctx, new JObject { ["status"] = "ok", ["base_url"] = BaseUrl(ctx) + "folders/" + Uri.EscapeDataString(p[1]) + "/", ["files"] = files });
            }
            else if (path == "files/create")
            {
                var form = Form(ctx);
                string guid = Guid.NewGuid().ToString("N");
                File.WriteAllBytes(DataPath("files", guid + ".bin"), new byte[0]);
                var meta = new JObject { ["guid"] = guid, ["name"] = form["file_name"], ["folder"] = form["folder_guid"] ?? "", ["size"] = long.Parse(form["file_size"]), ["created_time"] = form["created_time"] };
                File.WriteAllText(DataPath("files", guid + ".json"), meta.ToString());
                Reply(ctx, new JObject { ["status"] = "ok", ["GUID"] = guid, ["download_link"] = BaseUrl(ctx) + "files/" + guid });
            }
            else if (p.Length == 3 && p[1] == "resume")
            {
                Reply(ctx, FileMeta(p[2]) == null ? Error("No such file") : new JObject { ["status"] = "ok", ["offset"] = Received(p[2]) });
            }
            else if (p.Length == 3 && p[2] == "delete")
            {
                if (FileMeta(p[1]) == null)
                {
                    Reply(ctx, Error("No such file"));
                    return true;
                }
                File.Delete(DataPath("files", p[1] + ".json"));
                File.Delete(DataPath("files", p[1] + ".bin"));
                Reply(ctx, new JObject { ["status"] = "ok" });
            }
            else if (p.Length == 4 && p[2] == "upload_part")
            {
                // The part is written at the offset of the URL; every value of the reply is a string.
                if (FileMeta(p[1]) == null)
                {
                    Reply(ctx, Error("No such file"));
                    return true;
                }
                byte[] data = MultipartFile(ctx);
                using (var stream = new FileStream(DataPath("files", p[1] + ".bin"), FileMode.Open))
                {
                    stream.Position = long.Parse(p[3]);
                    stream.Write(data, 0, data.Length);
                }
                Reply(ctx, new JObject { ["status"] = "ok" });
            }
            else
                return false;
            return true;
        }

        JObject FileMeta(string guid)
        {
            Guid g;
            string file = DataPath("files", guid + ".json");
            return Guid.TryParse(guid, out g) && File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : null;
        }

        long Received(string guid)
        {
            return new FileInfo(DataPath("files", guid + ".bin")).Length;
        }

        // The complete uploads in a folder (metadata), the newest of each name only.
        protected JObject[] ListFolder(string folder)
        {
            return Directory.GetFiles(Path.GetDirectoryName(DataPath("files", "x")), "*.json")
                .Select(f => JObject.Parse(File.ReadAllText(f)))
                .Where(m => (string)m["folder"] == folder && Received((string)m["guid"]) == (long)m["size"])
                .OrderByDescending(m => File.GetLastWriteTimeUtc(DataPath("files", m["guid"] + ".bin")))
                .GroupBy(m => (string)m["name"]).Select(g => g.First()).ToArray();
        }
    }
}
