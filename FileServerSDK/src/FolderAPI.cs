/*
 * Fetches the file listing of a remote folder with a GET request, rejects any reply whose status
 * is not "ok", and turns each entry of the reply's files array into a RemoteFile built with the
 * reply's base_url.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FileServerSDK.Models;
namespace FileServerSDK {
    public class FolderAPI : WebAPI {
        string serverUrl;
        public FolderAPI(string serverUrl, string token) : base(token) {
            this.serverUrl = serverUrl;
            if (serverUrl.EndsWith("/")) {
                this.serverUrl = serverUrl.Substring(0, serverUrl.Length - 1);
            }
        }

        /// <summary>
        /// The files of a remote folder, with their names and server times.
        /// </summary>
        public List<RemoteFile> GetListOfFiles(string remoteFolder) {
            var json = JObject.Parse(GetRequest(serverUrl + "/folders/" + remoteFolder));
            // A failed reply must carry an error field, whose text becomes the exception message.
            if (json["status"].ToString() != "ok") {
                throw new Exception("GetListOfFiles failed: " + json["error"].ToString());
            }
            var files = new List<RemoteFile>();
            foreach (var fj in (JArray)json["files"]) {
                files.Add(RemoteFile.FromJson(fj, json["base_url"].ToString()));
            }
            return files;
        }
    }
}
