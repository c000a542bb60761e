using System.Collections.Specialized;
using Newtonsoft.Json.Linq;

namespace DorriRo_SDK
{
    /// <summary>
    /// Logs what the user does (an activity such as "act", "quiz" or "video", the story, and data such as a
    /// score) with the app's version.
    /// </summary>
    public class ActivityAPI : WebAPI
    {
        private string version;

        public ActivityAPI(string token, string version) : base(token)
        {
            this.version = version;
        }

        private string LogURL
        {
            get { return Globals.Instance.ServerURL + "activities"; }
        }

        public void Log(string activity, int storyID, string data)
        {
            var form = new NameValueCollection();
            form.Add("activity", activity);
            form.Add("story_id", storyID.ToString());
            form.Add("data", data);
            form.Add("version", version);
            var json = JObject.Parse(PostRequest(LogURL, form));
            if (json["status"].ToString() != "ok")
            {
                throw new System.Exception("Log API fail: " + json["error"].ToString());
            }
        }
    }
}
