using System;
using System.Collections.Specialized;
using System.Diagnostics;

namespace DorriRo_SDK
{
    /// <summary>
    /// Sends an error report with the app's version. It is called while an error is being handled, so a
    /// report that cannot be sent is only traced.
    /// </summary>
    public class BugsAPI : WebAPI
    {
        private string version;

        public BugsAPI(string token, string version) : base(token)
        {
            this.version = version;
        }

        private string SubmitURL
        {
            get { return Globals.Instance.ServerURL + "bugs"; }
        }

        public void Submit(string title, string text)
        {
            var form = new NameValueCollection();
            form.Add("title", title);
            form.Add("text", text);
            form.Add("version", version);
            try
            {
                Trace.WriteLine("Bug report: " + PostRequest(SubmitURL, form));
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Bug report not sent: " + ex.Message);
            }
        }
    }
}
