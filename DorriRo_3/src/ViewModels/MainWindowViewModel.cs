/*
 * Keeps the main window's navigation and story-browsing state. Pages are looked up by name in
 * Pages, and visited pages are kept on PageStack. Each change of CurrentPage re-raises change
 * notifications for every header and toolbar visibility property, and each getter recomputes its
 * value from the current page, the stack and the app's offline mode. Assigning Stories rebuilds
 * the language and level choices and then the filtered list shown on the "stories" page. That page
 * must be registered in Pages before Stories, SelectedLanguage or SelectedLevel is set, because
 * the filter writes into that page's view model.
 */
using DorriRo_3.Views;
using DorriRo_SDK.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DorriRo_3.ViewModels
{
	public class MainWindowViewModel : NotifyPropertyChanged
	{
		App app { get { return Application.Current as App; } }

        private IPageNavigator currentPage;
        public IPageNavigator CurrentPage
        {
            get { return currentPage; }
            set
            {
                // The field is assigned before the notifications below, so each bound getter reads
                // the new page.
                currentPage = value;

                OnPropertyChanged("SaveCloudVisibility");
                OnPropertyChanged("AppTitleVisibility");
                OnPropertyChanged("ChannelTitleVisibility");
                OnPropertyChanged("TeacherModuleTitleVisibility");
                OnPropertyChanged("StoryTitleVisibility");
                OnPropertyChanged("BackVisibility");
                OnPropertyChanged("HomeVisibility");
                OnPropertyChanged("StorySelectionVisibility");
                OnPropertyChanged("MenuVisibility");
                OnPropertyChanged("SettingsVisibility");
                OnPropertyChanged("OnlineVisibility");
                OnPropertyChanged("OfflineVisibility");
            }
        }
        public Dictionary<string, IPageNavigator> Pages { get { return pages; } }
        public Stack<IPageNavigator> PageStack { get { return pageStack; } }

		public Visibility SaveCloudVisibility
		{
			get
			{
				// The save button never shows in offline mode. Online, it shows on the speak page,
				// and on the record page only when there is a current project that is not itself
				// offline.
				if (app.OfflineMode == false)
				{
					if (currentPage is PageRecord && app.CurrentProject != null && app.CurrentProject.IsOffline == false)
						return Visibility.Visible;

					if (currentPage is PageSpeak)
						return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}
		}

		public Visibility OnlineVisibility
		{
			get
			{
				if (!app.OfflineMode)
					return Visibility.Visible;

				return Visibility.Collapsed;
			}
		}

		public Visibility OfflineVisibility
		{
			get
			{
				if (!app.OfflineMode)
					return Visibility.Collapsed;

				return Visibility.Visible;
			}
		}

		public Visibility AppTitleVisibility
		{
			get
			{
				if (currentPage is PageStories)
					return Visibility.Visible;

				return Visibility.Collapsed;
			}
		}

		public Visibility ChannelTitleVisibility
		{
			get
			{
				if (currentPage is PageChannel || currentPage is PageWatch)
					return Visibility.Visible;

				return Visibility.Collapsed;
			}
		}

		public Visibility TeacherModuleTitleVisibility
		{
			get
			{
				if (currentPage is PageTeacherModule)
					return Visibility.Visible;

				return Visibility.Collapsed;
			}
		}

		private string teacherModuleTitle = "Class Management";
		public string TeacherModuleTitle
		{
			get { return teacherModuleTitle; }
			set { teacherModuleTitle = value; OnPropertyChanged("TeacherModuleTitle"); }
		}

		public Visibility StoryTitleVisibility
		{
			get
			{
				// The lookups below need the "stories", "channel", "watch" and "teacherModule"
				// keys once any page is registered; with no pages the title stays collapsed.
				if (pages.Count > 0)
				{
					// The story title shows only after the stories page has been left for a deeper
					// page, meaning it is somewhere on the back stack, and never on the channel,
					// watch or teacher module pages.
					if (!pageStack.Contains(pages["stories"]) || currentPage == pages["channel"] || currentPage == pages["watch"] || currentPage == pages["teacherModule"])
						return Visibility.Collapsed;

					return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}
		}

		public Visibility BackVisibility
		{
			get
			{
				// Hidden rather than Collapsed keeps the button's layout space, so the header does
				// not shift when Back appears at stack depth two or more.
				if (pageStack.Count() <= 1 || currentPage is PageChannel || currentPage is PageTeacherModule)
					return Visibility.Hidden;

				return Visibility.Visible;
			}
		}

		public Visibility HomeVisibility
		{
			get
			{
				if (currentPage is PageChannel || currentPage is PageTeacherModule)
					return Visibility.Visible;

				return Visibility.Collapsed;
			}
		}

		public Visibility StorySelectionVisibility
		{
			get
			{
				if (currentPage is PageStories)
					return Visibility.Visible;

				return Visibility.Collapsed;
			}
		}

		public Visibility SettingsVisibility
		{
			get
			{
				if (currentPage is PageLogin)
					return Visibility.Visible;

				return Visibility.Collapsed;
			}
		}

		public Visibility MenuVisibility
		{
			get
			{
				if (!(currentPage is PageLogin))
					return Visibility.Visible;

				return Visibility.Collapsed;
			}
		}

        private Story selectedStory;
        public Story SelectedStory
        {
            get { return selectedStory; }
			set { selectedStory = value; OnPropertyChanged("SelectedStory"); }
        }

        private List<KeyValuePair<string, string>> storyLanguages = new List<KeyValuePair<string, string>>();
        public List<KeyValuePair<string, string>> StoryLanguages
        {
            get { return storyLanguages; }
            set { storyLanguages = value; OnPropertyChanged("StoryLanguages"); }
        }

        private List<KeyValuePair<string,string>> storyLevels = new List<KeyValuePair<string, string>>();
        public List<KeyValuePair<string, string>> StoryLevels
        {
            get { return storyLevels; }
			set { storyLevels = value; OnPropertyChanged("StoryLevels"); }
        }

		/// <summary>
		/// Set while Stories rebuilds its language and level lists, so that setting
		/// SelectedLanguage and SelectedLevel there does not refilter twice; the Stories setter
		/// filters once at the end.
		/// </summary>
		private bool skipBuildFilteredStories;

		private string selectedLevel = "0";
        public string SelectedLevel
        {
            get { return selectedLevel; }
            set 
			{
				selectedLevel = value;
				OnPropertyChanged("SelectedLevel");
				OnPropertyChanged("SelectedLevelName");
				OnPropertyChanged("LevelColor");
				OnPropertyChanged("HighlightedLevelColor");
				OnPropertyChanged("DarkLevelColor");

				// Any later user change of level refilters immediately.
				if (!skipBuildFilteredStories)
					BuildFilteredStories();
			}
        }

		public string SelectedLevelName
		{
			get
			{
				return GetLevelName(selectedLevel);
			}
		}

		private string selectedLanguage = "en";
        public string SelectedLanguage
        {
			get { return selectedLanguage; }
            set
            {
                selectedLanguage = value;

                OnPropertyChanged("SelectedLanguage");
				OnPropertyChanged("SelectedLanguageName");

				if (!skipBuildFilteredStories)
					BuildFilteredStories();
            }
        }

		public string SelectedLanguageName
		{
			get
			{
				return GetLanguageName(selectedLanguage);
			}
		}

        private List<Story> stories = new List<Story>();
        public List<Story> Stories
        {
            get { return stories; }
            set
            {
                stories = value;

                OnPropertyChanged("Stories");

                // Example: loading stories in "ms" and "en" at levels "1" and "0" selects "ms" and
                // "0" with filtering suppressed, and then filters once for that pair.
                skipBuildFilteredStories = true;
                BuildStoryLanguages();
                BuildStoryLevels();
                skipBuildFilteredStories = false;

                BuildFilteredStories();
                
            }
        }

		public Brush LevelColor
		{
			get
			{
				// Levels "0", "1" and "2" map to red, yellow and green; any other string,
				// including "3" or "10", falls to blue.
				switch (selectedLevel)
				{
					case "0":
						return Brushes.Red;
					case "1":
						return Brushes.Yellow;
					case "2":
						return new SolidColorBrush(Color.FromArgb(255, 0, 255, 0));
					default:
						return new SolidColorBrush(Color.FromArgb(255, 32, 48, 255));
				}
			}
		}

		public Brush HighlightedLevelColor
		{
			get
			{
				// Pairs with LevelColor: black over the yellow and green of levels "1" and "2",
				// white over the red and blue of the others.
				if (selectedLevel == "1" || selectedLevel == "2")
					return Brushes.Black;

				return Brushes.White;
			}
		}

		public Brush DarkLevelColor
		{
			get
			{
				// Same hue per level as LevelColor, with the bright channels lowered from 255 to
				// 240 (blue from 255 to 240 with red and green also reduced).
				switch (selectedLevel)
				{
					case "0":
						return new SolidColorBrush(Color.FromArgb(255, 240, 0, 0));
					case "1":
						return new SolidColorBrush(Color.FromArgb(255, 240, 240, 0));
					case "2":
						return new SolidColorBrush(Color.FromArgb(255, 0, 240, 0));
					default:
						return new SolidColorBrush(Color.FromArgb(255, 16, 32, 240));
				}
			}
		}

        private Dictionary<string, IPageNavigator> pages = new Dictionary<string, IPageNavigator>();
        private Stack<IPageNavigator> pageStack = new Stack<IPageNavigator>();

        private Dictionary<string, string> languageMap = new Dictionary<string, string>();
		private Brush levelColor = Brushes.Red;
        public MainWindowViewModel()
        {
            // Codes without an entry here are shown as the raw code by GetLanguageName.
            languageMap["en"] = "English";
            languageMap["ms"] = "Melayu";
            languageMap["zh"] = "中文（简体)";
            languageMap["ta"] = "தமிழ்";
        }

        /// <summary>
        /// Returns "" for null, the mapped native name for a known code, and the code itself
        /// otherwise, e.g. "fr" gives "fr".
        /// </summary>
        string GetLanguageName(string lang)
        {
            if (lang == null)
                return "";

            if (languageMap.ContainsKey(lang))
                return languageMap[lang];

            return lang;
        }

		string GetLevelName(string level)
		{
			return "Level " + level;
		}

        void BuildStoryLanguages()
        {
            // Distinct keeps first-occurrence order, so the first language in Stories becomes the
            // default selection.
            var languages = Stories.Select(s => s.Language).Distinct().ToList();

            StoryLanguages = languages.Select(lang => new KeyValuePair<string, string>(lang, GetLanguageName(lang))).ToList();

            // With no stories the previous selection is kept.
            if (languages.Count > 0)
                SelectedLanguage = languages[0];
        }

        void BuildFilteredStories()
        {
            var pageStories = pages["stories"] as PageStories;

            // Matching is exact string equality on both language code and reading level, so a
            // level stored as " 1" would not match "1".
            pageStories.ViewModel.FilteredStories = stories.Where(story => story.Language == selectedLanguage && story.ReadingLevel == selectedLevel).ToList();
        }

		void BuildStoryLevels()
		{
			// Blank or whitespace-only levels are left out. The sort is by string, so "10" comes
			// before "2"; for "2", "0", "1" the list becomes "0", "1", "2" and "0" is selected.
			var levels = Stories.Where(s => s.ReadingLevel.Trim() != "").Select(s => s.ReadingLevel).Distinct().ToList();
			levels.Sort();

			StoryLevels = levels.Select(level => new KeyValuePair<string, string>(level, GetLevelName(level))).ToList();

			if (levels.Count > 0)
				SelectedLevel = levels[0];
		}

		/// <summary>
		/// Does nothing on an empty stack. The return values of Leave and Enter are ignored here,
		/// so going back cannot be vetoed. The pop happens before CurrentPage is set, so
		/// BackVisibility sees the reduced depth.
		/// </summary>
		public void GoBack()
        {
            if (pageStack.Count > 0)
            {
                var previousPage = pageStack.Pop();

                CurrentPage.Leave(false);
                previousPage.Enter();
                (previousPage as UserControl).Visibility = Visibility.Visible;

                CurrentPage = previousPage;
            }
        }

		/// <summary>
		/// Returns false without changing page if the current page's Leave(true) refuses or the
		/// target's Enter refuses; in the second case the current page is re-entered. pageName must
		/// be a key in Pages.
		/// </summary>
		public bool GoToPage(string pageName)
        {
			System.Diagnostics.Trace.WriteLine("GoToPage " + pageName);

            bool bResult = CurrentPage.Leave(true);
            if (!bResult)
                return false;

			var page = Pages[pageName];
			bResult = page.Enter();

            if (!bResult)
            {
                CurrentPage.Enter();
                return false;
            }

            (page as UserControl).Visibility = Visibility.Visible;

            // The push must come before the CurrentPage assignment, whose notifications make
            // BackVisibility read the new stack depth.
            pageStack.Push(CurrentPage);
			CurrentPage = page;

            return true;
        }
    }
}
