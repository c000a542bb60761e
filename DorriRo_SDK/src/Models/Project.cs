using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using DorriRo_SDK.Utils;

namespace DorriRo_SDK.Models
{
    /// <summary>
    /// An Act project: a story acted by a cast, kept in a local folder (the scenes' recordings and face
    /// files, the casting photos and project.xml) and, once saved to the cloud, in a remote project whose
    /// folder on the file server holds the same files. project.xml reads
    /// &lt;project story name created&gt;&lt;casting character actor user/&gt;...&lt;/project&gt;.
    /// </summary>
    public class Project
    {
        private const string ProjectFile = "project.xml";

        private List<Casting> castings = new List<Casting>();
        private List<ProjectScene> scenes = new List<ProjectScene>();

        public Story Story { get; set; }
        public string Name { get; set; }
        public string LocalPath { get; set; }
        public string Owner { get; set; }
        public string FileServer { get; set; }
        public string RemoteFolder { get; set; }
        /// <summary>
        /// Null for a guest project kept only on this computer.
        /// </summary>
        public RemoteProject RemoteProject { get; set; }
        public bool IsOffline { get { return RemoteProject == null; } }
        public DateTime TimeCreated { get; set; }
        public DateTime TimeModified { get; set; }
        public bool IsHighlighted { get; set; }

        public List<Casting> Castings { get { return castings; } }
        public List<ProjectScene> Scenes { get { return scenes; } }
        public List<ProjectScene> AllScenes { get { return scenes; } }

        public Project(Story story, string path)
        {
            Story = story;
            LocalPath = path;
            TimeCreated = TimeModified = DateTime.Now;
        }

        public static Project FromRemote(RemoteProject rp, Story story, string path)
        {
            return new Project(story, path)
            {
                RemoteProject = rp,
                Name = rp.Name,
                Owner = rp.Owner,
                FileServer = rp.FileServer,
                RemoteFolder = rp.FolderID,
                TimeCreated = rp.CreationDate,
                TimeModified = rp.LastUpdated
            };
        }

        /// <summary>
        /// The guest project saved in path, with its saved cast; null when path holds no project.xml or
        /// its story is not among stories.
        /// </summary>
        public static Project FromLocal(List<Story> stories, string path)
        {
            string file = Path.Combine(path, ProjectFile);
            if (!File.Exists(file))
                return null;
            XElement xProject = XElement.Load(file);
            Story story = stories.FirstOrDefault(s => s.FileName == (string)xProject.Attribute("story"));
            if (story == null)
                return null;
            Project project = new Project(story, path)
            {
                Name = (string)xProject.Attribute("name"),
                TimeCreated = (DateTime)xProject.Attribute("created"),
                TimeModified = Directory.GetLastWriteTime(path)
            };
            // The saved cast, which a move to the cloud sends; Load builds the full castings.
            foreach (XElement xCasting in xProject.Elements("casting"))
            {
                project.castings.Add(new Casting() { Character = new Character() { Name = (string)xCasting.Attribute("character") },
                    ActorName = (string)xCasting.Attribute("actor"), RemoteUserName = (string)xCasting.Attribute("user") });
            }
            return project;
        }

        /// <summary>
        /// Writes project.xml, with the castings when withCastings is true.
        /// </summary>
        public void Save(bool withCastings)
        {
            Directory.CreateDirectory(LocalPath);
            XElement xProject = new XElement("project", new XAttribute("story", Story.FileName),
                new XAttribute("name", Name), new XAttribute("created", TimeCreated));
            if (withCastings)
            {
                foreach (Casting casting in castings)
                {
                    xProject.Add(new XElement("casting", new XAttribute("character", casting.Character.Name),
                        new XAttribute("actor", casting.ActorName), new XAttribute("user", casting.RemoteUserName)));
                }
            }
            xProject.Save(Path.Combine(LocalPath, ProjectFile));
        }

        public void SaveCastings()
        {
            Save(true);
        }

        /// <summary>
        /// Builds a casting for each character of the story (as saved in project.xml, then as the server
        /// casts it) and a scene for each of its scenes. The story XML must be loaded first.
        /// </summary>
        public void Load(BitmapSource photoUnknown)
        {
            Directory.CreateDirectory(LocalPath);
            string file = Path.Combine(LocalPath, ProjectFile);
            XElement xProject = File.Exists(file) ? XElement.Load(file) : new XElement("project");

            castings = new List<Casting>();
            foreach (Character character in Story.Characters)
            {
                Casting casting = new Casting() { Character = character, PhotoFile = Path.Combine(LocalPath, character.Name + ".jpg") };
                XElement xCasting = xProject.Elements("casting").FirstOrDefault(x => (string)x.Attribute("character") == character.Name);
                if (xCasting != null)
                {
                    casting.ActorName = (string)xCasting.Attribute("actor");
                    casting.RemoteUserName = (string)xCasting.Attribute("user");
                }
                if (RemoteProject != null && RemoteProject.ActorNames.ContainsKey(character.Name))
                {
                    casting.ActorName = RemoteProject.ActorNames[character.Name];
                    casting.RemoteUserName = RemoteProject.RemoteUserNames[character.Name];
                }
                casting.Photo = File.Exists(casting.PhotoFile) ? ImageUtils.LoadImage(casting.PhotoFile) : photoUnknown;
                castings.Add(casting);
            }

            scenes = Story.Scenes.Select(scene => new ProjectScene(this, scene)).ToList();
        }
    }
}
