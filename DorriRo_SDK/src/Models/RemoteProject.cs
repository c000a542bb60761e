/*
 * Describes a project stored on a server: its identifiers, owner, dates, recorded counts and two
 * name dictionaries. Most members are plain properties; only FileServer alters what it stores.
 */
using System;
using System.Collections.Generic;

namespace DorriRo_SDK.Models
{
    public class RemoteProject
    {
        string fileServer = "http://media.example/";

        private Dictionary<string,string> actorNames = new Dictionary<string,string>();

        private Dictionary<string,string> remoteUserNames = new Dictionary<string,string>();

        long retoldId;

        public long ProjectID {get;set;}

        public string StoryFile {get;set;}

        public long RetoldID  {
            get
            {
                return retoldId;
            }
            set
            {
                retoldId = value;
            }
        }

        public string FolderID {get;set;}

        public string Name {get;set;}

        public string Owner {get;set;}

        public string OwnerFullName {get;set;}

        public DateTime LastUpdated {get;set;}

        public string CreationDateString {get;set;}

        public DateTime CreationDate {get;set;}

        /// <summary>
        /// The setter appends '/' when it is missing, so "host/media" becomes "host/media/". A null
        /// value throws on EndsWith, and the field's initial value does not pass through this
        /// setter.
        /// </summary>
        public string FileServer {
            get
            {
                return fileServer;
            }
            set
            {
                fileServer = value;
                if (!fileServer.EndsWith("/"))
                {
                    fileServer += "/";
                }
            }
        }

        public int RecordedScenes { get; set; }
        public int RecordedCharacters { get; set; }

        /// <summary>
        /// Both dictionaries start empty, and their setters replace the stored reference with the
        /// given one.
        /// </summary>
        public Dictionary<string, string> ActorNames
        {
            get 
            {
                return actorNames;
            }
            set
            {
                actorNames = value;
            }
        }

        public Dictionary<string, string> RemoteUserNames
        {
            get
            {
                return remoteUserNames;
            }
            set
            {
                remoteUserNames = value;
            }
        }

        public bool IsDownloaded { get; set; }
    }
}
