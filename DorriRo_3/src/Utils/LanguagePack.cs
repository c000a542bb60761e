/*
 * Maps original strings to translations, where adding an original again replaces its translation
 * and unknown strings translate to themselves.
 */
using System.Collections.Generic;

namespace DorriRo_3.Utils {
	class LanguagePack {
		public string Translate(string content) {
			if (strings.ContainsKey(content))
				return strings[content];
			return content;
		}

		public void Add(string original, string translation) {
			strings[original] = translation;
		}

		Dictionary<string, string> strings = new Dictionary<string, string>();
	}
}
