/*
 * Holds login page state for data binding: a show-password flag exposed as two opposite
 * visibilities, and an offline mode that greys out and disables login while forcing EnterEnabled
 * on. The derived properties have no setters, so each setter raises change notifications for the
 * properties computed from its field. Offline mode and EnterEnabled share the saved
 * wasEnterEnabled value, so the order of changes between them matters.
 */
using System.Windows;
using System.Windows.Media;
using DorriRo_SDK.Models;

namespace DorriRo_3.ViewModels {
	public class PageLoginViewModel : NotifyPropertyChanged {
		bool showPassword = false;
		public bool ShowPassword {
			get { return this.showPassword; }
			set {
				this.showPassword = value;
				// ShowPassword itself raises no notification, only the two visibilities derived
				// from it.
				this.OnPropertyChanged("ShowPasswordVisibility");
				this.OnPropertyChanged("HidePasswordVisibility");
			}
		}
		/// <summary>
		/// Hidden rather than Collapsed keeps the layout space, so swapping the two elements does
		/// not shift the page.
		/// </summary>
		public Visibility ShowPasswordVisibility { get { return this.showPassword ? Visibility.Visible : Visibility.Hidden; } }
		public Visibility HidePasswordVisibility { get { return !this.showPassword ? Visibility.Visible : Visibility.Hidden; } }

		bool offlineMode = false;
		public Brush LoginBackgroundColor {
			get {
				// While online a new orange brush is built on each read; offline returns the
				// shared light gray brush.
				if (!this.offlineMode)
					return new SolidColorBrush(Color.FromArgb(0xFF, 0xFE, 0x76, 0x08));
				else
					return Brushes.LightGray;
			}
		}
		public bool LoginEnabled {
			get {
				return !offlineMode;
			}
		}

		public bool OfflineMode {
			get { return this.offlineMode; }
			set {
				// Setting the same mode again changes nothing, so the saved EnterEnabled stays.
				if (this.offlineMode == value)
					return;
				this.offlineMode = value;
				this.OnPropertyChanged("LoginBackgroundColor");
				this.OnPropertyChanged("LoginEnabled");
				if (this.offlineMode) {
					// Going offline saves EnterEnabled and forces it true, and going back online
					// restores it.
					wasEnterEnabled = enterEnabled;
					EnterEnabled = true;
				} else {
					EnterEnabled = wasEnterEnabled;
				}
			}
		}
		/// <summary>
		/// Written only on going offline and read only on going back online, so an EnterEnabled set
		/// while offline is replaced by this saved value.
		/// </summary>
		bool wasEnterEnabled = false;
		bool enterEnabled = false;
		public bool EnterEnabled {
			get { return this.enterEnabled; }
			set {
				this.enterEnabled = value;
				this.OnPropertyChanged("EnterEnabled");
			}
		}

	}
}
