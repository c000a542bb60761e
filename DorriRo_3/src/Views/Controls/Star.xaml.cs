/*
 * Plays a frame-by-frame star animation. The constructor loads twenty PNG frames from the
 * application's Quiz resources, adds each as a discrete key frame to the "anim" storyboard and
 * starts it. Start separately begins the "animCap" storyboard, and both storyboards are looked up
 * from mainGrid's resources.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Diagnostics;

namespace DorriRo_3.Views.Controls {
	public partial class Star : UserControl {

		List<BitmapSource> imgs = new List<BitmapSource>();

		public Star() {
			InitializeComponent();

			SetupAnim();
		}

		public void SetupAnim() {
			var numImgs = 20;
			var app = Application.Current;
			for (int i = 0; i < numImgs; i++) {
				// Pads the index to four digits, so i = 7 gives S0007.png and the frames run S0000
				// to S0019.
				var filename = string.Format("S{0:0000}.png", i);
				Trace.WriteLine(filename);
				// The pack URI loads the image from the assembly named in it, not from a file on
				// disk.
				var img = new BitmapImage(new System.Uri("pack://application:,,,/DorriRo Plus;component/Resources/Quiz/" + filename, UriKind.Absolute));
				imgs.Add(img);
			}

			// The first child of the "anim" storyboard must be an ObjectAnimationUsingKeyFrames,
			// or frameAnimation is null and Add throws.
			var sb = mainGrid.FindResource("anim") as Storyboard;
			var frameAnimation = sb.Children[0] as ObjectAnimationUsingKeyFrames;

			for (int i = 0; i < imgs.Count; i++) {
				// Frames are 0.1 seconds apart, so i = 19 shows at 1.9 seconds.
				frameAnimation.KeyFrames.Add(new DiscreteObjectKeyFrame(imgs[i], KeyTime.FromTimeSpan(System.TimeSpan.FromSeconds(i * 0.1))));
			}

			sb.Begin();
		}

		public void Start() {
			var sb = mainGrid.FindResource("animCap") as Storyboard;
			sb.Begin();
		}
		private void UserControl_Loaded(object sender, RoutedEventArgs e) {
			Debug.WriteLine("RES = " + FindResource("anim"));
		}
	}
}
