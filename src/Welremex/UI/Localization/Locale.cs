/*
 * Holds the translations in three static tables, for sentences, item type names and item type
 * uses, loaded from JSON files under gamedata/localization/<locale>/. RefreshLocale finds the
 * scene's Locale component, takes the saved locale name and calls SetLocale. SetLocale reads the
 * chosen locale first, then fills any missing keys from en-US and logs a warning for each. Lookups
 * of a missing key never throw: sentences fall back to the key itself, type names to the printable
 * item name and type uses to an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Welremex.JSON;
using UnityEngine;

namespace Welremex.UI.Localization
{
	public class Locale : MonoBehaviour
	{
		public static void RefreshLocale()
		{
			// Needs a Locale component in the loaded scene. The instance also holds the locale
			// name used by GetLocaleFolder and the two fonts.
			Locale.Instance = UnityEngine.Object.FindObjectOfType<Locale>();
			Locale.Instance.locale = SavedVariables.Get.Localization;
			Locale.SetLocale(Locale.Instance.locale);
			if (Locale.SentenceTranslations == null)
			{
				Log.WriteError("Failed to set locale to {0}, trying en-US", Locale.Instance.locale);
				Locale.SetLocale("en-US");
				if (Locale.SentenceTranslations == null)
				{
					Log.WriteError("Failed locale en-US as well :(");
				}
			}
		}

		/// <summary>
		/// Example: "types.json" with locale "de-DE" gives gamedata/localization/de-DE/types.json
		/// if that file exists. Otherwise it gives the en-US path, which is returned without
		/// checking. A null locale uses the instance's current one.
		/// </summary>
		public static string GetLocaleFolder(string file, string locale = null)
		{
			string path = string.Format("gamedata/localization/{0}/{1}", (locale != null) ? locale : Locale.Instance.locale, file);
			if (File.Exists(path))
			{
				return path;
			}
			return string.Format("gamedata/localization/en-US/{0}", file);
		}

		public static void SetLocale(string locale)
		{
			// A fresh sentence table is made on each call, so keys from a previous locale never
			// linger. The type tables below are replaced only when their file parses, so a failed
			// read keeps the previous ones.
			Locale.SentenceTranslations = new Dictionary<string, string>();
			JSONNode jsonnode;
			if (global::Welremex.JSON.JSON.Deserialize(Locale.GetLocaleFolder("localization.json", locale), out jsonnode, true))
			{
				Locale.LoadLocalizationJSON(jsonnode, false);
			}
			// This second pass, with isDefault set, adds only the keys the chosen locale lacked.
			// When the chosen locale has no file, GetLocaleFolder has already returned the en-US
			// file above, so this pass adds nothing.
			if (locale != "en-US" && global::Welremex.JSON.JSON.Deserialize(Locale.GetLocaleFolder("localization.json", "en-US"), out jsonnode, true))
			{
				Locale.LoadLocalizationJSON(jsonnode, true);
			}
			if (global::Welremex.JSON.JSON.Deserialize(Locale.GetLocaleFolder("types.json", locale), out jsonnode, true))
			{
				Locale.TypesTranslations = new Dictionary<string, string>(jsonnode.ChildCount);
				foreach (KeyValuePair<string, JSONNode> keyValuePair in jsonnode.LoopObject())
				{
					Locale.TypesTranslations[keyValuePair.Key] = keyValuePair.Value.GetAs<string>();
				}
			}
			if (locale != "en-US" && global::Welremex.JSON.JSON.Deserialize(Locale.GetLocaleFolder("types.json", "en-US"), out jsonnode, true))
			{
				if (Locale.TypesTranslations == null)
				{
					Locale.TypesTranslations = new Dictionary<string, string>();
				}
				foreach (KeyValuePair<string, JSONNode> keyValuePair in jsonnode.LoopObject())
				{
					if (!Locale.TypesTranslations.ContainsKey(keyValuePair.Key))
					{
						Log.WriteWarning("[Localization] Selected locale missed type {0}", keyValuePair.Key);
						Locale.TypesTranslations[keyValuePair.Key] = keyValuePair.Value.GetAs<string>();
					}
				}
			}
			if (global::Welremex.JSON.JSON.Deserialize(Locale.GetLocaleFolder("typeuses.json", locale), out jsonnode, true))
			{
				Locale.TypeUsesTranslations = new Dictionary<string, string>(jsonnode.ChildCount);
				foreach (KeyValuePair<string, JSONNode> keyValuePair in jsonnode.LoopObject())
				{
					Locale.TypeUsesTranslations[keyValuePair.Key] = keyValuePair.Value.GetAs<string>();
				}
			}
			if (locale != "en-US" && global::Welremex.JSON.JSON.Deserialize(Locale.GetLocaleFolder("typeuses.json", "en-US"), out jsonnode, true))
			{
				if (Locale.TypeUsesTranslations == null)
				{
					Locale.TypeUsesTranslations = new Dictionary<string, string>();
				}
				foreach (KeyValuePair<string, JSONNode> keyValuePair in jsonnode.LoopObject())
				{
					if (!Locale.TypeUsesTranslations.ContainsKey(keyValuePair.Key))
					{
						Log.WriteWarning("[Localization] Selected locale missed type use {0}", keyValuePair.Key);
						Locale.TypeUsesTranslations[keyValuePair.Key] = keyValuePair.Value.GetAs<string>();
					}
				}
			}
		}

		/// <summary>
		/// Flattens nested objects into dotted keys up to four levels deep, so
		/// {"popup":{"limits":{"crafting":...}}} is stored as popup.limits.crafting. Anything
		/// deeper than four levels is skipped. With isDefault, existing keys win, and each key
		/// added is logged as missing from the selected locale.
		/// </summary>
		private static void LoadLocalizationJSON(JSONNode localeJSON, bool isDefault)
		{
			foreach (KeyValuePair<string, JSONNode> keyValuePair in localeJSON.LoopObject())
			{
				string key = keyValuePair.Key;
				string dottedKey = key;
				if (keyValuePair.Value.NodeType == NodeType.Value)
				{
					if (isDefault)
					{
						if (Locale.SentenceTranslations.ContainsKey(dottedKey))
						{
							continue;
						}
						Log.WriteWarning("[Localization] Selected locale misses: {0}", dottedKey);
					}
					Locale.SentenceTranslations[key] = keyValuePair.Value.GetAs<string>();
					continue;
				}
				foreach (KeyValuePair<string, JSONNode> keyValuePair2 in keyValuePair.Value.LoopObject())
				{
					string key2 = keyValuePair2.Key;
					if (keyValuePair2.Value.NodeType == NodeType.Value)
					{
						dottedKey = string.Format("{0}.{1}", key, key2);
						if (isDefault)
						{
							if (Locale.SentenceTranslations.ContainsKey(dottedKey))
							{
								continue;
							}
							Log.WriteWarning("[Localization] Selected locale misses: {0}", dottedKey);
						}
						Locale.SentenceTranslations[dottedKey] = keyValuePair2.Value.GetAs<string>();
						continue;
					}
					foreach (KeyValuePair<string, JSONNode> keyValuePair3 in keyValuePair2.Value.LoopObject())
					{
						string key3 = keyValuePair3.Key;
						if (keyValuePair3.Value.NodeType == NodeType.Value)
						{
							dottedKey = string.Format("{0}.{1}.{2}", key, key2, key3);
							if (isDefault)
							{
								if (Locale.SentenceTranslations.ContainsKey(dottedKey))
								{
									continue;
								}
								Log.WriteWarning("[Localization] Selected locale misses: {0}", dottedKey);
							}
							Locale.SentenceTranslations[dottedKey] = keyValuePair3.Value.GetAs<string>();
							continue;
						}
						foreach (KeyValuePair<string, JSONNode> keyValuePair4 in keyValuePair3.Value.LoopObject())
						{
							string key4 = keyValuePair4.Key;
							if (keyValuePair4.Value.NodeType == NodeType.Value)
							{
								dottedKey = string.Format("{0}.{1}.{2}.{3}", key, key2, key3, key4);
								if (isDefault)
								{
									if (Locale.SentenceTranslations.ContainsKey(dottedKey))
									{
										continue;
									}
									Log.WriteWarning("[Localization] Selected locale misses: {0}", dottedKey);
								}
								Locale.SentenceTranslations[dottedKey] = keyValuePair4.Value.GetAs<string>();
							}
						}
					}
				}
			}
		}

		public static string GetTranslation(string input)
		{
			string result;
			// Returns the key itself when no table is loaded yet or the key is missing, so an
			// untranslated key shows up verbatim.
			if (Locale.SentenceTranslations == null || !Locale.SentenceTranslations.TryGetValue(input, out result))
			{
				result = input;
			}
			return result;
		}

		public static void GetTranslation(string input, bool useNorse, out Font usableFont, out string output)
		{
			if (Locale.SentenceTranslations == null || !Locale.SentenceTranslations.TryGetValue(input, out output))
			{
				output = input;
			}
			// The font comes from the scene instance, so this overload needs RefreshLocale to have
			// run.
			usableFont = (useNorse ? Locale.Instance.norseFont : Locale.Instance.restFont);
		}

		public static string GetTypeTranslation(ushort type)
		{
			string result;
			// Unlike GetTranslation, this has no null check on the table, so the types must be
			// loaded first. A missing name falls back to ItemTypes' printable name.
			if (Locale.TypesTranslations.TryGetValue(ItemTypes.IndexLookup.GetName(type), out result))
			{
				return result;
			}
			return ItemTypes.GetNamePrintable(type);
		}

		public static string GetTypeUse(ushort type)
		{
			string result;
			if (Locale.TypeUsesTranslations.TryGetValue(ItemTypes.IndexLookup.GetName(type), out result))
			{
				return result;
			}
			return string.Empty;
		}

		public Font norseFont;

		public Font restFont;

		private string locale;

		private static Locale Instance;

		private static Dictionary<string, string> SentenceTranslations;

		private static Dictionary<string, string> TypesTranslations;

		private static Dictionary<string, string> TypeUsesTranslations;
	}
}
