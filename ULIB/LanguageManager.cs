using System;
using System.Collections.Generic;
using System.Linq;

namespace ULIB
{
	/// <summary>
	/// The translations loaded, by language, and the labels of the active one.
	/// </summary>
	public static class LanguageManager
	{
		private static readonly Dictionary<string, Dictionary<string, string>> Loaded = new Dictionary<string, Dictionary<string, string>>();
		private static Dictionary<string, string> _labels = new Dictionary<string, string>();
		private static string _language = string.Empty;

		/// <summary>Raised with the language each time one is activated.</summary>
		public static event Action<string> TranslationChanged;

		public static string[] Translations { get { return Loaded.Keys.ToArray(); } }

		public static string Language
		{
			get { return _language; }
			set
			{
				_labels = Loaded[value];
				_language = value;
				if (TranslationChanged != null) TranslationChanged(value);
			}
		}

		internal static void Add(string language, Dictionary<string, string> labels)
		{
			Loaded[language] = labels;
		}

		/// <summary>The keys of the active language that begin with part, and their labels.</summary>
		public static Dictionary<string, string> GetKeyList(string part)
		{
			return _labels.Where(l => l.Key.StartsWith(part, StringComparison.Ordinal)).ToDictionary(l => l.Key, l => l.Value);
		}

		/// <summary>The label of the key, or the key itself where it has none.</summary>
		public static string GetLabel(string key)
		{
			string label;
			return _labels.TryGetValue(key, out label) ? label : key;
		}

		/// <summary>The label with its placeholder {0} replaced by the value.</summary>
		public static string GetReplacedLabel(string key, string value)
		{
			return GetLabel(key).Replace("{0}", value);
		}
	}
}
