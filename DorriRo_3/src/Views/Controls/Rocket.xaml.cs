/*
 * Animates a rocket through storyboards named firing, fuming and waving in the grid's resources,
 * and plays sound through one shared MediaPlayer. StartFuming begins the fuming storyboard, raises
 * a flag and plays the poofing sound. When that sound ends, the flag sends control to
 * StartDropping, which resets the storyboards, plays the dropping sound and reruns the injected
 * move storyboard. MoveAnimation must be set before the poofing sound ends.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.ComponentModel;
using System.IO;
using System.Windows.Controls.Primitives;

namespace DorriRo_3.Views.Controls
{
	/// <summary>
	/// Interaction logic for Rocket.xaml
	/// </summary>
	public partial class Rocket : UserControl, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		Storyboard moveAnim;
		public Storyboard MoveAnimation
		{
			set { moveAnim = value; }
		}

		string PoofingFile
		{
			get
			{
				return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Audio", "Quiz", "Poofing.mp3");
			}
		}

		string DroppingFile
		{
			get
			{
				return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Audio", "Quiz", "Heavy_Dropping.mp3");
			}
		}

		public void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(name));
		}

		bool started;
		public bool Started
		{
			get { return started; }
			set
			{
				started = value;
				OnPropertyChanged("Started");
			}
		}

		/// <summary>
		/// Every sound goes through this player, so opening a new file replaces whatever was
		/// playing.
		/// </summary>
		System.Windows.Media.MediaPlayer soundPlayer = new MediaPlayer();
		bool fuming = false;

		public Rocket()
		{
			this.DataContext = this;
			InitializeComponent();
			soundPlayer.MediaEnded += new EventHandler(soundPlayer_MediaEnded);
		}

		void soundPlayer_MediaEnded(object sender, EventArgs e)
		{
			// The flag makes only the poofing sound lead into the drop; the dropping sound ending
			// does nothing.
			if (fuming)
			{
				fuming = false;
				StartDropping();
			}
		}

		void StartDropping()
		{
			// Reset stops the player before the dropping sound is opened.
			Reset();

			soundPlayer.Open(new Uri(DroppingFile));
			soundPlayer.Play();

			// The storyboard's first child must be a DoubleAnimation, or this cast throws.
			DoubleAnimation anim = (DoubleAnimation)moveAnim.Children[0];
			anim.Duration = TimeSpan.FromSeconds(1);
			anim.To = 170;
			moveAnim.Begin();
		}

		public void StartFiring()
		{
			Storyboard s = mainGrid.FindResource("firing") as Storyboard;
			s.Begin();
		}

		public void Reset()
		{
			Storyboard s = mainGrid.FindResource("firing") as Storyboard;
			// Remove drops each storyboard's effect from its targets, rather than pausing it.
			s.Remove();

			s = mainGrid.FindResource("fuming") as Storyboard;
			s.Remove();

			s = mainGrid.FindResource("waving") as Storyboard;
			s.Remove();

			soundPlayer.Stop();
		}

		public void StartFuming()
		{
			Storyboard s = mainGrid.FindResource("fuming") as Storyboard;
			s.Begin();

			fuming = true;
			soundPlayer.Open(new Uri(PoofingFile));
			soundPlayer.Play();
		}

		public void StartWaving()
		{
			Storyboard s = mainGrid.FindResource("waving") as Storyboard;
			s.Begin();
		}
	}
}
