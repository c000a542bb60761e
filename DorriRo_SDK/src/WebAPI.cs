/*
 * Provides a request-building base class and three clients on it for stories, videos and friend
 * lists. WebAPI holds either a token or a username and password. GetRequest and PostRequest stamp
 * each URL with a tick count and pass the token to NetworkUtils. StoryAPI parses the story
 * catalogue from the server or from cached copies it writes after each successful fetch. VideoAPI
 * reads, likes and deletes videos, and UserAPI builds class member lists with the caller placed
 * first. Paths built from server data go through CombineWithinFolder, which throws for any that
 * resolve outside the target folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections.Specialized;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DorriRo_SDK.Models;

namespace DorriRo_SDK
{
    public class WebAPI
    {
        /// <summary>
        /// Set only by the two-argument constructor; the token constructor leaves them null.
        /// </summary>
        protected string userName;
        protected string password;
        /// <summary>
        /// Null when built with a username and password. GetRequest and PostRequest pass it in
        /// either case.
        /// </summary>
        protected string authorizationToken;
        //Login with authorization token
        public WebAPI(string token)
        {
            this.authorizationToken = token;
        }

        //Login with username/password
        public WebAPI(string usr, string pwd)
        {
            userName = usr;
            password = pwd;
        }

        protected void AddAuthentication(NameValueCollection data)
        {
            data.Add("usr", userName);
            data.Add("pw", password);
        }

        /// <summary>
        /// Joins with '?' or '&amp;' depending on whether the URL already has a query, then appends
        /// usr and pw with their values inserted as given.
        /// </summary>
        protected string AddAuthentication(string url)
        {
            if (!url.Contains("?"))
            {
                url += "?";
            }
            else
            {
                url += "&";
            }
            url += string.Format("usr={0}&pw={1}", userName, password);

            return url;
        }

        /// <summary>
        /// Appends ts set to the current UTC ticks, so repeated requests carry distinct URLs. For
        /// example, "x/stories" becomes "x/stories?ts=…" and "x?a=1" becomes "x?a=1&amp;ts=…".
        /// </summary>
        protected static string AddTimestamp(string url)
        {
            if (!url.Contains("?"))
            {
                url += "?";
            }
            else
            {
                url += "&";
            }
            url += "ts=" + DateTime.UtcNow.Ticks;

            return url;
        }

        /// <summary>
        /// Stamps the URL, reads the whole reply using the stored token, and disposes the reader.
        /// </summary>
        protected string GetRequest(string url)
        {
            url = AddTimestamp(url);
            using (var reader = NetworkUtils.ReadPage(url, 10, authorizationToken))
            {
                return reader.ReadToEnd();
            }
        }

        protected string PostRequest(string url, NameValueCollection data)
        {
            url = AddTimestamp(url);
            return NetworkUtils.PostRequest(url, data, authorizationToken);
        }

        /// <summary>
        /// Sends a JSON body, whereas the overload above sends form fields.
        /// </summary>
        protected string PostRequest(string url, string jsonData)
        {
            url = AddTimestamp(url);
            return NetworkUtils.PostJsonRequest(url, jsonData, authorizationToken);
        }
    }

    public class StoryAPI : WebAPI
    {
        public StoryAPI(string token)
            : base(token)
        {
        }

        private string StoriesURL
        {
            get { return Globals.Instance.ServerURL + "stories"; }
        }

        private string StoryFilesURL
        {
            get { return Globals.Instance.ServerURL + "stories/{0}/files"; }
        }

        /// <summary>
        /// All stories share base_url. Each thumbnail URL is base_url plus the image path, and the
        /// local thumbnail file is that same path under the stories folder. With offline set,
        /// feature downloads are checked first. The last AutoDownloadImage argument is true when
        /// the story is locked or not usable offline.
        /// </summary>
        public List<Story> GetStories(string content, bool offline)
        {
            var stories = new List<Story>();

            var json = JObject.Parse(content);
            var base_url = json["base_url"].ToString();

            var storyArray = (JArray)json["stories"];
            foreach (var sj in storyArray.ToList())
            {
                var story = new Story();
                story.ID = sj["id"].Value<int>();
                story.Name = sj["name"].Value<string>();
                story.FileName = sj["download"].Value<string>();
                story.FileID = Path.GetFileNameWithoutExtension(story.FileName);
                story.Synopsis = sj["synopsis"].Value<string>();
                story.ThumbURL = base_url + sj["image"].Value<string>();
                story.ThumbFile = CombineWithinFolder(Globals.Instance.StoriesFolder, sj["image"].Value<string>());
                story.Language = sj["language"].ToString();
                story.ReadingLevel = sj["level"].ToString();
                story.Features = sj["features"].ToString();
                // A level of "K" is stored as "0", so every level reads as a number string.
                if (story.ReadingLevel == "K")
                {
                    story.ReadingLevel = "0";
                }
                story.Locked = sj["locked"].Value<bool>();

                if (offline)
                {
                    story.CheckFeaturesDownloaded();
                }

                story.AutoImage = new AutoDownloadImage(story.ThumbURL, story.ThumbFile, story.Locked || !story.UsableOffline);

                var characters = (JArray)sj["characters"];
                foreach (var cj in characters)
                {
                    // Only character image paths have '/' turned into '\\'; the story image path
                    // is combined unchanged.
                    var c = new Character()
                    {
                        Name = cj["name"].Value<string>(),
                        ThumbURL = base_url + cj["image"].Value<string>(),
                        ThumbFile = CombineWithinFolder(Globals.Instance.StoriesFolder, cj["image"].Value<string>().Replace('/', '\\')),
                    };
                    c.AutoImage = new AutoDownloadImage(c.ThumbURL, c.ThumbFile, story.Locked || !story.UsableOffline);
                    story.Characters.Add(c);
                }

                //Reduce the character pictures if more than 6
                if (story.Characters.Count() > 6)
                {
                    foreach (var c in story.Characters)
                    {
                        c.ThumbnailSize = 72;
                    }
                }

                stories.Add(story);
            }

            return stories;
        }

        /// <summary>
        /// Resolves the folder and the combined path to absolute form and requires the result to
        /// start with the folder plus a separator, ignoring case. "img/a.png" passes, while
        /// "..\\x.png" or a rooted path throws. An empty folder stands for the current directory.
        /// The method returns the combined path, not the resolved one.
        /// </summary>
        private static string CombineWithinFolder(string folder, string relativePath)
        {
            var combined = Path.Combine(folder, relativePath);
            var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            var full = Path.GetFullPath(combined);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Invalid file path: " + relativePath);
            }
            return combined;
        }

        /// <summary>
        /// Tries the shared offline copy first and falls back to the per-user copy; if both fail,
        /// the per-user copy's error is thrown.
        /// </summary>
        public List<Story> GetStoriesOffline()
        {
            // Whichever file is read, the content is parsed with offline set, so feature downloads
            // are checked.
            string content = "";
            try
            {
                var reader = new StreamReader(Globals.Instance.CommonOfflineStoryFile);
                content = reader.ReadToEnd();
                reader.Close();
            }
            catch (Exception)
            {
                try
                {
                    var reader = new StreamReader(Globals.Instance.MyOfflineStoryFile);
                    content = reader.ReadToEnd();
                    reader.Close();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                    throw;
                }
            }

            return GetStories(content, true);
        }

        /// <summary>
        /// On status ok, the raw reply is written to both the per-user and the shared cache files
        /// that GetStoriesOffline reads. Write failures on either file are swallowed, so the parsed
        /// list is still returned. Any other status throws with the server's error text.
        /// </summary>
        public List<Story> GetStories()
        {
            var content = GetRequest(StoriesURL);

            var json = JObject.Parse(content);

            if (json["status"].ToString() == "ok")
            {
                try
                {
                    using (var writer = new StreamWriter(Globals.Instance.MyOfflineStoryFile))
                    {
                        writer.Write(content);
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                }

                try
                {
                    using (var writer = new StreamWriter(Globals.Instance.CommonOfflineStoryFile))
                    {
                        writer.Write(content);
                    }
                }
                catch (Exception)
                {
                }

                return GetStories(content, false);
            }
            else
            {
                throw new Exception("GetStories returned failed, error " + json["error"].ToString());
            }
        }

        /// <summary>
        /// Returns one RemoteFile per entry, built with the reply's shared base_url. Any status
        /// other than ok throws with the error text.
        /// </summary>
        public List<FileServerSDK.Models.RemoteFile> GetStoryFiles(int storyID)
        {
            var files = new List<FileServerSDK.Models.RemoteFile>();
            var url = string.Format(StoryFilesURL, storyID);
            url = WebAPI.AddTimestamp(url);
            var content = GetRequest(url);

            var json = JObject.Parse(content);
            if (json["status"].ToString() == "ok")
            {
                var baseURL = json["base_url"].ToString();
                var filesArray = (JArray)json["files"];
                foreach (var fj in filesArray.ToList())
                {
                    var file = FileServerSDK.Models.RemoteFile.FromJson(fj, baseURL);
                    files.Add(file);
                }
            }
            else
            {
                throw new Exception("Failed to get story files: " + json["error"].ToString());
            }

            return files;
        }
    }

    public class VideoAPI : WebAPI
    {
        public VideoAPI(string token):base(token)
        {
        }

        protected string VideoInfoURL
        {
            get { return Globals.Instance.ServerURL + "videos/{0}"; }
        }

        protected string LikeVideoURL
        {
            get { return Globals.Instance.ServerURL + "videos/{0}/like"; }
        }

        protected string DeleteVideoURL
        {
            get { return Globals.Instance.ServerURL + "videos/{0}/delete"; }
        }

        /// <summary>
        /// A reply without a status field counts as success, so only an explicit non-ok status
        /// throws.
        /// </summary>
        public Video GetVideo(int videoId)
        {
            var url = string.Format(VideoInfoURL, videoId);
            var content = GetRequest(url);

            var json = JObject.Parse(content);
            if (json["status"] == null || json["status"].ToString() == "ok")
            {
                var video = new Video()
                {
                    ID = videoId,
                    LikeCount = json["likes_count"].Value<int>(),
                    Liked = json["liked"].Value<bool>(),
                    Deletable = json["deletable"].Value<bool>(),
                };

                return video;
            }
            else
            {
                throw new Exception("GetVideoInfo API fail! " + json["error"].ToString());
            }
        }

        /// <summary>
        /// A reply without a status field returns as success. A non-ok status throws with the
        /// reply's message field.
        /// </summary>
        public void DeleteVideo(int videoId)
        {
            var url = string.Format(DeleteVideoURL, videoId);
            var content = PostRequest(url, new NameValueCollection());

            var json = JObject.Parse(content);
            if (json["status"] != null)
            {
                if (json["status"].ToString() == "ok")
                {
                    return;
                }
                else
                {
                    throw new Exception(json["message"].ToString());
                }
            }
        }

        /// <summary>
        /// Handles the reply the same way DeleteVideo does.
        /// </summary>
        public void LikeVideo(int videoId)
        {
            var url = string.Format(LikeVideoURL, videoId);
            var content = PostRequest(url, new NameValueCollection());

            var json = JObject.Parse(content);
            if (json["status"] != null)
            {
                if (json["status"].ToString() == "ok")
                {
                    return;
                }
                else
                {
                    throw new Exception(json["message"].ToString());
                }
            }
        }
    }

    public class UserAPI : WebAPI
    {
        public UserAPI(string token) : base(token)
        {
        }

        private string ListFriendsURL
        {
            get { return Globals.Instance.ServerURL + "friends"; }
        }

        /// <summary>
        /// Performs the same containment check as StoryAPI's copy, throwing for paths that resolve
        /// outside folder.
        /// </summary>
        private static string CombineWithinFolder(string folder, string relativePath)
        {
            var combined = Path.Combine(folder, relativePath);
            var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            var full = Path.GetFullPath(combined);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Invalid file path: " + relativePath);
            }
            return combined;
        }

        public List<RemoteClass> GetFriends(string tempDir, string myUserName)
        {
            var content = GetRequest(ListFriendsURL);

            var json = JObject.Parse(content);
            var classes = new List<RemoteClass>();
            if (json["status"].ToString() == "ok")
            {
                var classArray = json["classes"].ToArray();
                foreach (var classJson in classArray)
                {
                    var ID = classJson["id"].Value<int>();
                    var name = classJson["name"].ToString();

                    var remoteClass = new RemoteClass
                    {
                        ID = ID,
                        Name = name
                    };

                    classes.Add(remoteClass);

                    var members = classJson["members"].ToArray();
                    RemoteUser me = null;

                    foreach (var memberJson in members)
                    {
                        var member = new RemoteUser()
                        {
                            Username = memberJson["username"].ToString(),
                            PhotoURL = memberJson["photo"].ToString(),
                            Fullname = memberJson["full_name"].ToString(),
                            ClassID = ID,
                            ClassName = name,
                        };

                        var photoURL = member.PhotoURL;
                        var fields = photoURL.Split(new char[] { '/' });
                        var tempFile = CombineWithinFolder(tempDir, fields[fields.Length - 1]);
                        member.AutoImage = new AutoDownloadImage(member.PhotoURL, tempFile, false);

                        if (member.Username.ToLower() != myUserName.ToLower())
                        {
                            remoteClass.Members.Add(member);
                        }
                        else
                        {
                            me = member;
                        }
                    }

                    // OrderBy is stable, so members with equal full names keep the server's order.
                    remoteClass.Members = remoteClass.Members.OrderBy(f => f.Fullname).ToList();
                    if (me != null)
                    {
                        remoteClass.Members.Insert(0, me);
                    }
                }

                return classes;
            }
            else
            {
                throw new Exception("GetFriends API fail: " + json["error"].ToString());
            }
        }
    }
}
