// Stand-in for the maker's web API as DorriRo_SDK calls it (Globals.ServerURL): sign-in, account, stories and
// their files, videos, friends, feeds, projects, the latest version, activity logs and bug reports. State is kept in
// the data folder: users, classes, stories, projects, videos, activities and bugs (<name>.json, arrays), software.json
// (the latest version per sku), and stories/ (<FileID>.xml and <FileID>/..., as the app keeps them).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public partial class Server
    {
        const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
        const int FeedPageSize = 10;
        static readonly string[] WebApiRoots = { "login", "account", "stories", "media", "videos", "friends", "feeds", "projects", "software", "activities", "bugs" };

        bool WebApi(HttpListenerContext ctx, string path)
        {
            string[] p = path.Split('/');
            if (!WebApiRoots.Contains(p[0]))
                return false;
            bool post = ctx.Request.HttpMethod == "POST";
            JArray users = Table("users");
            string token = Token(ctx);
            JToken me = users.FirstOrDefault(u => token != null && (string)u["token"] == token);
            if (p[0] == "login")
            {
                var form = Form(ctx);
                JToken user = users.FirstOrDefault(u => (string)u["username"] == form["usr"] && (string)u["password"] == form["pw"]);
                if (user == null)
                {
                    Reply(ctx, Refuse("Wrong user name or password."));
                    return true;
                }
                if ((string)user["token"] == null)
                {
                    user["token"] = Guid.NewGuid().ToString("N");
                    Save("users", users);
                }
                Reply(ctx, new JObject { ["status"] = "ok", ["token"] = user["token"] });
            }
            else if (p[0] == "media" && p[1] == "stories")
            {
                // GET media/stories/<path>: a story file or picture
                string root = Path.Combine(dataDir, "stories") + Path.DirectorySeparatorChar;
                string file = Path.GetFullPath(root + string.Join("/", p.Skip(2)));
                if (file.StartsWith(root) && File.Exists(file))
                    Reply(ctx, File.ReadAllBytes(file));
                else
                    Reply(ctx, Refuse("No such file"), 404);
            }
            else if (p[0] == "software")
            {
                // GET software/latest[?sku=]: no sign-in
                Reply(ctx, JObject.Parse(File.ReadAllText(DataPath("software.json")))[ctx.Request.QueryString["sku"] ?? ""]);
            }
            else if (p[0] == "bugs")
            {
                // A report may come before sign-in.
                var form = Form(ctx);
                Append("bugs", new JObject { ["username"] = me?["username"] ?? "", ["title"] = form["title"], ["text"] = form["text"], ["version"] = form["version"], ["time"] = Now() });
                Reply(ctx, Ok());
            }
            else if (me == null)
                Reply(ctx, Refuse("Authentication credentials were not provided."));
            else if (p[0] == "activities")
            {
                var form = Form(ctx);
                Append("activities", new JObject { ["username"] = me["username"], ["activity"] = form["activity"], ["story_id"] = int.Parse(form["story_id"]), ["data"] = form["data"], ["version"] = form["version"], ["time"] = Now() });
                Reply(ctx, Ok());
            }
            else if (path == "account")
            {
                var account = Ok();
                foreach (string key in new[] { "username", "full_name", "email", "school", "role", "photo" })
                    account[key] = me[key];
                account["file_server"] = BaseUrl(ctx);
                account["classes"] = MyClasses(me);
                Reply(ctx, account);
            }
            else if (path == "account/update")
            {
                var form = Form(ctx);
                me["full_name"] = form["full_name"];
                me["email"] = form["email"];
                if (form["photo"] != "")
                    me["photo"] = form["photo"];
                Save("users", users);
                Reply(ctx, Ok());
            }
            else if (path == "stories")
                Reply(ctx, Ok(new JObject { ["base_url"] = BaseUrl(ctx) + "media/stories/", ["stories"] = Table("stories") }));
            else if (p[0] == "stories" && p.Length == 3 && p[2] == "files")
            {
                // The story's XML and the files of its folder, by their paths in the stories folder.
                JToken story = Table("stories").FirstOrDefault(s => (string)s["id"] == p[1]);
                if (story == null)
                {
                    Reply(ctx, Refuse("No such story"));
                    return true;
                }
                string fileId = Path.GetFileNameWithoutExtension((string)story["download"]);
                string root = Path.Combine(dataDir, "stories");
                var files = Directory.GetFiles(root, "*", SearchOption.AllDirectories)
                    .Select(f => f.Substring(root.Length + 1).Replace('\\', '/'))
                    .Where(n => n == fileId + ".xml" || n.StartsWith(fileId + "/"))
                    .Select(n => new JObject { ["name"] = n, ["created_time"] = File.GetLastWriteTimeUtc(Path.Combine(root, n)).ToString(TimeFormat, CultureInfo.InvariantCulture) });
                Reply(ctx, Ok(new JObject { ["base_url"] = BaseUrl(ctx) + "media/stories/", ["files"] = new JArray(files) }));
            }
            else if (p[0] == "videos" && p.Length > 1)
                Video(ctx, p, post, me);
            else if (path == "friends")
            {
                // The user's classes with their members
                var classes = MyClasses(me);
                foreach (var cls in classes)
                    cls["members"] = new JArray(Members(users, (int)cls["id"]).Select(u => new JObject { ["username"] = u["username"], ["photo"] = u["photo"], ["full_name"] = u["full_name"] }));
                Reply(ctx, Ok(new JObject { ["classes"] = classes }));
            }
            else if (p[0] == "feeds" && p.Length > 1)
                Feeds(ctx, path, p, me, users);
            else if (p[0] == "projects")
                Projects(ctx, p, post, me, users);
            else
                return false;
            return true;
        }

        void Video(HttpListenerContext ctx, string[] p, bool post, JToken me)
        {
            JArray videos = Table("videos");
            JToken video = videos.FirstOrDefault(v => (string)v["id"] == p[1]);
            if (video == null)
            {
                Reply(ctx, Refuse("No such video"));
                return;
            }
            var likes = (JArray)video["likes"];
            bool liked = likes.Any(u => (string)u == (string)me["username"]);
            bool deletable = (string)video["owner"] == (string)me["username"] || (string)me["role"] == "teacher";
            if (!post)
            {
                Reply(ctx, Ok(new JObject { ["likes_count"] = likes.Count, ["liked"] = liked, ["deletable"] = deletable }));
                return;
            }
            if (p[2] == "like" && !liked)
                likes.Add(me["username"]);
            else if (p[2] == "delete" && deletable)
                video.Remove();
            else if (p[2] == "delete")
            {
                Reply(ctx, Refuse("You cannot delete this video."));
                return;
            }
            Save("videos", videos);
            Reply(ctx, Ok());
        }

        // feeds/all, feeds/mine (own or acted in), feeds/favourite (liked), feeds/classes/{id}; newest first, ?page=
        void Feeds(HttpListenerContext ctx, string path, string[] p, JToken me, JArray users)
        {
            JArray projects = Table("projects");
            string user = (string)me["username"];
            var classMembers = p.Length > 2 ? Members(users, int.Parse(p[2])).Select(u => (string)u["username"]).ToList() : new List<string>();
            var feeds = Table("videos").Select(v => new { Video = v, Project = projects.FirstOrDefault(pr => (int)pr["id"] == (int)v["project_id"]) })
                .Where(f => f.Project != null).Where(f => p[1] == "all"
                    || p[1] == "mine" && ((string)f.Video["owner"] == user || f.Project["casting"].Any(c => (string)c["username"] == user))
                    || p[1] == "favourite" && f.Video["likes"].Any(u => (string)u == user)
                    || p[1] == "classes" && classMembers.Contains((string)f.Video["owner"]))
                .OrderByDescending(f => (string)f.Video["published_on"]).ToList();
            int page = int.Parse(ctx.Request.QueryString["page"] ?? "1");
            var results = feeds.Skip((page - 1) * FeedPageSize).Take(FeedPageSize).Select(f =>
            {
                var casting = f.Project["casting"];
                string owner = (string)f.Project["owner_fullname"];
                return new JObject
                {
                    ["project"] = new JObject
                    {
                        ["id"] = f.Project["id"], ["name"] = f.Project["name"], ["owner_name"] = owner, ["type"] = ProjectType(f.Project),
                        ["members"] = new JArray(new[] { owner }.Concat(casting.Select(c => (string)c["fullname"]))),
                        ["casting"] = new JArray(casting.Select(c => new JObject { ["full_name"] = c["fullname"], ["photo"] = (string)users.FirstOrDefault(u => (string)u["username"] == (string)c["username"])?["photo"] ?? "" })),
                    },
                    ["thumb"] = f.Video["thumb"], ["when"] = f.Video["published_on"], ["comment_count"] = f.Video["comment_count"], ["video"] = f.Video["id"],
                };
            });
            var reply = new JObject { ["results"] = new JArray(results) };
            if (feeds.Count > page * FeedPageSize)
                reply["next"] = BaseUrl(ctx) + path + "?page=" + (page + 1);
            Reply(ctx, reply);
        }

        void Projects(HttpListenerContext ctx, string[] p, bool post, JToken me, JArray users)
        {
            JArray projects = Table("projects");
            string user = (string)me["username"];
            if (p.Length == 1 || p[1] == "invited")
            {
                // projects/[?created_after=]: own projects and those the user opened; projects/invited: others' projects
                // the user acts in and has not opened
                string after = ctx.Request.QueryString["created_after"] ?? "";
                var list = projects.Where(pr => p.Length == 1
                    ? ((string)pr["owner"] == user || pr["opened"].Any(u => (string)u == user)) && string.CompareOrdinal((string)pr["created_on"], after) > 0
                    : (string)pr["owner"] != user && pr["casting"].Any(c => (string)c["username"] == user) && !pr["opened"].Any(u => (string)u == user));
                Reply(ctx, Ok(new JObject { ["projects"] = new JArray(list.Select(pr => ProjectJson(ctx, pr))) }));
                return;
            }
            if (p[1] == "create")
            {
                var form = Form(ctx);
                long id = projects.Select(pr => (long)pr["id"]).DefaultIfEmpty(0).Max() + 1;
                var project = new JObject
                {
                    ["id"] = id, ["story_file"] = form["story_file"], ["name"] = form["project_name"], ["owner"] = user, ["owner_fullname"] = me["full_name"],
                    ["last_updated"] = Now(), ["created_on"] = Now(), ["folder_id"] = Guid.NewGuid().ToString("N"), ["casting"] = new JArray(), ["opened"] = new JArray(),
                };
                projects.Add(project);
                Save("projects", projects);
                Reply(ctx, Ok(new JObject { ["project_id"] = id, ["project_owner"] = me["full_name"], ["project_name"] = project["name"], ["file_server"] = BaseUrl(ctx), ["folder_id"] = project["folder_id"] }));
                return;
            }
            JToken found = projects.FirstOrDefault(pr => (string)pr["id"] == p[1]);
            if (found == null)
            {
                Reply(ctx, Refuse("No such project"));
                return;
            }
            if (!post)
            {
                Reply(ctx, Ok(new JObject { ["project"] = ProjectJson(ctx, found) }));
                return;
            }
            if (p[2] == "remove")
                found.Remove();
            else if (p[2] == "open" && !found["opened"].Any(u => (string)u == user))
                ((JArray)found["opened"]).Add(user);
            else if (p[2] == "publish")
            {
                JArray videos = Table("videos");
                videos.Add(new JObject
                {
                    ["id"] = videos.Select(v => (int)v["id"]).DefaultIfEmpty(0).Max() + 1, ["project_id"] = found["id"], ["owner"] = user,
                    ["published_on"] = Now(), ["likes"] = new JArray(), ["comment_count"] = 0, ["thumb"] = "",
                });
                Save("videos", videos);
            }
            else if (p[2] == "casting")
            {
                // {"<character>": "<username>" or "@<actor name>"}
                var cast = JObject.Parse(Encoding.UTF8.GetString(Body(ctx)));
                found["casting"] = new JArray(cast.Properties().Select(c =>
                {
                    string v = (string)c.Value;
                    JToken u = users.FirstOrDefault(x => (string)x["username"] == v);
                    return new JObject { ["character"] = c.Name, ["username"] = v.StartsWith("@") ? "" : v, ["fullname"] = v.StartsWith("@") ? v.Substring(1) : (string)u?["full_name"] ?? v };
                }));
            }
            if (p[2] != "remove")
                found["last_updated"] = Now();
            Save("projects", projects);
            Reply(ctx, Ok());
        }

        // A Speak project is named "<FileID> - Speak" by the app.
        static string ProjectType(JToken project)
        {
            return ((string)project["name"]).EndsWith(" - Speak") ? "Speak" : "Act";
        }

        JObject ProjectJson(HttpListenerContext ctx, JToken project)
        {
            var json = (JObject)project.DeepClone();
            json["file_server"] = BaseUrl(ctx);
            return json;
        }

        JArray MyClasses(JToken me)
        {
            return new JArray(Table("classes").Where(c => me["classes"].Any(id => (int)id == (int)c["id"])));
        }

        static IEnumerable<JToken> Members(JArray users, int classId)
        {
            return users.Where(u => u["classes"].Any(id => (int)id == classId));
        }

        JArray Table(string name)
        {
            string file = DataPath(name + ".json");
            return File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
        }

        void Save(string name, JArray table)
        {
            File.WriteAllText(DataPath(name + ".json"), table.ToString());
        }

        void Append(string name, JObject entry)
        {
            JArray table = Table(name);
            table.Add(entry);
            Save(name, table);
        }

        static string Now()
        {
            return DateTime.UtcNow.ToString(TimeFormat, CultureInfo.InvariantCulture);
        }

        static JObject Ok(JObject json = null)
        {
            json = json ?? new JObject();
            json["status"] = "ok";
            return json;
        }

        // The SDK reads "error", except the video calls, which read "message".
        static JObject Refuse(string message)
        {
            var json = Error(message);
            json["message"] = message;
            return json;
        }
    }
}
