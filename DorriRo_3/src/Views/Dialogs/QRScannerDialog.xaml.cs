/*
 * Scans a QR code from the webcam. On load it shows the app's webcam frame, subscribes to frame
 * updates, sizes a buffer at four bytes per pixel and starts the camera. Each new frame is copied
 * into that buffer and decoded as BGRA32; the first result found is kept in Code and closes the
 * dialog with true. The exit button and Escape close it with false, and each of these paths stops
 * the camera and unsubscribes first.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZXing;

namespace DorriRo_3.Views.Dialogs {
	public partial class QRScannerDialog : Window {

		private App app { get { return Application.Current as App; } }

		byte[] buf = null;
		int width, height;
		BarcodeReader reader = new BarcodeReader();
		string code = "";
		public string Code { get { return code; } }

		public QRScannerDialog() {
			InitializeComponent();

			// These options let the reader try rotated and inverted images and search harder,
			// which costs time on each frame.
			reader.AutoRotate = true;
			reader.Options.TryHarder = true;
			reader.TryInverted = true;

		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			try {
				imgWebcam.Source = app.WebcamFrame;

				app.GraphBuilder.FrameObserver.FrameUpdated += FrameObserver_FrameUpdated;
				width = app.GraphBuilder.FrameObserver.Width;
				height = app.GraphBuilder.FrameObserver.Height;
				// Four bytes per pixel, so a 640 by 480 frame needs 1,228,800 bytes.
				buf = new byte[width * height * 4];

				app.StartCamera();
			} catch (Exception ex) {
				Trace.WriteLine(ex.Message + "\r\n" + ex.ToString());
				// On any failure here the dialog stays open and shows this message instead of a
				// picture.
				txtStatus.Text = "Cannot connect to webcam";
			}
		}

		private void btnExit_Click(object sender, RoutedEventArgs e) {
			app.StopCamera();
			app.GraphBuilder.FrameObserver.FrameUpdated -= FrameObserver_FrameUpdated;
			this.DialogResult = false;
		}

		void FrameObserver_FrameUpdated(double frameTime) {
			// The status text is hidden as soon as any frame arrives.
			txtStatus.Visibility = Visibility.Hidden;

			var t0 = DateTime.Now;
			app.GraphBuilder.FrameObserver.FillManagedBuffer(buf);

			Result result = reader.Decode(buf, app.GraphBuilder.FrameObserver.Width, app.GraphBuilder.FrameObserver.Height, RGBLuminanceSource.BitmapFormat.BGRA32);

			if (result != null) {
				app.StopCamera();
				app.GraphBuilder.FrameObserver.FrameUpdated -= FrameObserver_FrameUpdated;
				code = result.Text;
				this.DialogResult = true;
			}
		}

		private void Window_PreviewKeyDown(object sender, KeyEventArgs e) {
			if (e.Key == Key.Escape) {
				app.StopCamera();
				app.GraphBuilder.FrameObserver.FrameUpdated -= FrameObserver_FrameUpdated;
				this.DialogResult = false;
			}
		}

		private void Window_Closed(object sender, EventArgs e) {
			// However the dialog closes, the camera stops and no frame reaches it any more.
			app.StopCamera();
			app.GraphBuilder.FrameObserver.FrameUpdated -= FrameObserver_FrameUpdated;
		}
	}
}
