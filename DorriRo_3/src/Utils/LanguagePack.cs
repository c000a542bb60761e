using System.Collections.Generic;

namespace DorriRo_3.Utils {
	class LanguagePack {
		public string Translate(string content) {
			// Unknown text is returned unchanged, and a null key throws.
			if (strings.ContainsKey(content))
				return strings[content];
			return content;
		}

		public void Add(string org, string trans) {
			// Adding the same source text again replaces its translation.
			strings[org] = trans;
		}

		Dictionary<string, string> strings = new Dictionary<string, string>();
	}
}
