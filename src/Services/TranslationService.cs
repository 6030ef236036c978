/*
 * Serves UI texts by key from a static dictionary that is built lazily. English defaults are
 * loaded first, then overridden from lang/<code>.ini under the application directory. Setting
 * LanguageCode drops the dictionary and calls Translator.Instance.Invalidate(), so the next
 * GetValue rebuilds it for the new code. GetValue and the setter are synchronized, so a rebuild
 * and a language switch cannot interleave.
 */
using wellevia.Converters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace wellevia.Services
{
	internal class TranslationService
	{
		/// <summary>
		/// The dictionary stays null until the first GetValue call.
		/// </summary>
		private static string _languageCode = "en-US";
		private static Dictionary<string, string> _dictionary;
		internal static string LanguageCode
		{
			get { return _languageCode; }
			// The setter and GetValue take the same lock, since update checks read texts from a
			// background thread.
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_languageCode = value;
				_dictionary = null;
				Translator.Instance.Invalidate();
			}
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		internal static string GetValue(string key)
		{
			// Rebuilt on the first call after start-up or after a language change.
			if (_dictionary == null)
			{
				_dictionary = new Dictionary<string, string>();
				// Defaults go in first because the file may only replace keys that already exist.
				AddDefaultItems();
				// For example, code "de-DE" reads lang/de-DE.ini. If that file is missing, the
				// English defaults are served.
				var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lang", _languageCode + ".ini");
				if (File.Exists(filePath))
				{
					using (StreamReader reader = new StreamReader(filePath))
					{
						string line;
						while ((line = reader.ReadLine()) != null)
						{
							// Lines starting with ';' are comments and are skipped, as are blank
							// lines.
							if (!string.IsNullOrWhiteSpace(line) && line[0] != ';')
							{
								var items = line.Split('=');
								// Exactly one '=' is required. "A=B=C" is ignored, so an override
								// value cannot contain '='.
								if (items.Length == 2)
								{
									var k = items[0].Trim();
									var v = items[1].Trim();
									// "Save = Speichern" trims to key "Save" and value
									// "Speichern". Unknown keys and empty values leave the English
									// text in place.
									if (_dictionary.ContainsKey(k) && v.Length > 0)
									{
										_dictionary[k] = v;
									}
								}
							}
						}
					}
				}
			}
			// An unknown key yields null instead of throwing.
			if (!_dictionary.ContainsKey(key))
			{
				return null;
			}
			return _dictionary[key];
		}
		/// <summary>
		/// Dictionary.Add throws on a repeated key, so every key here must be unique. The online
		/// translator removes underscores from values before sending them.
		/// </summary>
		private static void AddDefaultItems()
		{
			// These two entries can be overridden like any other, so a language file can give its
			// own name and code.
			_dictionary.Add("LanguageName", "English");
			_dictionary.Add("LanguageCode", "en-US");

			_dictionary.Add("UserManual", "User manual");
			_dictionary.Add("SwitchTheme", "Switch theme");
			_dictionary.Add("ReadOnlyMode", "Read only mode!");
			_dictionary.Add("Minimize", "Minimize");
			_dictionary.Add("Maximize", "Maximize");
			_dictionary.Add("Close", "Close");

			_dictionary.Add("Exit", "E_xit");
			_dictionary.Add("Yes", "_Yes");
			_dictionary.Add("No", "_No");
			_dictionary.Add("OK", "_OK");
			_dictionary.Add("Cancel", "_Cancel");
			_dictionary.Add("Error", "Error");
			_dictionary.Add("Translation", "Translation");

			_dictionary.Add("Cut", "Cut");
			_dictionary.Add("Copy", "Copy");
			_dictionary.Add("Paste", "Paste");
			_dictionary.Add("SelectAll", "Select all");


			_dictionary.Add("Index", "Index");
			_dictionary.Add("Key", "Key");
			_dictionary.Add("Source", "Source");
			_dictionary.Add("Target", "Target");

			_dictionary.Add("Add", "Add");
			_dictionary.Add("Remove", "Remove");
			_dictionary.Add("ShowUntranslatedOnly", "Show _untranslated only");

			_dictionary.Add("BrowseFileTitle", "Please select a file");
			_dictionary.Add("Open", "Open");
			_dictionary.Add("Save", "Save");
			_dictionary.Add("SaveAs", "Save as...");
			_dictionary.Add("AllFiles", "All Files");
			_dictionary.Add("SourceFile", "Source translation file");
			_dictionary.Add("TargetFile", "Target translation file");
			_dictionary.Add("SourceLanguage", "Source language");
			_dictionary.Add("TargetLanguage", "Target language");
			_dictionary.Add("Translate", "Translate");

			_dictionary.Add("Settings", "Settings");
			_dictionary.Add("GeneralSettings", "_General");
			_dictionary.Add("AutoCheckUpdates", "Automatically check for _updates");
			_dictionary.Add("AlwaysOnTop", "_Always on top");
			_dictionary.Add("Language", "_Language");
			_dictionary.Add("LogLevel", "L_og level");
			_dictionary.Add("LogLevelNone", "None");
			_dictionary.Add("LogLevelErrors", "Errors only");
			_dictionary.Add("LogLevelAll", "All messages");
			_dictionary.Add("UseGpu", "Use _hardware acceleration to render the user interface");

			_dictionary.Add("AppearanceSettings", "A_ppearance");
			_dictionary.Add("AccentColor", "Acc_ent color");
			_dictionary.Add("ChangeColor", "Change color");
			_dictionary.Add("FontFamily", "Font _family");
			_dictionary.Add("FontSize", "Font _size");
			_dictionary.Add("Red", "_Red");
			_dictionary.Add("Green", "_Green");
			_dictionary.Add("Blue", "_Blue");
			_dictionary.Add("Alpha", "_Alpha");
			_dictionary.Add("HexColor", "_Hex Color");

			_dictionary.Add("TranslationSettings", "_Translation");
			_dictionary.Add("CommentSeparator", "_Comment separator");
			_dictionary.Add("KeyValueSeparator", "_Key value separator");
			_dictionary.Add("AlwaysTranslate", "Always translate lines at _indexes");
			_dictionary.Add("Dictionary", "_Dictionary");
			_dictionary.Add("DictionaryOriginal", "Original");
			_dictionary.Add("DictionaryAlternate", "Alternate");

			_dictionary.Add("Updates", "Updates");
			_dictionary.Add("NewVersionAvailable", "New version available");
			_dictionary.Add("CheckForUpdates", "_Check for updates");
			_dictionary.Add("DownloadSelectedFiles", "_Download selected files");
			_dictionary.Add("WhatIsNew", "What's _new in recent versions");
			_dictionary.Add("File", "File");
			_dictionary.Add("FileSize", "Size");
			_dictionary.Add("ServerVersion", "Server version");
			_dictionary.Add("LocalVersion", "Local version");
			_dictionary.Add("Description", "Description");
			_dictionary.Add("NotInstalled", "Not installed");
			_dictionary.Add("MainExecutableFile", "Main executable file");
			_dictionary.Add("TranslationFileFor", "Translation file for");

			_dictionary.Add("About", "About");
			_dictionary.Add("AllRightsReserved", "All rights reserved.");
			_dictionary.Add("PublishedBy", "Published by");

			_dictionary.Add("LicensedTo", "This product is licensed to");
			_dictionary.Add("ExpiresOn", "Expires on");
			_dictionary.Add("ApplyLicense", "_Apply license");
			_dictionary.Add("RenewLicense", "_Renew license");
			_dictionary.Add("EnterLicense", "Enter your license data");
			// The language file is read line by line and split on '=', so an override for this
			// long text must fit on one line and contain no '='.
			_dictionary.Add("LicenseNotice", "Development is supported by user donations. If this software is useful to you, please consider becoming a registered user by making a one time donation. Paste here your license data available in My Account area of the website. Thank you for your support.");
			_dictionary.Add("MyAccount", "_My Account");
		}
	}
}
