/*
 * Uploads a local file to a file server in 512 KB chunks on a background thread, and raises
 * initializing, resuming, started, progress, completed, canceled and error events. When the upload
 * already has a server GUID, it resumes from the offset the server reports. WebAPI holds the
 * authorization token and adds a timestamp query parameter to requests sent through GetRequest and
 * PostRequest; FileAPI builds on it. UploadAsync starts UploadThread, which opens a session with
 * NewUploadSession or ResumeUploadSession, then reads the file from ClientFileInfo.Offset and
 * sends each chunk with UploadData. ClientFileInfo, errorMessage, WorkerThread and IsCanceling are
 * shared between the caller's thread and the worker, while DeleteFile stands apart from the upload
 * state.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.Specialized;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using FileServerSDK.Models;

namespace FileServerSDK
{
    /// <summary>
    /// Event payload built either with an error message or with a progress fraction, depending on
    /// which constructor is used.
    /// </summary>
    public class UploadEventArgs : EventArgs
    {
        /// <summary>
        /// Server error message occured during the upload
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// Value between 0.0~1.0, 1.0: upload complete
        /// </summary>
        public double Progress { get; set; }

        /// <summary>
        /// If the upload progress is complete
        /// </summary>
        public bool IsCompleted { get; set; }

        /// <summary>
        /// True only for instances built with a non-null error string; progress-only instances
        /// leave Error null.
        /// </summary>
        public bool HasError
        {
            get
            {
                return Error != null;
            }
        }

        public UploadEventArgs(string error)
        {
            this.Error = error;
        }

        /// <summary>
        /// Progress is the uploaded fraction, for example 524288 bytes sent of 1,048,576 gives 0.5.
        /// </summary>
        public UploadEventArgs(double progress)
        {
            this.Progress = progress;
        }
    }

    /// <summary>
    /// Base for server calls that need the token; GetRequest and PostRequest route every request
    /// through AddTimestamp first.
    /// </summary>
    public class WebAPI
    {
        /// <summary>
        /// An empty token makes UploadData skip the Authorization header; the GET and POST helpers
        /// hand it to NetworkUtils as is.
        /// </summary>
        protected string authorizationToken = "";

        public WebAPI(string token)
        {
            authorizationToken = token;
        }

        /// <summary>
        /// Adds "ts=" with the current UTC tick count, using "&amp;" when the URL already has a
        /// query, so "a?b=1" becomes "a?b=1&amp;ts=&lt;ticks&gt;" and each request URL differs.
        /// </summary>
        private string AddTimestamp(string url)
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

        protected string GetRequest(string url)
        {
            url = AddTimestamp(url);

            // The reader is closed by hand after ReadToEnd, so an exception while reading leaves
            // it open and propagates to the caller.
            StreamReader stream = NetworkUtils.ReadPage(url, 10, authorizationToken);
            string strResult = stream.ReadToEnd();
            stream.Close();

            return strResult;
        }

        protected string PostRequest(string url, NameValueCollection data)
        {
            url = AddTimestamp(url);

            return NetworkUtils.PostRequest(url, data, authorizationToken);
        }

    }

    /// <summary>
    /// Only one upload runs per instance at a time, and its state lives in ClientFileInfo so a
    /// later call can resume it.
    /// </summary>
    public class FileAPI : WebAPI
    {
        // 512KB
        private const int FileSegmentLength = 524288;

        /// <summary>
        /// Paths are built by plain concatenation such as serverUrl + "files/create", so the base
        /// must end with a slash.
        /// </summary>
        private string serverUrl;
        /// <summary>
        /// Holds the text of the last failure, set by the session and chunk methods or by caught
        /// exceptions, and passed to UploadErrorOccured.
        /// </summary>
        private string errorMessage;

        /// <summary>
        /// Carries path, length, offset and server GUID between calls; a non-null Guid makes the
        /// next UploadThread resume instead of starting over.
        /// </summary>
        public UploadInfo ClientFileInfo { get; set; }

        /// <summary>
        /// Set by UploadAsync and cleared by the worker itself on every exit, so IsBusy reflects
        /// whether a thread is still running.
        /// </summary>
        public Thread WorkerThread { get; private set; }
        public bool IsBusy
        {
            get
            {
                return this.WorkerThread != null;
            }
        }

        /// <summary>
        /// Written by Cancel on the caller's thread and read by the worker before each chunk, so
        /// the chunk in flight still finishes.
        /// </summary>
        public bool IsCanceling { get; set; }

        /// <summary>
        /// All upload events are raised on the worker thread, so handlers that touch UI must
        /// marshal back themselves.
        /// </summary>
        public event EventHandler<UploadEventArgs> UploadErrorOccured;
        public event EventHandler<UploadEventArgs> UploadStarted;
        public event EventHandler<UploadEventArgs> UploadCompleted;
        public event EventHandler<UploadEventArgs> UploadCanceled;
        public event EventHandler<UploadEventArgs> UploadProgressUpdated;
        public event EventHandler<UploadEventArgs> UploadInitalizing;
        public event EventHandler<UploadEventArgs> UploadResuming;

        public FileAPI(string serverUrl, string token)
            : base(token)
        {
            this.serverUrl = serverUrl;
        }

        /// <summary>
        /// Returns false and does nothing while another upload runs.
        /// </summary>
        public bool UploadAsync(string filePath, string remoteFolderGUID, string remoteFileName)
        {
            if (WorkerThread != null)
            {
                return false;
            }

            IsCanceling = false;

            // Passing null for filePath keeps the existing ClientFileInfo; since that object keeps
            // its Guid from an earlier session, the thread takes the resume path.
            if (filePath != null)
            {
                ClientFileInfo = new UploadInfo(filePath, remoteFileName);
            }

            ParameterizedThreadStart start = new ParameterizedThreadStart(UploadThread);
            WorkerThread = new Thread(start);

            // The folder GUID reaches the thread as its start parameter and is only used when a
            // new session is created.
            WorkerThread.Start(remoteFolderGUID);

            return true;
        }

        public void Cancel()
        {
            if (!IsBusy)
            {
                return;
            }

            IsCanceling = true;
        }

        /// <summary>
        /// Runs the full upload on the worker: opens or resumes a session, sends chunks in order,
        /// then reports the outcome through events.
        /// </summary>
        protected void UploadThread(object param)
        {
            string folder = (string)param;

            // A null Guid means no server session exists yet, so one is created; otherwise the
            // server is asked where to continue.
            if (ClientFileInfo.Guid == null)
            {
                // Fresh upload
                if (UploadInitalizing != null)
                {
                    UploadInitalizing(this, new UploadEventArgs(0.0));
                }

                // Prepare for upload
                if (!NewUploadSession(folder))
                {
                    if (UploadErrorOccured != null)
                    {
                        UploadErrorOccured(this, new UploadEventArgs(errorMessage));
                    }

                    // Clearing the thread on early failure makes IsBusy false so the caller can
                    // retry with UploadAsync.
                    WorkerThread = null;

                    return;
                }

                if (UploadStarted != null)
                {
                    UploadStarted(this, new UploadEventArgs(0.0));
                }
            }
            else
            {
                // Resume upload
                if (UploadResuming != null)
                {
                    UploadResuming(this, new UploadEventArgs(0.0));
                }

                // Get server file offset
                if (!ResumeUploadSession())
                {
                    if (UploadErrorOccured != null)
                    {
                        UploadErrorOccured(this, new UploadEventArgs(errorMessage));
                    }

                    WorkerThread = null;

                    return;
                }

                if (UploadStarted != null)
                {
                    // Starting progress comes from the server offset, for example 524288 of
                    // 1,048,576 bytes gives 0.5.
                    UploadStarted(this, new UploadEventArgs((double)ClientFileInfo.Offset / ClientFileInfo.ContentLength));
                }
            }

            // Kept outside the try so the finally block closes the stream only if File.OpenRead
            // succeeded.
            FileStream stream = null;
            try
            {
                stream = File.OpenRead(ClientFileInfo.ContentPath);
                // Skips the bytes the server already holds, so a resumed upload continues at the
                // server's offset.
                stream.Seek(ClientFileInfo.Offset, SeekOrigin.Begin);
                BinaryReader reader = new BinaryReader(stream);

                while (ClientFileInfo.Offset < ClientFileInfo.ContentLength && !IsCanceling)
                {
                    // Break out if we are caneled
                    if (IsCanceling)
                    {
                        this.WorkerThread = null;
                        break;
                    }

                    // Read file and upload
                    long leftSize = ClientFileInfo.ContentLength - ClientFileInfo.Offset;
                    long readSize = leftSize;

                    // For a 1,200,000 byte file, this gives chunks of 524288, 524288 and then
                    // 151424 bytes.
                    if (leftSize > FileSegmentLength)
                    {
                        readSize = FileSegmentLength;
                    }

                    // The cast to int cannot overflow, because readSize is capped at
                    // FileSegmentLength. ReadBytes returns fewer bytes than asked if the file
                    // shrank; that fails the upload before a short chunk is sent.
                    byte[] data = reader.ReadBytes((int)readSize);
                    if (data.Length < readSize)
                    {
                        // Caught below, which raises the error event and leaves Offset short of
                        // ContentLength, so no completed event follows.
                        throw new EndOfStreamException();
                    }

                    // On failure the loop stops with Offset unchanged; the error event fires only
                    // when a handler is attached.
                    if (!UploadData(data))
                    {
                        if (UploadErrorOccured == null)
                        {
                            break;
                        }

                        UploadErrorOccured(this, new UploadEventArgs(errorMessage));

                        break;
                    }

                    // The offset advances only after the server accepts the chunk, so it always
                    // matches what the server has stored.
                    ClientFileInfo.Offset += readSize;

                    if (UploadProgressUpdated != null)
                    {
                        UploadProgressUpdated(this, new UploadEventArgs((double)ClientFileInfo.Offset / ClientFileInfo.ContentLength));
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from opening, seeking, reading or uploading ends the loop here and
                // is reported through the error event.
                Trace.WriteLine(e.Message);
                Trace.WriteLine(e.ToString());
                errorMessage = e.Message;

                if (UploadErrorOccured != null)
                {
                    UploadErrorOccured(this, new UploadEventArgs(errorMessage));
                }
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }

            // IsBusy turns false before the completed or canceled event, so a handler that
            // restarts the upload from it is not refused, and this thread leaves the new one alone.
            WorkerThread = null;

            // Cancel takes precedence: if Cancel is called after the last chunk is sent,
            // UploadCanceled fires with progress 1.0 instead of UploadCompleted.
            if (IsCanceling)
            {
                // User canceled upload
                if (UploadCanceled != null)
                {
                    UploadCanceled(this, new UploadEventArgs((double)ClientFileInfo.Offset / ClientFileInfo.ContentLength));
                }
            }
            else if (ClientFileInfo.Offset == ClientFileInfo.ContentLength)
            {
                if (UploadCompleted != null)
                {
                    UploadCompleted(this, new UploadEventArgs(1.0));
                }
            }
        }

        /// <summary>
        /// Posts file_size, file_name, created_time and an optional folder_guid, and on status "ok"
        /// stores the returned GUID and optional download link in ClientFileInfo.
        /// </summary>
        protected bool NewUploadSession(string remoteFolderGUID)
        {
            // Files-Create-NewUploadSession
            string strPath = serverUrl + "files/create";

            Trace.WriteLine("New upload: " + strPath + " folder: " + remoteFolderGUID);

            try
            {
                NameValueCollection data = new NameValueCollection();
                string localFilePath = ClientFileInfo.ContentPath;

                data.Add("file_size", this.ClientFileInfo.ContentLength.ToString());

                UTF8Encoding utf8Encoding = new UTF8Encoding();
                string strFileName = ClientFileInfo.RemoteFileName;

                // Only an empty string falls back to the local file's name; a null remote name is
                // sent unchanged.
                if (strFileName == "")
                {
                    strFileName = Path.GetFileName(localFilePath);
                }
                string utf8FileName = utf8Encoding.GetString(utf8Encoding.GetBytes(strFileName));
                data.Add("file_name", utf8FileName);

                // The timestamp is the local file's last write time in UTC, formatted like
                // "2000-01-31 13:05:09".
                string strTime = string.Format("{0:yyyy-MM-dd HH:mm:ss}", File.GetLastWriteTimeUtc(localFilePath));
                Trace.WriteLine("strTime = " + strTime);

                data.Add("created_time", strTime);

                if (!string.IsNullOrEmpty(remoteFolderGUID))
                {
                    data.Add("folder_guid", remoteFolderGUID);
                }

                string jsonResult = PostRequest(strPath, data);
                JObject result = JObject.Parse(jsonResult);

                // A reply without "status" throws inside the try, so the method returns false with
                // the exception message as errorMessage.
                if ((result["status"]).ToString() == "ok")
                {
                    ClientFileInfo.Guid = (result["GUID"]).ToString();
                    if (result["download_link"] != null)
                    {
                        ClientFileInfo.Link = (result["download_link"]).ToString();
                    }
                    return true;
                }

                errorMessage = (result["error"]).ToString();
                Trace.WriteLine("NewUploadSession Remote API failed " + errorMessage);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                Trace.WriteLine(e.ToString());
                errorMessage = e.Message;
            }

            return false;
        }

        /// <summary>
        /// Sends one chunk as a hand-built multipart/form-data POST; the current Offset in the URL
        /// tells the server where the chunk belongs.
        /// </summary>
        private bool UploadData(byte[] data)
        {
            string strPath = string.Format("{0}files/{1}/upload_part/{2}", serverUrl, ClientFileInfo.Guid, ClientFileInfo.Offset);
            HttpWebRequest request = WebRequest.Create(strPath) as HttpWebRequest;

            request.KeepAlive = true;
            request.Method = "POST";
            request.Accept = "text/html,application/xhtml+xml,*/*";

            // The boundary is built from the local clock's ticks in hex, so it changes from one
            // request to the next.
            string boundary = "----------" + DateTime.Now.Ticks.ToString("x", CultureInfo.InvariantCulture);
            request.ContentType = "multipart/form-data; boundary=" + boundary;

            if (authorizationToken != "")
            {
                request.PreAuthenticate = true;
                request.Headers.Add("Authorization", "Token " + authorizationToken);
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("--{0}\r\n", boundary);
            // The part's filename is the local file's name, not the remote name chosen for the
            // session.
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n", "file", Path.GetFileName(ClientFileInfo.ContentPath));
            sb.AppendFormat("Content-Type: {0}\r\n\r\n", ClientFileInfo.ContentType);
            byte[] preValue = Encoding.UTF8.GetBytes(sb.ToString());
            byte[] postValue = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");

            // ContentLength must equal the total of the three writes below, or the request stream
            // rejects the body.
            request.ContentLength = preValue.Length + data.Length + postValue.Length;

            try
            {
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(preValue, 0, preValue.Length);
                    stream.Write(data, 0, data.Length);
                    stream.Write(postValue, 0, postValue.Length);
                }

                // GetResponse throws WebException on HTTP error statuses, which the catch turns
                // into errorMessage and a false result.
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;

                StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                string jsonResult = sr.ReadToEnd();
                sr.Close();

                Dictionary<string, string> resultPackage = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonResult);
                if (resultPackage["status"] == "ok")
                {
                    return true;
                }

                // If the reply has no "error" key the lookup throws, and the catch stores that
                // exception's message instead.
                errorMessage = resultPackage["error"];
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                Trace.WriteLine(e.ToString());
                errorMessage = e.Message;
            }

            return false;
        }

        /// <summary>
        /// Sends the file's total length to the session's resume endpoint and takes the server's
        /// stored byte count as the new Offset.
        /// </summary>
        protected bool ResumeUploadSession()
        {
            // Files-Resume
            string strPath = serverUrl + "files/resume/" + ClientFileInfo.Guid;

            try
            {
                NameValueCollection data = new NameValueCollection();

                data.Add("ContentLength", ClientFileInfo.ContentLength.ToString());

                string jsonResult = PostRequest(strPath, data);
                JObject result = JObject.Parse(jsonResult);

                if ((result["status"]).ToString() == "ok")
                {
                    // UploadThread seeks the file to this value, so the server's answer decides
                    // which bytes are sent next.
                    ClientFileInfo.Offset = Convert.ToInt64(result["offset"]);
                    return true;
                }

                errorMessage = (result["error"]).ToString();
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                Trace.WriteLine(e.ToString());
                errorMessage = e.Message;
            }

            return false;
        }

        /// <summary>
        /// Delete uploaded file
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public bool DeleteFile(string guid)
        {
            try
            {
                // Uses only the given GUID, not ClientFileInfo, so it can run whether or not an
                // upload is active.
                string strPath = string.Format("{0}files/{1}/delete", serverUrl, guid);

                NameValueCollection data = new NameValueCollection();

                string jsonResult = PostRequest(strPath, data);
                JObject result = JObject.Parse(jsonResult);

                if ((result["status"]).ToString() == "ok")
                {
                    return true;
                }

                Trace.WriteLine("RemoveFile API error: " + (result["error"]).ToString());

                return false;
            }
            catch (Exception e)
            {
                // Exceptions are logged to Trace and turned into a false result, the same as a
                // non-ok status.
                Trace.WriteLine(e.Message + "\r\n" + e.ToString());
            }

            return false;
        }
    }
}
