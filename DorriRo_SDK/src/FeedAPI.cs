/*
 * Fetches pages of project feeds from the server and turns each JSON result into a Feed with its
 * project, members and cast. Every public getter funnels into GetFeeds, which also stores the
 * page's "next" link in nextURL. LoadMore follows that link, so it only yields more after one of
 * the getters has run on the same object, and each new fetch replaces the stored link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using DorriRo_SDK.Models;
using Newtonsoft.Json.Linq;

namespace DorriRo_SDK
{
    public class FeedAPI
    {
        /// <summary>
        /// Created on the first read of Instance and returned on later reads of that same object.
        /// </summary>
        FeedAPI instance = null;

        protected string AllFeedsURL
        {
            get { return Globals.Instance.ServerURL + "feeds/all"; }
        }

        protected string MyFeedsURL
        {
            get { return Globals.Instance.ServerURL + "feeds/mine"; }
        }

        protected string FavouriteFeedsURL
        {
            get { return Globals.Instance.ServerURL + "feeds/favourite"; }
        }

        protected string ClassFeedsURL
        {
            // GetClassFeeds fills {0} with the class ID through string.Format.
            get { return Globals.Instance.ServerURL + "feeds/classes/{0}"; }
        }

        /// <summary>
        /// Empty means there is no further page. It is rewritten by every GetFeeds call that finds
        /// "results", and read by HasMoreFeed and LoadMore.
        /// </summary>
        string nextURL = "";
        public string NextURL
        {
            get { return nextURL; }
        }

        public bool HasMoreFeed
        {
            get { return nextURL != ""; }
        }

        public FeedAPI Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new FeedAPI();
                }
                return instance;
            }
        }

        /// <summary>
        /// Requests url with the stored token and requires a "results" key in the reply; without it
        /// the method throws and nextURL keeps its old value. Fields read with ToString or Value
        /// throw when missing.
        /// </summary>
        protected List<Feed> GetFeeds(string url)
        {
            var content = NetworkUtils.GetRequestWithToken(url);
            var feeds = new List<Feed>();

            var json = JObject.Parse(content);
            if (json["results"] != null)
            {
                var results = json["results"].ToArray();
                foreach (var result in results)
                {
                    var project = result["project"];
                    // The time string must match yyyy-MM-dd HH:mm:ss exactly. It parses with an
                    // unspecified kind, which ToLocalTime treats as UTC, so 10:00:00 is shifted by
                    // the local offset. ProjectType is read with a cast, so a missing type gives
                    // null instead of throwing.
                    var feed = new Feed()
                                {
                                    Project = new RemoteProject()
                                                {
                                                    ProjectID = project["id"].Value<long>(),
                                                    Name = project["name"].ToString(),
                                                    Owner = project["owner_name"].ToString(),
                                                },
                                    ProjectType = (string)project["type"],
                                    ThumbURL = result["thumb"].ToString(),
                                    When = DateTime.ParseExact(result["when"].ToString(), "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture).ToLocalTime(),
                                    Comments = result["comment_count"].Value<int>(),
                                    VideoID = result["video"].Value<int>(),
                                };
                    
                    foreach (var member in project["members"].ToArray())
                    {
                        feed.Members.Add(member.ToString());
                    }
                    // Rebuilds the list without duplicates, keeping first-seen order, so [a, b, a]
                    // becomes [a, b].
                    feed.Members = new List<string>(feed.Members.Distinct());

                    foreach (var casting in project["casting"].ToArray())
                    {
                        feed.Castings.Add(new FeedCasting
                                            {
                                                FullName = casting["full_name"].ToString(),
                                                PhotoUrl = casting["photo"].ToString(),
                                            });
                    }

                    feeds.Add(feed);
                }

                // A missing "next" key clears nextURL, which makes HasMoreFeed false and LoadMore
                // return an empty list.
                if (json["next"] != null)
                {
                    nextURL = json["next"].ToString();
                }
                else
                {
                    nextURL = "";
                }

                Trace.WriteLine("Feeds count: " + feeds.Count);

                return feeds;
            }

            throw new Exception("GetFeeds API fail!");
        }

        public List<Feed> GetAllFeeds()
        {
            return GetFeeds(AllFeedsURL);
        }

        public List<Feed> GetMyFeeds()
        {
            return GetFeeds(MyFeedsURL);
        }

        public List<Feed> GetFavouriteFeeds()
        {
            return GetFeeds(FavouriteFeedsURL);
        }

        public List<Feed> GetClassFeeds(int classID)
        {
            return GetFeeds(string.Format(ClassFeedsURL, classID));
        }

        /// <summary>
        /// With no stored page it returns an empty list without a request. Otherwise it fetches the
        /// stored page, which replaces nextURL with the link after it.
        /// </summary>
        public List<Feed> LoadMore()
        {
            if (nextURL == "")
            {
                return new List<Feed>();
            }
            else
            {
                return GetFeeds(nextURL);
            }
        }
    }
}
