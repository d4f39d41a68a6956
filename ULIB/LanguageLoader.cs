using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ULIB
{
	/// <summary>
	/// Loads the translations table (a line a key: the key, then its label in each language, split
	/// by tabs, under a header line naming the languages) from the Data file or from the server.
	/// </summary>
	public static class LanguageLoader
	{
		public const string FilePath = "./Assets/UnityPHPGateway/Example/Data/translations.txt";

		/// <summary>Loads every language and activates the current one, or else the first.</summary>
		public static void Init(bool fromLocalFile)
		{
			if (fromLocalFile) Load(File.ReadAllText(FilePath));
			else Gateway.GetSender().Call("Language", "Load", null, reply => Load((string)reply));
		}

		private static void Load(string table)
		{
			List<string[]> rows = table.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0).Select(l => l.Split('\t')).ToList();
			for (int column = 1; column < rows[0].Length; column++)
				LanguageManager.Add(rows[0][column], rows.Skip(1).ToDictionary(r => r[0], r => r[column]));
			LanguageManager.Language = LanguageManager.Translations.Contains(LanguageManager.Language) ? LanguageManager.Language : rows[0][1];
		}

		/// <summary>A button a language; a click activates it.</summary>
		public static void ShowGUI()
		{
			foreach (string language in LanguageManager.Translations)
				if (GUILayout.Button(language)) LanguageManager.Language = language;
		}
	}
}
