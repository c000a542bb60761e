/*
 * Holds one story's metadata, per-activity availability flags and WPF display values, and loads
 * its content from disk and the file server. Every folder path comes from StoryFolder, which is
 * the stories folder joined with FileID, so FileID must be set before any path, check or load is
 * used. DownloadFiles takes the server's file list, keeps the entries the chosen activity needs,
 * maps them under the stories folder, drops any that would land outside it, and downloads those
 * that are new or modified. CheckFeaturesDownloaded then checks which activity files exist and
 * sets the flags that Cursor and UsableOffline read. LoadXML reads details, characters, scenes and
 * word sounds in that order, and LoadGame reads the spelling word list once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using System.IO;
using FileServerSDK;
using FileServerSDK.Models;
using DorriRo_SDK.Utils;
using System.Windows;
using System.Linq;
using DorriRo_SDK.Models;

namespace DorriRo_SDK.Models
{
    public class Story : NotifyPropertyChanged
    {
        #region Attributes
        private AutoDownloadImage autoImage;
        public AutoDownloadImage AutoImage
        {
            get { return autoImage; }
            set { autoImage = value; }
        }

        public string FileName{get; set;}
        public string FileID { get; set; }

		private string thumbFile = "";
		public string ThumbFile { 
            get { return thumbFile; }
            set { thumbFile = value; }
        }

		private string thumbURL = "";
		public string ThumbURL
		{
			get { return thumbURL; }
			set { thumbURL = value; }
		}

		private string name = "";
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		private string synopsis = "";
		public string Synopsis
		{
			get { return synopsis; }
			set { synopsis = value; }
		}

        private string features = "";
        public string Features 
        {
            get { return features; }
            // Lowercasing here lets the Contains checks in the visibility properties match
            // regardless of case, so "Book,Games" shows Listen and Spell. The match is on
            // substrings, so "audiobook" also counts as "book". Assigning null throws a
            // NullReferenceException from ToLower.
            set { features = value.ToLower();}
        }

        private bool locked = false;
        public bool Locked
        {
            get { return locked; }
            set { 
                locked = value;
            }
        }

		/// <summary>
		/// The four activity flags and usableOffline start true and have no public setter, so they
		/// only change when CheckFeaturesDownloaded runs.
		/// </summary>
		private bool listenEnabled = true;
        public Boolean ListenEnabled
        {
            get { return listenEnabled; }
        }

		private bool spellEnabled = true;
		public Boolean SpellEnabled
		{
            get { return spellEnabled; }
		}

		private bool speakEnabled = true;
		public Boolean SpeakEnabled
		{
			get { return speakEnabled; }
		}

		private bool actEnabled = true;
		public Boolean ActEnabled
		{
			get { return actEnabled; }
        }

        private bool usableOffline = true;
        public Boolean UsableOffline
        {
            get { return usableOffline; }
        }

        public System.Windows.Input.Cursor Cursor
        {
            get
            {
                // A story shows the hand cursor only when it is unlocked and at least one activity
                // is on disk; a locked story, or one with nothing downloaded, gets the arrow.
                return !locked && usableOffline ? Cursors.Hand : Cursors.Arrow;
            }
        }

        public System.Windows.Visibility ListenVisibility
        {
            get
            {
                return features.Contains("book") ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public System.Windows.Visibility SpellVisibility
        {
            get
            {
                return features.Contains("games") ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public System.Windows.Visibility SpeakVisibility
        {
            get
            {
                return features.Contains("speak") ? Visibility.Visible : Visibility.Collapsed;
            }
        }


        #endregion

        #region Advanced Data
        private List<Character> characters = new List<Character>();
		/// <summary>
		/// All the characters in the story currently visible.
		/// </summary>
		public List<Character> Characters { 
            get { return characters;  }
        }

        public String CharacterCount {
            get
            {
                // Singular for zero or one: 0 gives "0 CHARACTER", 1 gives "1 CHARACTER", 3 gives
                // "3 CHARACTERS".
                if (characters.Count() > 1)
                {
                    return characters.Count() + " CHARACTERS";
                }
                else
                {
                    return characters.Count() + " CHARACTER";
                } 
            }
        }

		/// <summary>
		/// LoadScenes assigns a new list instead of filling this one, so a caller that kept the old
		/// Scenes reference still sees the earlier scenes.
		/// </summary>
		private List<Scene> scenes = new List<Scene>();
		public List<Scene> Scenes { 
            get { return scenes;  }
        }
        
        /// <summary>
        /// LoadDetails fills these four clip fields with full paths under StoryFolder; an empty
        /// string means the XML gave no such attribute.
        /// </summary>
        public string IntroClip = "";
        public string StoryIntroClip = "";
        public string StoryClosingClip = "";
        public string BackgroundMusic = "";
        private int id;
        public int ID  
        { 
            get { return id; }
            set { id = value; }
        }

        public string Category { get; set; }
        public string Author { get; set; }
        public string Publisher { get; set; }
		public string StoryFolder
		{
            get
            {
                // Path.Combine throws ArgumentNullException while FileID is null, and the same
                // applies to every folder property below.
                return System.IO.Path.Combine(Globals.Instance.StoriesFolder, FileID);
            }
        }

        public string Translator { get; set; }
        public string Illustrator { get; set;  }
        public string Copyright { get; set; }
        public string MusicCopyright { get; set; } 
        public string PhotosCopyright { get; set; } 
        public bool HasPhonetic{ get; set; }
        public bool HasExpression;

        public string Language { get; set; }

        public bool IsChinese
        {
            // Language is "" after construction, so this is false until LoadDetails reads a "lang"
            // attribute such as "zh".
            get { return Language.StartsWith("zh"); }
        }

        public string ReadingLevel { get; set; } 
        public string ReadingModel { get; set; } 

        private int wordsCount;
        public int WordsCount
        {
            get { return wordsCount; }
            set { wordsCount = value; }
        }

        /// <summary>
        /// LoadDetails replaces this default with SimSun for Chinese stories, but only if it has
        /// not already been changed.
        /// </summary>
        private string defaultFont = "Comic Sans MS";
        public string DefaultFont { 
            get { return defaultFont; }
            set { defaultFont = value; }
        }

		private List<FormattedWord> words = new List<FormattedWord>();
		public List<FormattedWord> Words { get { return words;  } }

		public string SamplesFolder
		{
            get {
                // The trailing backslash keeps the folder separator on the result, so a file name
                // can be appended directly to the returned string.
                return Path.Combine(StoryFolder, @"Samples\");
            }
		}

		public string SampleFolderEN
		{
            get {
                return Path.Combine(StoryFolder, @"Samples EN\");
            }
		}
			
        public string WordsFolder
        {
            get {
                return Path.Combine(StoryFolder, @"Words\");
            }
        }

        public string GamesFolder
        {
            get {
                return Path.Combine(StoryFolder, @"Games\");
            }
        }

        public string BookFolder
        {
            get
            {
                return Path.Combine(StoryFolder, @"book\");
            }
        }
        public string SpeakFolder
        {
            get
            {
                return Path.Combine(StoryFolder, @"speak\");
            }
        }
        public string SpeakProjectFile
        {
            get
            {
                return Path.Combine(SpeakFolder, @"project.xml");
            }
        }

        /// <summary>
        /// The keys are lowercased mp3 file names without the extension, and the values are the
        /// full file paths. LoadGame uses this map to attach a sound to each word.
        /// </summary>
        private Dictionary<String, string> wordSounds = new Dictionary<string, string>();
        public Dictionary<String, string> WordSounds
        {
            get { return wordSounds; }
        }

        private List<string> credits = new List<string>();
        public List<string> Credits
        {
            get { return credits; }
        }

        private Brush backgroundBrush = new SolidColorBrush(Colors.Violet);
        public Brush BackgroundBrush
        {
            get { return backgroundBrush; }
            set { backgroundBrush = value; }
        }

        private Brush darkBrush = new SolidColorBrush(Colors.Violet);
        public Brush DarkBrush
        {
            get { return darkBrush; }
            set { darkBrush = value; }
        }


        #endregion

        #region GUI
        public Visibility LockVisibility
        {
		    // Locked and unlocked states use Hidden, which keeps the element's layout space, while
		    // the feature visibilities above use Collapsed.
		    get { return locked ? Visibility.Visible : Visibility.Hidden; }
        }

        public Visibility ButtonsVisibility
        {
		    get { return !locked ? Visibility.Visible : Visibility.Hidden; }
        }

		#endregion

		public Story()
		{
            // Starting Language at "" keeps IsChinese and the Length checks from failing before
            // any XML has been loaded.
            Language = "";
        }

		/// <summary>
		/// Checks if this story has enough data downloaded to be enabled for an activiy
		/// </summary>
		public void CheckFeaturesDownloaded()
		{
			// The language file is used only when Language is exactly two characters; "fr" looks
			// for Games\fr.txt, while "" falls back to Games\EN.txt. LoadGame picks its file with
			// the same rule, so Spell is on exactly when LoadGame has a file to open.
			var game = Path.Combine(GamesFolder, "EN.txt");
            if (Language != "" && Language.Length == 2)
            {
                game = Path.Combine(GamesFolder, Language + ".txt"); 
            }

            spellEnabled = File.Exists(game);
            // Listen counts as downloaded when the first book page image, book\0.jpg, exists.
            listenEnabled = File.Exists(Path.Combine(BookFolder, "0.jpg"));

            // Act depends only on the story XML at the stories-folder root, which is the file
            // LoadXML reads when FileName is not an absolute path.
            var filename = Path.Combine(Globals.Instance.StoriesFolder, FileID+".xml");
			actEnabled = File.Exists(filename);

            speakEnabled = File.Exists(SpeakProjectFile);

            // A story can be used offline as soon as any one activity is available.
            usableOffline = speakEnabled || listenEnabled || actEnabled || spellEnabled;
        }
        #region Download
        /// <summary>
        /// Names are lowercased first, so every folder test ignores case. A name with no slash,
        /// such as "42.xml", is kept for every activity. A path like "42/book/0.jpg" goes only to
        /// listen, and act keeps everything outside games, book and speak, including the words
        /// folder. An unrecognized activity matches no case, so only root files are kept.
        /// </summary>
        private List<RemoteFile> FilterFilesByActivity(List<RemoteFile> files, string activity)
        {
            List<RemoteFile> selectedFiles = new List<RemoteFile>();
            foreach (var file in files)
            {
                var name = file.FileName.ToLower();
                if (name.IndexOf("/") < 0)
                {
                    selectedFiles.Add(file);  //Don't filter files which are at the root
                    continue;
                }
                switch (activity.ToLower())
                {
                    case "act":
                        if (name.IndexOf("/games/") >= 0 || name.IndexOf("/book/") >= 0 || name.IndexOf("/speak/") >= 0)
                            continue;
                        selectedFiles.Add(file);
                        break;
                    case "speak":
                        if (name.IndexOf("/speak/") < 0)
                            continue;
                        selectedFiles.Add(file);
                        break;
                    case "spell":
                        // Spell needs both the game lists and the word audio, so either folder
                        // qualifies a file.
                        if (name.IndexOf("/games/") < 0 && name.IndexOf("/words/") < 0)
                            continue;
                        selectedFiles.Add(file);
                        break;
                    case "listen":
                        if (name.IndexOf("/book/") < 0)   //Other Files which are not listen
                            continue;
                        selectedFiles.Add(file);
                        break;
                }
            }
            return selectedFiles;
        }

		public void DownloadFiles(BackgroundWorker worker, string token, string activity)
		{
			StoryAPI sAPI = new StoryAPI(token);
            //Get Files info
            var files = sAPI.GetStoryFiles(id); // Retrieves the whole file list

            files = FilterFilesByActivity(files, activity);

            var localFiles = new List<RemoteFile>();
            foreach (var file in files)
            {
                // Server names use forward slashes and are converted to Windows separators. An
                // absolute name makes Path.Combine return it unchanged, and IsInsideFolder then
                // drops it.
                var localPath = System.IO.Path.Combine(Globals.Instance.StoriesFolder, file.FileName.Replace(@"/", @"\"));
                if (!IsInsideFolder(Globals.Instance.StoriesFolder, localPath))
                {
                    System.Diagnostics.Trace.WriteLine("Skipping file outside stories folder: " + file.FileName);
                    continue;
                }
                // LocalPath must be set before GetFilesToDownload, which decides which files are
                // new or modified.
                file.LocalPath = localPath;
                localFiles.Add(file);
            }
            files = localFiles;

            var cli = new DownloadClient(token);
			files = cli.GetFilesToDownload(files); //Only the ones which are new or modified
            System.Diagnostics.Trace.WriteLine("Files to download: " + files.Count);
            cli.DownloadFiles(files, worker, true);
        }

        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // An empty base folder means the current directory. Adding a trailing separator keeps
            // "C:\Stories" from accepting "C:\StoriesOld\a.jpg" as a prefix match.
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            // GetFullPath resolves ".." segments first, so "42\..\..\x.txt" resolves outside the
            // root and the check returns false.
            var fullPath = Path.GetFullPath(path);
            // The comparison ignores case because Windows paths are case-insensitive.
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
		#endregion

        #region XML
		public void LoadXML()
		{
			XDocument xdoc;
			// StoriesLoader gives the XML's full path; stories from the server are in the stories folder.
			var filename = Path.IsPathRooted(FileName) ? FileName : System.IO.Path.Combine(Globals.Instance.StoriesFolder, FileID + ".xml");
			//Retrieve general story data
            xdoc = XDocument.Load(filename);
            // A document whose root is not <story> leaves xStory null, and LoadDetails then throws
            // a NullReferenceException. Load errors from XDocument.Load are not caught here and
            // reach the caller.
            var xStory = xdoc.Element("story");

			// LoadDetails runs first so Language and DefaultFont are set before scenes are built.
			LoadDetails(xStory);
            LoadCharacters(xStory.Element("characters")); 
            LoadScenes(xStory);
            LoadWordSounds();

        }

        private void LoadDetails(XElement storyElem)
        {
            // Every element is optional, and an absent one leaves the property's current value in
            // place.
            if (storyElem.Element("category") != null) {
                Category = storyElem.Element("category").Value;
            }
            if (storyElem.Element("publisher") != null)
            {
                Publisher = storyElem.Element("publisher").Value;
            }
            // An existing Synopsis is kept. Literal backslash-n sequences in the XML become real
            // line breaks.
            if (storyElem.Element("synopsis") != null && Synopsis == "")
            {
                Synopsis = storyElem.Element("synopsis").Value.Replace("\\n", "\n");
            }
            if (storyElem.Element("author") != null)
            {
                Author = storyElem.Element("author").Value;
            }
            if (storyElem.Element("translator") != null)
            {
                Translator = storyElem.Element("translator").Value;
            }
            if (storyElem.Element("illustrator") != null)
            {
                Illustrator = storyElem.Element("illustrator").Value;
            }
            if (storyElem.Element("reader") != null)
            {
                ReadingModel = storyElem.Element("reader").Value;
            }
            if (storyElem.Element("readingLevel") != null)
            {
                ReadingLevel = storyElem.Element("readingLevel").Value;
            }
            if (storyElem.Element("wordsCount") != null)
            {
                try
                {
                    // A wordsCount that is not a number is ignored, and WordsCount keeps its
                    // previous value.
                    WordsCount = Int32.Parse(storyElem.Element("wordsCount").Value);
                }
                catch (Exception)
                {
                }
            }
            if (storyElem.Element("copyright") != null)
            {
                Copyright = storyElem.Element("copyright").Value.Replace("\\n", "\n");
            }
            if (storyElem.Element("copyright-music") != null)
            {
                MusicCopyright = storyElem.Element("copyright-music").Value;
            }
            if (storyElem.Element("copyright-photos") != null)
            {
                PhotosCopyright = storyElem.Element("copyright-photos").Value;
            }
            if (storyElem.Attribute("lang") != null)
            {
                // The language is cut to two letters: "en-US" becomes "en" and "zh-Hans" becomes
                // "zh". That is the form IsChinese and the game-file lookup expect.
                Language = storyElem.Attribute("lang").Value;
                if (Language.Length > 2) {
                    Language = Language.Substring(0, 2);
                }
            }
            if (storyElem.Attribute("phonetic") != null)
            {
                // Only "1" or "true" sets the flag. Nothing here sets it back to false, so a later
                // reload cannot turn it off.
                if (storyElem.Attribute("phonetic").Value == "1" || storyElem.Attribute("phonetic").Value == "true")
                {
                    HasPhonetic = true;
                }
            }
            // This must follow the language step, and it leaves a font that has been changed from
            // the default alone.
            if (IsChinese && DefaultFont == "Comic Sans MS")
            {
                DefaultFont = "SimSun";
            }
            if (storyElem.Attribute("expression") != null)
            {
                if (storyElem.Attribute("expression").Value == "1" || storyElem.Attribute("expression").Value == "true")
                {
                    HasExpression = true;
                }
            }
            var publish = storyElem.Element("publish");
            if (publish != null)
            {
                try
                {
                    if (publish.Attribute("clipIntro") != null)
                    {
                        // Attribute values are relative to StoryFolder. The surrounding catch logs
                        // failures such as invalid path characters, and clips already set stay
                        // set.
                        IntroClip = System.IO.Path.Combine(StoryFolder, publish.Attribute("clipIntro").Value);
                    }
                    if (publish.Attribute("storyIntro") != null)
                    {
                        StoryIntroClip = System.IO.Path.Combine(StoryFolder, publish.Attribute("storyIntro").Value);
                    }
                    if (publish.Attribute("storyClosing") != null)
                    {
                        StoryClosingClip = System.IO.Path.Combine(StoryFolder, publish.Attribute("storyClosing").Value);
                    }
                    if (publish.Attribute("backgroundMusic") != null)
                    {
                        BackgroundMusic = System.IO.Path.Combine(StoryFolder, publish.Attribute("backgroundMusic").Value);
                    }
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(e.ToString());
                }
            }
            // Credits are rebuilt on each load, and a credit with no <text> child is skipped.
            credits = new List<string>();
            var xCredits = storyElem.Element("credits");
            if (xCredits != null)
            {
                foreach (var xCredit in xCredits.Elements("credit"))
                {
                    if (xCredit.Element("text") != null)
                    {
                        var value = xCredit.Element("text").Value.Replace("\\n", "\n");
                        credits.Add(value);
                    }
                }
            }
        }

        private void LoadCharacters(XElement xChars)
        {
			if(xChars == null) return;
			foreach (var xChar in xChars.Elements("character"))
			{
                Character newC;
                // Both "name" and "image" are required, and a missing one throws a
                // NullReferenceException that ends the whole load. Characters are matched by name,
                // so reloading the XML updates existing entries instead of adding duplicates.
                var characterName = xChar.Attribute("name").Value;
                var c = Characters.Where(ch => ch.Name == characterName).FirstOrDefault();

				if (c == null)
				{
					newC = new Character();
					newC.Name = characterName;
                    newC.ThumbFile = Path.Combine(StoryFolder, xChar.Attribute("image").Value);
                    if (xChar.Attribute("creditsImage") != null)
                    {
                        newC.CreditThumbFile = Path.Combine(StoryFolder, xChar.Attribute("creditsImage").Value);
                    }
                    newC.LoadThumbnail();
                    characters.Add(newC);
				}
                else
                {
                    if (xChar.Attribute("creditsImage") != null)
                    {
                        c.CreditThumbFile= Path.Combine(StoryFolder, xChar.Attribute("creditsImage").Value);
                    }
                    // A character already in the list keeps its ThumbFile, and its thumbnail is
                    // loaded again only if none is loaded yet.
                    if (c.AutoImage == null || c.AutoImage.Image == null)
                    {
                        c.LoadThumbnail();
                    }
                }
			}
        }


        private void LoadScenes(XElement xStory)
		{
			var scs = new List<Scene>();
            // Scenes are numbered 1, 2, 3 by increment-then-use. A cutscene takes the number of
            // the scene before it, or 0 if none, so cutscene, scene, cutscene, scene gives 0, 1,
            // 1, 2.
            var id = 0;

			foreach (var xElem in xStory.Elements())
			{
                if (xElem.Name == "scene")
                {
					var sc = new Scene(this, id = id+1);
					sc.LoadFromNode(xElem, this);
					scs.Add(sc);
                }else if (xElem.Name == "cutscene")
                {
					var sc = new Scene(this, id);
					sc.LoadCutScene(xElem, this);
					scs.Add(sc);
				}
			}

			// The field is replaced only after every node is parsed, so an exception from a scene
			// loader leaves the previous scenes in place.
			scenes = scs;
        }

		private void LoadWordSounds()
		{
            // Clearing first means word audio deleted since the last scan disappears from the map.
            // A missing Words folder throws inside the try, is logged, and leaves the map empty.
            wordSounds.Clear();
			try
			{
                var paths = System.IO.Directory.GetFiles(Path.Combine(WordsFolder), "*.mp3");
                foreach (var mp3 in paths) { 
                    var word = Path.GetFileNameWithoutExtension(mp3);
	                // Keys are lowercased, so "Cat.mp3" and "cat.mp3" share a key and the one
	                // listed later wins.
	                wordSounds[word.ToLower()] = mp3;
                }
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine(e.ToString());
			}
		}

		public void LoadGame()
		{
			// The words list doubles as the loaded marker: a file with no usable lines leaves it
			// empty, so the next call reads the file again.
			if (words.Count > 0)
			{
				return; //Already loaded. Prevent re-load
			}
			LoadWordSounds();

			var gameFile = System.IO.Path.Combine(GamesFolder, "EN.txt");
			if (Language != "" && Language.Length == 2)
			{
				gameFile = System.IO.Path.Combine(GamesFolder, Language + ".txt");
			}

			// A missing game file throws FileNotFoundException out of this method. Errors on
			// individual lines are caught inside the loop, logged, and that line is skipped.
			var sr = new StreamReader(gameFile);
			while (!sr.EndOfStream)
			{
				try
				{
					var line = sr.ReadLine();
                    if (line.Trim() != "")
                    {
                        var word = new FormattedWord();
                        // Chinese lists go through their own parser, and the Word it produces is
                        // used for the image and sound lookups below.
                        if (IsChinese)
                        {
                            word.ParseChinese(line);
                        }
                        else
                        {
                            word.Parse(line);
                        }
                        // A .jpg image is preferred over a .png of the same name, and a word with
                        // neither keeps no image.
                        var imagePath = Path.Combine(GamesFolder, word.Word + ".jpg");
                        if (!File.Exists(imagePath))
                        {
                            imagePath = Path.Combine(GamesFolder, word.Word + ".png");
                        }
                        if (File.Exists(imagePath))
                        {
                            word.Image = ImageUtils.LoadImage(imagePath);
                        }
                        // Lowercasing the word matches the lowercased keys built by
                        // LoadWordSounds, so "Cat" finds cat.mp3.
                        if (WordSounds.ContainsKey(word.Word.ToLower()))
                        {
                            word.SoundFile = WordSounds[word.Word.ToLower()];
                        }
                        words.Add(word);
                    }
				}
				catch (Exception e)
				{
					System.Diagnostics.Trace.WriteLine(e.Message + "\r\n" + e.ToString());
				}
			}
			sr.Close();
		}
		#endregion
	}
}
