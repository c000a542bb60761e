using System;
using Newtonsoft.Json;
namespace FileServerSDK {
    public class FolderAPI : WebAPI {
        string serverUrl;
        public FolderAPI(string serverUrl, string token) : base(token) {
            this.serverUrl = serverUrl;
            // Strips one trailing slash so later paths can be appended with a single separator.
            if (serverUrl.EndsWith("/")) {
                this.serverUrl = serverUrl.Substring(0, serverUrl.Length - 1);
            }
        }
    }
}
