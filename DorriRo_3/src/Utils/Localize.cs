namespace DorriRo_3.Utils {
	/// <summary>
	/// The app's translator: one LanguagePack for the whole app.
	/// </summary>
	public class Localize {
		private static Localize instance;
		public static Localize Instance {
			get {
				if (instance == null) {
					instance = new Localize();
				}
				return instance;
			}
		}

		LanguagePack pack = new LanguagePack();

		public string Translate(string content) {
			return pack.Translate(content);
		}
	}
}
