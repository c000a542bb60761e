/*
 * Wraps the server's project endpoints. Each method builds a URL from the server base address in
 * Globals, sends a GET or POST through the inherited WebAPI request helpers, and parses the JSON
 * reply with Json.NET. The read methods check that "status" is "ok" and turn each project object
 * into a RemoteProject through the shared FromJsonToken mapper; otherwise they throw with the
 * server's "error" text. Remove, publish and open post an empty form and return nothing.
 * SetCasting builds a JSON object of character-to-person pairs by hand and posts it as the request
 * body.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using DorriRo_SDK.Models;

namespace DorriRo_SDK
{
    public class ProjectAPI: WebAPI
    {
        /// <summary>
        /// These are recomputed from Globals.Instance.ServerURL on every access, so a changed
        /// server address is used from the next call on. The path is concatenated directly, so the
        /// base URL needs its trailing separator. Templates with {0} are filled with a project ID
        /// through string.Format.
        /// </summary>
        protected string ListProjectsURL { get { return Globals.Instance.ServerURL + "projects/"; } }
        protected string ListInvitedProjectsURL { get { return Globals.Instance.ServerURL + "projects/invited"; } }
        protected string ProjectDetailsURL { get { return Globals.Instance.ServerURL + "projects/{0}"; } }
        protected string CreateProjectURL { get { return Globals.Instance.ServerURL + "projects/create"; } }
        protected string RemoveProjectURL { get { return Globals.Instance.ServerURL + "projects/{0}/remove"; } }
        protected string PublishProjectURL { get { return Globals.Instance.ServerURL + "projects/{0}/publish"; } }
        protected string OpenProjectURL { get { return Globals.Instance.ServerURL + "projects/{0}/open"; } }
        protected string SetProjectCastingURL { get { return Globals.Instance.ServerURL + "projects/{0}/casting"; } }

		public ProjectAPI( string token ): base( token ) {}
        
        public RemoteProject GetProject( long projectID )
        {
            // For example, project ID 42 gives the base URL followed by "projects/42".
            string url = string.Format( ProjectDetailsURL, projectID );
            
			string response = GetRequest( url );
            
            JObject json = JObject.Parse( response );
            
            // A reply without a "status" key gives a null token here, and calling ToString on it
            // throws NullReferenceException rather than the API exception below.
            if( json[ "status" ].ToString() == "ok" )
            {
                return FromJsonToken( json[ "project" ] );
            }
            else // must be error
            {
                throw new Exception( "GetProject API fail: " + json[ "error" ].ToString() );
            }
        }

        /// <summary>
        /// Shared by GetProject, GetProjects and GetInvitedProjects to map one project object onto
        /// a RemoteProject. Both dates must match "yyyy-MM-dd HH:mm:ss" exactly under the invariant
        /// culture, or ParseExact throws FormatException. The raw creation text is also kept in
        /// CreationDateString.
        /// </summary>
        private RemoteProject FromJsonToken( JToken item )
        {
            RemoteProject rp = new RemoteProject()
            {
               StoryFile = item[ "story_file" ].ToString(),
               ProjectID = item[ "id" ].Value< long >(),
               Owner = item[ "owner" ].ToString(),
               OwnerFullName = item[ "owner_fullname" ].ToString(),
               Name = item[ "name" ].ToString(),
               LastUpdated = DateTime.ParseExact( item[ "last_updated" ].ToString(), "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture ),
               CreationDate = DateTime.ParseExact( item[ "created_on" ].ToString(), "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture ),
               CreationDateString = item[ "created_on" ].ToString(),
               FileServer = item[ "file_server" ].ToString(),
               FolderID = item[ "folder_id" ].ToString()
            };

            // The casting array is optional. Each entry fills two maps keyed by character name,
            // one for the display name and one for the account name.
            if( item[ "casting" ] != null )
            {
                var castItems = item[ "casting" ].ToArray();
                foreach( var castItem in castItems )
                {
                    string userName = castItem[ "username" ].ToString();
                    string fullName = castItem[ "fullname" ].ToString();
                    string characterName = castItem[ "character" ].ToString();
                    
                    // Indexer assignment means a repeated character name overwrites the earlier
                    // entry, so the last entry for that character is kept.
                    rp.ActorNames[ characterName ] = fullName;
                    rp.RemoteUserNames[ characterName ] = userName;
                }
            }
            
            // A retold ID overrides the story file read above. For example, retold_id 7 turns
            // StoryFile into "Retold7".
            if( item[ "retold_id" ] != null )
            {
                rp.RetoldID = item[ "retold_id" ].Value< long >();
                rp.StoryFile = "Retold" + rp.RetoldID;
            }
            
            return rp;
        }

        /// <summary>
        /// The default empty string adds no filter. Any other value is appended directly as the
        /// created_after query parameter.
        /// </summary>
        public List<RemoteProject> GetProjects( string createdAfter = "" )
        {
            string url = this.ListProjectsURL;
            
            if( createdAfter != "" )
            {
                url += "?created_after=" + createdAfter;
            }
            
            string response = GetRequest( url );
			
            List< RemoteProject > resultList = new List< RemoteProject >();
            JObject json = JObject.Parse( response );
            
            if( json[ "status" ].ToString() == "ok" )
            {
                // Every element of the "projects" array is mapped in order. An empty array gives
                // an empty list, not an exception.
                var items = json[ "projects" ].ToArray();
                foreach( var item in items )
                {
                    RemoteProject rp = FromJsonToken( item );

                    resultList.Add( rp );
                }
                System.Diagnostics.Trace.WriteLine( "Remote projects count: " + resultList.Count );
                return resultList;
            }
            else // must be error
            {
                throw new Exception( "GetProjects API fail: " + json[ "error" ].ToString() );
            }
        }

        /// <summary>
        /// Same parsing path as GetProjects, but it uses the invited-projects endpoint and has no
        /// filter.
        /// </summary>
        public List< RemoteProject > GetInvitedProjects()
        {
            string url = this.ListInvitedProjectsURL;
			
            string response = GetRequest( url );
			
            List< RemoteProject > resultList = new List< RemoteProject >();
            JObject json = JObject.Parse( response );
            
            if( json[ "status" ].ToString() == "ok" )
            {
                var items = json[ "projects" ].ToArray();
                foreach( var item in items )
                {
                    RemoteProject rp = FromJsonToken( item );
                    
                    resultList.Add( rp );
                }
                System.Diagnostics.Trace.WriteLine( "Remote projects count: " + resultList.Count );
                return resultList;
            }
            else // must be error
            {
                throw new Exception( "GetInvitedProjects API fail: " + json[ "error" ].ToString() );
            }
        }
        
        public RemoteProject CreateProject( string storyFile, string projectName )
        {
            // The two form fields are sent as a POST form to the create endpoint.
            NameValueCollection data = new NameValueCollection();
            data.Add( "story_file", storyFile );
            data.Add( "project_name", projectName );
            
            string response = PostRequest( CreateProjectURL, data );
            JObject json = JObject.Parse( response );
            
            if( json[ "status" ].ToString() == "ok" )
            {
                // The result is built locally, not through FromJsonToken. StoryFile comes from the
                // argument, and Owner comes from the logged-in Account. Both dates are set to the
                // client's local DateTime.Now, while the name, owner full name and storage
                // location come from the reply. CreationDateString and the casting maps are not
                // filled here.
                RemoteProject rp = new RemoteProject()
                {
                    StoryFile = storyFile,
                    ProjectID = json[ "project_id" ].Value< long >(),
                    Owner = Account.Instance.UserName,
                    OwnerFullName = json[ "project_owner" ].ToString(),
                    Name = json[ "project_name" ].ToString(),
                    LastUpdated = DateTime.Now,
                    CreationDate = DateTime.Now,
                    FileServer = json[ "file_server" ].ToString(),
                    FolderID = json[ "folder_id" ].ToString()
                };
                return rp;
            }
            else // must be error
            {
                // Unlike the other methods, the server's error text is thrown without a method
                // prefix.
                throw new Exception( json[ "error" ].ToString() );
            }
        }

        public void RemoveProject( RemoteProject rp )
        {
            // Posts an empty form to the project's remove URL. The raw reply is written to the
            // trace log.
            string url = string.Format( RemoveProjectURL, rp.ProjectID );
            NameValueCollection data = new NameValueCollection();
            string response = PostRequest( url, data );
            System.Diagnostics.Trace.WriteLine("RemoveProject: " + response);
            // The parsed reply is not read afterwards. Parsing only makes a non-JSON reply throw
            // JsonReaderException.
            JObject json = JObject.Parse( response );
        }
        
        public void PublishProject( RemoteProject rp )
        {
            // Same empty-form POST pattern as RemoveProject, sent to the publish URL.
            string url = string.Format( PublishProjectURL, rp.ProjectID );
            NameValueCollection data = new NameValueCollection();
            string response = PostRequest( url, data );
            JObject json = JObject.Parse( response );
        }

        public void OpenProject( RemoteProject rp )
        {
            // Same empty-form POST pattern, sent to the open URL.
            string url = string.Format( OpenProjectURL, rp.ProjectID );
            NameValueCollection data = new NameValueCollection();
            string response = PostRequest( url, data );
            JObject json = JObject.Parse( response );
        }
        
        /// <summary>
        /// Builds one key:value pair per casting, keyed by character name. An account name takes
        /// priority. Otherwise the actor's name is used with an "@" prefix. Castings with both
        /// fields empty are left out.
        /// </summary>
        public void SetCasting( Project project )
        {
            string url = string.Format( SetProjectCastingURL, project.RemoteProject.ProjectID );
            
            List< string > names = new List< string >( );
            
            foreach( Casting casting in project.Castings )
            {
                if( casting.RemoteUserName != "" )
                {
                    // Each name is written as a JSON string, so quotes and backslashes are escaped.
                    names.Add( JsonConvert.ToString( casting.Character.Name ) + ":" + JsonConvert.ToString( casting.RemoteUserName ) );
                }
                else if( casting.ActorName != "" )
                {
                    // For example, character "Anna" with account "bob" gives "Anna":"bob", and
                    // with only actor "Tom" it gives "Anna":"@Tom".
                    names.Add( JsonConvert.ToString( casting.Character.Name ) + ":" + JsonConvert.ToString( "@" + casting.ActorName ) );
                }
            }
            
            // When no casting has a name, no request is sent at all.
            if( names.Count( ) == 0 )
                return;
            
            // Joining the pairs gives an object such as {"Anna":"bob","Ben":"@Tom"}.
            string json = "{" + string.Join( ",", names ) + "}";
            
            // Uses the PostRequest overload that takes a string body. The reply is ignored.
            PostRequest( url, json );
		}
    }
}
