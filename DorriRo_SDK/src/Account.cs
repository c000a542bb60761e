using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Newtonsoft.Json.Linq;
using DorriRo_SDK.Models;

namespace DorriRo_SDK
{
    /// <summary>
    /// The signed-in user: the token every API call sends, and the profile the app shows.
    /// </summary>
    public class Account
    {
        private static Account instance;
        public static Account Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Account();
                }
                return instance;
            }
        }

        // The pictures are held as object so that the account, which ProjectAPI reads, loads without WPF.
        private object photo;
        private object photoUnknown;

        /// <summary>
        /// The user's photo, or PhotoUnknown when the user has none.
        /// </summary>
        public BitmapSource Photo
        {
            get { return (BitmapSource)(photo ?? photoUnknown); }
            set { photo = value; }
        }

        public BitmapSource PhotoUnknown
        {
            get { return (BitmapSource)photoUnknown; }
            set { photoUnknown = value; }
        }

        public string Token { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public string School { get; set; }
        /// <summary>
        /// "student" or "teacher".
        /// </summary>
        public string Role { get; set; }
        public string FileServerURL { get; set; }
        public List<int> ClassIDs { get; private set; }
        public List<string> ClassNames { get; private set; }

        public Account()
        {
            Token = "";
            UserName = "";
            FullName = "";
            Email = "";
            School = "";
            Role = "";
            ClassIDs = new List<int>();
            ClassNames = new List<string>();
        }

        public bool IsTeacher
        {
            get { return Role == "teacher"; }
        }

        public Visibility SchoolVisibility
        {
            get { return School != "" ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility ClassVisibility
        {
            get { return ClassNames.Count > 0 ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string ClassManagementUrl
        {
            get { return Globals.Instance.WebServerURL + "classes"; }
        }

        public string ReportUrl
        {
            get { return Globals.Instance.WebServerURL + "reports"; }
        }

        public string StoryManagementUrl
        {
            get { return Globals.Instance.WebServerURL + "stories"; }
        }

        /// <summary>
        /// Signs in with user name and password and loads the profile; a refused sign-in throws with the
        /// server's message.
        /// </summary>
        public void Login(string userName, string password)
        {
            Token = new AccountAPI(userName, password).Login();
            GetAccount();
        }

        public void GetAccount()
        {
            var json = new AccountAPI(Token).GetAccount();
            UserName = json["username"].ToString();
            FullName = json["full_name"].ToString();
            Email = json["email"].ToString();
            School = json["school"].ToString();
            Role = json["role"].ToString();
            FileServerURL = json["file_server"].ToString();
            ClassIDs.Clear();
            ClassNames.Clear();
            foreach (var classJson in json["classes"])
            {
                ClassIDs.Add(classJson["id"].Value<int>());
                ClassNames.Add(classJson["name"].ToString());
            }
            var photoUrl = json["photo"].ToString();
            photo = photoUrl != "" ? LoadPhoto(photoUrl) : null;
        }

        /// <summary>
        /// The photo is kept in the temp folder under the last segment of its URL, as the class members' are.
        /// </summary>
        private static object LoadPhoto(string url)
        {
            var image = new AutoDownloadImage(url, Path.Combine(Path.GetTempPath(), "DorriRo Plus", url.Substring(url.LastIndexOf('/') + 1)), false);
            image.Load();
            return image.Image;
        }

        /// <summary>
        /// An empty photoUrl keeps the photo the server has.
        /// </summary>
        public void UpdateProfile(string fullName, string email, string photoUrl)
        {
            new AccountAPI(Token).UpdateProfile(fullName, email, photoUrl);
            FullName = fullName;
            Email = email;
        }
    }

    public class AccountAPI : WebAPI
    {
        public AccountAPI(string token) : base(token)
        {
        }

        public AccountAPI(string usr, string pwd) : base(usr, pwd)
        {
        }

        private string LoginURL
        {
            get { return Globals.Instance.ServerURL + "login"; }
        }

        private string AccountURL
        {
            get { return Globals.Instance.ServerURL + "account"; }
        }

        private string UpdateProfileURL
        {
            get { return Globals.Instance.ServerURL + "account/update"; }
        }

        /// <summary>
        /// Returns the token the server gives for the user name and password.
        /// </summary>
        public string Login()
        {
            var data = new NameValueCollection();
            AddAuthentication(data);
            return Check(PostRequest(LoginURL, data))["token"].ToString();
        }

        public JObject GetAccount()
        {
            return Check(GetRequest(AccountURL));
        }

        public void UpdateProfile(string fullName, string email, string photoUrl)
        {
            var data = new NameValueCollection();
            data.Add("full_name", fullName);
            data.Add("email", email);
            data.Add("photo", photoUrl);
            Check(PostRequest(UpdateProfileURL, data));
        }

        private static JObject Check(string content)
        {
            var json = JObject.Parse(content);
            if (json["status"].ToString() != "ok")
            {
                throw new Exception(json["error"].ToString());
            }
            return json;
        }
    }
}
