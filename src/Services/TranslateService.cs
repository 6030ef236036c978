/*
 * Keeps one TranslationItem row per line of a source key/value text file, matches a target file's
 * lines onto those rows, fills targets through an online translation endpoint, and writes either
 * side back out. OpenFile with isSource true must run first, because it builds the rows. Opening a
 * target only sets TargetValue on existing rows. Translate walks the rows and calls the private
 * HTTP overload. TranslateCmd chains opening, language checks, translating and saving. Separators,
 * language codes and other options come from the shared settings in IDataService.
 */
using wellevia.Data;
using wellevia.Events;
using wellevia.Interfaces;
using wellevia.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

namespace wellevia.Services
{
	class TranslateService : ITranslateService
	{
		private readonly ILogger _log;
		private readonly IDataService _dataService;
		private readonly HttpClient _httpClient;
		/// <summary>
		/// Set only when the HTTP overload catches an exception. While it is set, Translate skips
		/// every remaining online request in that pass.
		/// </summary>
		private bool _connectionError;

		/// <summary>
		/// Codes accepted by TranslateCmd. They are sent unchanged as the sl and tl query values.
		/// </summary>
		public List<string> SupportedLanguageCodes { get; } = new List<string>()
		{
			"en",
			"hy",
			"az",
			"bg",
			"zh-CN",
			"zh-TW",
			"hr",
			"cs",
			"da",
			"nl",
			"et",
			"fi",
			"fr",
			"ka",
			"de",
			"el",
			"iw",
			"hi",
			"hu",
			"is",
			"ga",
			"it",
			"ja",
			"ko",
			"lv",
			"lt",
			"no",
			"pl",
			"pt",
			"pt-PT",
			"ro",
			"ru",
			"sr",
			"sk",
			"sl",
			"es",
			"sv",
			"th",
			"tr",
			"uk",
			"vi",
			"yi"
		};

		internal TranslateService(ILogger log, IDataService dataService, HttpClient httpClient)
		{
			_log = log;
			_dataService = dataService;
			_httpClient = httpClient;
			TranslationItems = new ObservableCollection<TranslationItem>();
		}
		public string SourceTranslationFile { get; set; }
		/// <summary>
		/// Backed by the shared settings, so the value read here is the one Translate sends.
		/// </summary>
		public string SourceLanguageCode { get => _dataService.Data.Settings.SourceLanguageCode; set => _dataService.Data.Settings.SourceLanguageCode = value; }
		public string TargetTranslationFile { get; set; }
		public string TargetLanguageCode { get => _dataService.Data.Settings.TargetLanguageCode; set => _dataService.Data.Settings.TargetLanguageCode = value; }
		public bool IsCanceled { get; set; }
		public ObservableCollection<TranslationItem> TranslationItems { get; private set; }

		public async Task<bool> Translate()
		{
			IsCanceled = false;
			var index = 0;
			var stopWatch = Stopwatch.StartNew();
			// A comma list such as "3,,7" gives [3, 7]. A non-numeric entry makes int.Parse throw
			// before the loop, outside its catch.
			var alwaysTranslateIndexes = _dataService.Data.Settings.AlwaysTranslateIndexes.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
			foreach (var ti in TranslationItems)
			{
				if (IsCanceled)
				{
					_log.Info("Translation canceled by user.");
					break;
				}
				try
				{
					// Rows marked SourceRequired or with no source text are left untouched.
					if (ti.SourceRequired || string.IsNullOrEmpty(ti.SourceValue)) { continue; }
					// A row is sent online if its target is required, or if its index is listed
					// and it is not a comment. For example, listed index 5 holding "# header" with
					// separator "#" is not sent. It falls through to the comment branch instead.
					if (ti.TargetRequired || (alwaysTranslateIndexes.Contains(ti.Index) && !ti.SourceValue.StartsWith(_dataService.Data.Settings.CommentSeparator)))
					{
						if (_connectionError) { continue; }
						var translatedValue = await Translate(ti.SourceValue, _dataService.Data.Settings.SourceLanguageCode, _dataService.Data.Settings.TargetLanguageCode, _dataService.Data.Settings.Dictionary);
						// Null means no usable result or a failure, so the existing target is
						// kept.
						if (translatedValue == null) { continue; }
						ti.TargetValue = translatedValue;
						// Counts only rows that actually received a translation, for the summary
						// log.
						index++;
						continue;
					}
					if (ti.SourceValue.StartsWith(_dataService.Data.Settings.CommentSeparator))
					{
						// Comment rows are copied verbatim when their target is blank, or always
						// when their index is listed.
						if (string.IsNullOrWhiteSpace(ti.TargetValue) || alwaysTranslateIndexes.Contains(ti.Index))
						{
							ti.TargetValue = ti.SourceValue;
						}
					}
				}
				catch (Exception e)
				{
					_log.Error(e, $"Error while translating line with index {ti.Index}.");
				}
			}
			// Cleared so the next pass tries online requests again.
			_connectionError = false;
			stopWatch.Stop();
			_log.Info($"Translated {index} out of {TranslationItems.Count} entries in {stopWatch.Elapsed.TotalSeconds:F2} seconds.");
			return true;
		}

		public async Task<bool> TranslateCmd(TranslateOptions e)
		{
			try
			{
				// OpenFile logs and swallows its errors and nulls the path, so the path check is
				// the only failure signal.
				if (File.Exists(e.SourceFile))
				{
					OpenFile(e.SourceFile, true);
					// A source that could not be read leaves the target file untouched.
					if (SourceTranslationFile == null) { return false; }
				}
				else
				{
					_log.Warn($"Source file '{e.SourceFile}' does not exist.");
					return false;
				}

				if (File.Exists(e.TargetFile))
				{
					OpenFile(e.TargetFile, false);
					if (TargetTranslationFile == null) { return false; }
				}
				else
				{
					// Nothing is read, and the rows' target values are written to this path at the
					// end.
					_log.Info($"Target file '{e.TargetFile}' does not exist. It will be created.");
				}

				// Codes are checked after the files are loaded, so a bad code returns false before
				// anything is written.
				if (SupportedLanguageCodes.Contains(e.SourceCode))
				{
					SourceLanguageCode = e.SourceCode;
				}
				else
				{
					_log.Warn($"Source file language code '{e.SourceCode}' is not supported.");
					return false;
				}
				if (SupportedLanguageCodes.Contains(e.TargetCode))
				{
					TargetLanguageCode = e.TargetCode;
				}
				else
				{
					_log.Warn($"Target file language code '{e.TargetCode}' is not supported.");
					return false;
				}

				await Translate();
				// Saves with isSource false, so the target values are written.
				return SaveToFile(e.TargetFile, false);
			}
			catch (Exception ex)
			{
				_log.Error("Could not perform translation", ex);
				return false;
			}
		}

		public void OpenFile(string file, bool isSource)
		{
			try
			{
				var commentSeparator = _dataService.Data.Settings.CommentSeparator;
				var keyValueSeparator = _dataService.Data.Settings.KeyValueSeparator;

				if (isSource)
				{
					SourceTranslationFile = file;
					TargetTranslationFile = null;
					// Opening a source replaces all rows and forgets the target path, because
					// target values belong to the rows.
					TranslationItems.Clear();
					int index = 0;
					foreach (string currentLine in File.ReadLines(file))
					{
						string key = string.Empty;
						string value = string.Empty;

						// Blank and comment lines become rows with an empty key and the whole line
						// as value, so Index equals the zero-based line number. A line that splits
						// into other than two parts, such as "a=b=c" with "=", also becomes a row
						// with empty key and value.
						if (string.IsNullOrWhiteSpace(currentLine) || currentLine.StartsWith(commentSeparator, StringComparison.OrdinalIgnoreCase))
						{
							value = currentLine;
						}
						else
						{
							var items = currentLine.Split(new string[] { keyValueSeparator }, StringSplitOptions.None);
							if (items.Length == 2)
							{
								key = items[0];
								value = items[1].Trim();
							}
						}
						TranslationItems.Add(new TranslationItem() { Index = index, Key = key, SourceValue = value });
						index++;
					}
				}
				else
				{
					TargetTranslationFile = file;
					var index = 0;
					foreach (var item in TranslationItems)
					{
						// Every target is cleared first, so rows that no target line matches stay
						// null.
						item.TargetValue = null;
					}
					foreach (string currentLine in File.ReadLines(file))
					{
						index++;
						string key = string.Empty;
						string value = string.Empty;

						if (currentLine.StartsWith(commentSeparator, StringComparison.OrdinalIgnoreCase))
						{
							var splitCommentLine = currentLine.Split(' ');
							var firstValue = splitCommentLine[0];
							// A target comment goes to the first source comment starting with the
							// same first word that has no target yet, so several comments sharing a
							// first word fill the source comments in order.
							var comment = TranslationItems.FirstOrDefault(x => x.TargetValue == null && x.SourceValue != null && x.SourceValue.StartsWith(firstValue));
							if (comment != null)
							{
								comment.TargetValue = currentLine;
							}
						}
						else
						{
							var items = currentLine.Split(new string[] { keyValueSeparator }, StringSplitOptions.None);
							if (items.Length == 2)
							{
								key = items[0];
								value = items[1].Trim();
								// Matched by key to the first row only, so with duplicate source
								// keys just the first receives the value.
								var translationItem = TranslationItems.FirstOrDefault(x => x.Key == key);
								if (translationItem != null)
								{
									translationItem.TargetValue = value;
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				_log.Error("Could not open file: " + file, e);
				// A file that could not be read is not kept as the open file, so it is never saved over.
				if (isSource) { SourceTranslationFile = null; } else { TargetTranslationFile = null; }
			}
		}

		public bool SaveToFile(string file, bool isSource)
		{
			try
			{
				var keyValueSeparator = _dataService.Data.Settings.KeyValueSeparator;
				var sb = new StringBuilder();
				foreach (TranslationItem item in TranslationItems)
				{
					if (isSource)
					{
						// Keyless rows (blank or comment lines) are written as their bare value;
						// others as key, separator, value.
						if (string.IsNullOrWhiteSpace(item.Key))
						{
							sb.AppendLine(item.SourceValue);
						}
						else
						{
							sb.AppendLine($"{item.Key}{keyValueSeparator}{item.SourceValue}");
						}
					}
					else
					{
						if (string.IsNullOrWhiteSpace(item.Key))
						{
							if (string.IsNullOrWhiteSpace(item.TargetValue))
							{
								// A blank target on a keyless row takes the source text, which
								// also changes the row in memory.
								item.TargetValue = item.SourceValue;
							}
							sb.AppendLine(item.TargetValue);
						}
						else
						{
							sb.AppendLine($"{item.Key}{keyValueSeparator}{item.TargetValue}");
						}
					}
				}
				// Trailing line breaks are trimmed, so the file does not end with an empty line.
				File.WriteAllText(file, sb.ToString().TrimEnd('\r', '\n'), Encoding.UTF8);
				return true;
			}
			catch (Exception e)
			{
				_log.Error("Could not save file: " + file, e);
				return false;
			}
		}

		private async Task<string> Translate(string input, string inputLanguageCode, string outputLanguageCode, int dictionary)
		{
			try
			{
				// Dictionary setting 0 selects the "gtx" client; any other value selects the other
				// one.
				var dict = dictionary == 0 ? "gtx" : "dict-chrome-ex";
				// Underscores are dropped, so "_Save as" is sent as "Save as". An input that
				// encodes to nothing sends no request and returns null.
				var encodedString = WebUtility.UrlEncode(input.Replace("_", ""));
				if (!string.IsNullOrWhiteSpace(encodedString))
				{
					var url = $"https://translate.googleapis.com/translate_a/single?client={dict}&sl={inputLanguageCode}&tl={outputLanguageCode}&q={encodedString}&dt=t&dj=1";
					using (var response = await _httpClient.GetAsync(url))
					{
						if (response.IsSuccessStatusCode)
						{
							var responseText = await response.Content.ReadAsStringAsync();
							if (responseText != null)
							{
								List<string> translationSentences = new List<string>();
								int searchStartIndex = 0;
								while (true)
								{
									// The response is scanned as text. Each segment between
									// "trans":" and ","orig": is one sentence; 9 is the length of
									// the opening marker. The sentences are joined with no
									// separator.
									int startIndex = responseText.IndexOf("\"trans\":\"", searchStartIndex);
									if (startIndex == -1) break;
									int endIndex = responseText.IndexOf("\",\"orig\":", startIndex);
									string translationSentence = Regex.Unescape(responseText.Substring(startIndex + 9, endIndex - startIndex - 9));
									translationSentences.Add(translationSentence);
									searchStartIndex = endIndex + 1;
								}
								if (translationSentences.Count > 0)
								{
									return String.Concat(translationSentences);
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// Only exceptions set the flag; a non-success status just returns null.
				_connectionError = true;
				_log.Warn("Could not connect for online translation.", e);
				return null;
			}
			return null;
		}
	}
}
