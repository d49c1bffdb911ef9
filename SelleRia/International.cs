/*
 * Loads translated strings for one product from language files and looks them up by their escaped,
 * trimmed source text. Init first fetches the possible-language names, then builds the
 * available-language list from the server's latest-version JSON and local folders. It then
 * re-downloads cached files whose server timestamps differ and loads the chosen language, falling
 * back from user isolated storage to the program's languages folder. Loaded pairs sit in a shared
 * dictionary read by LocalisedWithComment, which with the "generateLanguages" argument also
 * appends missing keys to language files. The static constructor reads these command-line switches
 * before any member runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Text.RegularExpressions;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace SelleRia
{
	public static class International
	{
		/// <summary>
		/// JSON shape returned by the latest-version endpoint; only languages is read here.
		/// </summary>
		public class LatestVersion {
			public string[] languages;
			public string releaseNotes;
			public Version version;

			public static LatestVersion Parse(string latestVersionString) {
				var lv = JsonConvert.DeserializeObject<LatestVersion>(latestVersionString);
				return lv;
			}
		}

		/// <summary>
		/// Stays null until GetAvailableLanguages first runs, after which that list is reused for
		/// every later call and also serves as a lock object in LocalisedWithComment.
		/// </summary>
		private static List<String> _availableLanguges = null;

		/// <summary>
		/// Yields nothing until GetAvailableLanguages has built the list.
		/// </summary>
		public static IEnumerable<String> AvailableLanguages {
			get {
				if (_availableLanguges != null) {
					foreach (var l in _availableLanguges) {
						yield return l;
					}
				}
			}
		}

		private static String _productIdentifier = null;

		//valuses from the actual file.
		private static Dictionary<String, String> _localisedStrings = new Dictionary<string, string>();

		/// <summary>
		/// Resolved against the current working directory on each access, e.g. "C:\App" gives
		/// "C:\App/languages".
		/// </summary>
		private static String LANGUAGE_DIRECTORY => System.Environment.CurrentDirectory + "/languages";
		private static String SERVER_POSSIBLE_LANGUAGES_URL = "http://language-service.example/i18n/Languages";
		/// <summary>
		/// Depends on _productIdentifier, so it only names the product's folder after Init has set
		/// it.
		/// </summary>
		private static String SERVER_LANGUAGE_DIRECTORY => "http://language-service.example/" + "/i18n/" + _productIdentifier + "/Languages";
		private const string BASE_WEBSITE_URL = "http://language-service.example/";

		private static String _FileNameFor(String language) {
			return LANGUAGE_DIRECTORY + "/" + language + ".sdslanguage";
		}
		/// <summary>
		/// Accepts only non-empty names without invalid file-name characters and other than "." or
		/// "..", so a language code maps to a single file name in the folder.
		/// </summary>
		private static bool _IsLanguageFileName(String language) {
			return !string.IsNullOrEmpty(language)
				&& language.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
				&& language != "."
				&& language != "..";
		}
		/// <summary>
		/// Reads the store's non-public m_RootDir field by reflection and creates its languages
		/// subfolder on demand.
		/// </summary>
		private static String GetIsolatedStoragePath(IsolatedStorageFile store) {
			var path = store.GetType().GetField("m_RootDir", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(store).ToString();
			path = Path.Combine(path, "languages");
			if (!Directory.Exists(path)) {
				Directory.CreateDirectory(path);
			}
			return path;
		}
		/// <summary>
		/// Creates a directory named after the language, then returns that path plus
		/// ".sdslanguage", so the file sits beside that folder, e.g.
		/// root/languages/fr-FR.sdslanguage. The scans below only look at files, so the folder is
		/// ignored.
		/// </summary>
		private static String _FileNameFor(String language, IsolatedStorageFile store) {
			var folderPath = Path.Combine(GetIsolatedStoragePath(store), language ?? "");
			if (!Directory.Exists(folderPath)) {
				Directory.CreateDirectory(folderPath);
			}
			return folderPath + ".sdslanguage";
		}
		private static String _URLFor(String language) {
			return _URLForFileName(language + ".sdslanguage");
		}
		/// <summary>
		/// Drops directory and extension, so a full local path and a bare name give the same URL,
		/// e.g. ".../fr-FR.sdslanguage" becomes SERVER_LANGUAGE_DIRECTORY + "/fr-FR".
		/// </summary>
		private static String _URLForFileName(String fileName) {
			return SERVER_LANGUAGE_DIRECTORY + "/" + Path.GetFileNameWithoutExtension(fileName);
		}
		/// <summary>
		/// Code-to-name pairs, cleared and refilled on each download.
		/// </summary>
		private static Dictionary<String, String> _possibleLanguages = new Dictionary<String, String>();
		private const int DEFAULT_TRIES = 1;

		/// <summary>
		/// tries counts extra attempts after a WebException; a retry goes without the proxy. Init
		/// passes -1, so its first WebException is reported at once. Other exceptions never retry.
		/// </summary>
		private static void _DownloadPossibleLanguages(Action<Exception> completion = null, int tries = DEFAULT_TRIES, IWebProxy proxy = null) {
			try {
				_possibleLanguages.Clear();
				// Matches quoted pairs such as "en-gb": "English", giving key en-gb and name
				// English.
				String pattern = "(?:'|\")([a-z\\-]+)(?:'|\")\\s*:\\s*(?:'|\")([a-z\\-\\s]+)(?:'|\")";
				String possibleLanguages = "";
				using (WebClient client = new WebClient()) {
					client.Proxy = proxy;
					possibleLanguages = client.DownloadString(SERVER_POSSIBLE_LANGUAGES_URL);
				}

				foreach (Match match in Regex.Matches(possibleLanguages, pattern, RegexOptions.IgnoreCase)) {
					String key = match.Groups[1].Value;
					String name = match.Groups[2].Value;
					// A repeated key makes Add throw; the general catch reports it and leaves the
					// dictionary partly filled.
					_possibleLanguages.Add(key, name);
				}

				if (completion != null) completion(null);
			} catch (WebException exception) {
				if (tries > 0) _DownloadPossibleLanguages(completion, tries - 1, null);
				else if (completion != null) completion(exception);
			} catch (Exception exception) {
				if (completion != null) completion(exception);
			}
		}

		/// <summary>
		/// Every callback here runs before its call returns, so succeeded is final at return. It is
		/// false if either download failed, while the language may still load from local files. The
		/// product id must be set first because every URL uses it.
		/// </summary>
		public static bool Init(DRABETROProductIdentifier productIdentifier, String chosenLanguage = "en-GB", Action completion = null, IWebProxy proxy = null) {
			var succeeded = true;
			_productIdentifier = productIdentifier.ToString();
			_DownloadPossibleLanguages((exn) => {
				if (exn != null) succeeded = false;

				GetAvailableLanguages((languages, exn2) => {
					if (exn2 != null) succeeded = false;

					SynchroniseLanguageFiles(() => {
						string fuzzyChosen = null;

						// A case-insensitive match takes the list's spelling, e.g. "EN-gb" becomes
						// "en-GB". Without a match the requested text is used as is.
						fuzzyChosen = languages.FirstOrDefault((l) => l.Equals(chosenLanguage, StringComparison.InvariantCultureIgnoreCase));
						if (fuzzyChosen == null) fuzzyChosen = chosenLanguage;
						_LoadLanguage(fuzzyChosen, completion);
					});
				});
			}, tries: -1);
			return succeeded;
		}

		/// <summary>
		/// Applies only to language-file downloads.
		/// </summary>
		public static int TimeoutInMilliseconds = 10000;
		private static Object languageFileLock = new Object();
		private static bool flushUserLanguageFile = false;

		/// <summary>
		/// Tries the isolated-storage copy, then the program folder. Each attempt downloads into
		/// isolated storage when its file is missing, so the second attempt needs the
		/// program-folder file to exist already. When both fail, lookups return the source text.
		/// completion runs once for each attempt that opens a file, so it can run twice.
		/// </summary>
		private static void _LoadLanguage(String language, Action completion) {
			String languageFileName = _FileNameFor(language, IsolatedStorageFile.GetUserStoreForAssembly());

			// Deleting the cached file makes the next step download it again.
			if (flushUserLanguageFile) {
				try {
					File.Delete(languageFileName);
				} catch { }
			}

			if (!_LoadLanguage(language, completion, languageFileName)) {
				//try loading the language from the program's folder.
				languageFileName = _FileNameFor(language);
				if (!_LoadLanguage(language, completion, languageFileName)) {
					translationsLoaded = false;
				}
			}
		}
		private static bool _LoadLanguage(String language, Action completion, String languageFileName) {
			if (!File.Exists(languageFileName)){
				_DownloadLanguageFileFor(language);
			}

			if (!File.Exists(languageFileName)){
				return false;
			}

			try {
				using (var file = File.Open(languageFileName, FileMode.Open, FileAccess.Read))
				using (var reader = new StreamReader(file)) {
					var contents = reader.ReadToEnd();

					// Works per line, capturing text between the outer quotes on each side of '=',
					// e.g. "Save" = "Enregistrer" gives key Save and value Enregistrer. Comment
					// lines have no such pair.
					var regex = new Regex("\"((?!^\\\\\").*)\"\\s*=\\s*\"((?!^\\\\\").*)\"", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
					var allMatches = regex.Matches(contents).Cast<Match>().ToList();

					// A file without pairs counts as a failure so the caller falls back, and the
					// previous dictionary stays in place.
					if (allMatches.Count < 1){
						return false;
					}

					// A new dictionary replaces the old one. For a repeated key, the first
					// occurrence wins.
					_localisedStrings = new Dictionary<string, string>();
					allMatches.Select(m => new { key = m.Groups[1]?.Value, value = m.Groups[2]?.Value }).ToList().ForEach((match) => {
						if (!_localisedStrings.ContainsKey(match.key)) _localisedStrings.Add(match.key, match.value);
					});

					return true;
				}
			} catch (UnauthorizedAccessException) {
				return false;
			} finally {
				if (completion != null)
					completion();
			}
		}
		private static bool _DownloadLanguageFileFor(String language) {
			return DownloadLanguageFile(_FileNameFor(language, IsolatedStorageFile.GetUserStoreForAssembly()));
		}

		/// <summary>
		/// Downloads to a ".temp" file, replaces the target and stamps it with the server's
		/// Last-Modified time, so _SynchroniseLanguageFile can compare times later. Without that
		/// header the current time is used. Only WebException yields false; IO errors propagate.
		/// </summary>
		public static bool DownloadLanguageFile(String languageFileName) {
			lock (languageFileLock) {
				try {
					var tempFileName = languageFileName + ".temp";

					if (File.Exists(tempFileName))
						File.Delete(tempFileName);
					var downloadFileName = Path.GetFileName(tempFileName);

					var request = WebRequest.Create(_URLForFileName(languageFileName));
					request.Method = "GET";
					request.Timeout = TimeoutInMilliseconds;
					var date = new DateTime();
					using (var response = request.GetResponse()) {
						if (!DateTime.TryParse(response.Headers.Get("last-modified"), out date)) {
							date = DateTime.Now;
						}
						using (var outStream = File.Create(tempFileName))
						using (var inStream = new StreamReader(response.GetResponseStream())) {
							var allText = inStream.ReadToEnd();
							using (var writer = new StreamWriter(outStream)) {
								writer.Write(allText);
							}
						}
					}

					// Going through the temp file leaves the old file untouched when the download
					// fails.
					if (File.Exists(languageFileName))
						File.Delete(languageFileName);
					File.Copy(tempFileName, languageFileName);
					File.Delete(tempFileName);

					// Set last, because writing and copying would leave the time at now.
					File.SetLastWriteTime(languageFileName, date);
				} catch (System.Net.WebException) {
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Builds the list once, then returns the cached list on every later call without network
		/// access. en-GB comes first, then valid server codes, then file names from isolated
		/// storage and the program folder. A WebException is passed along with the list, while
		/// other exceptions report an empty array. An empty response returns after en-GB only and
		/// skips the folder scans. The finally invokes completion unless an earlier branch cleared
		/// it, so it runs once.
		/// </summary>
		public static void GetAvailableLanguages(Action<IEnumerable<String>, Exception> completion) {

			if (_availableLanguges != null) {
				completion?.Invoke(_availableLanguges, null);
				return;
			}

			Exception exn = null;
			try {
				_availableLanguges = new List<string>();
				_availableLanguges.Add("en-GB");
				{
					try {
						var request = WebRequest.Create($"{BASE_WEBSITE_URL}/LatestVersion/JSON/" + _productIdentifier);
						request.Method = "GET";
						using (var response = request.GetResponse())
						using (var stream = new StreamReader(response.GetResponseStream())) {
							var contents = stream.ReadToEnd();
							if (string.IsNullOrEmpty(contents)) {
								completion?.Invoke(_availableLanguges, null);
								completion = null;
								return;
							}

							if (string.IsNullOrEmpty(contents)) {
								completion?.Invoke(_availableLanguges, null);
								completion = null;
								return;
							}

							// If the JSON lacks languages, ToList throws and the outer catch
							// reports an empty array, while later calls still get the cached list
							// holding en-GB.
							var latestVersionFromServer = LatestVersion.Parse(contents);

							//add languages
							{
								var newLangs = latestVersionFromServer.languages.ToList();

								foreach (var l in newLangs) {
									if (!_IsLanguageFileName(l)) continue;
									if (!_availableLanguges.Contains(l)) {
										_availableLanguges.Add(l);
									}
								}
							}
						}
					}catch(System.Net.WebException exception) {
						exn = exception;
						//could not access network, try using the isolated storage
					}

					{
						// Runs even after a network failure. Duplicates are skipped, so scan order
						// only affects list order.
						UpdateAvailableLanguages(GetIsolatedStoragePath(IsolatedStorageFile.GetUserStoreForAssembly()));
						UpdateAvailableLanguages(LANGUAGE_DIRECTORY);
					}
				}
			} catch(Exception ex) {
				completion?.Invoke(new string[] { }, ex);
				completion = null;
			} finally {
				if (_availableLanguges == null) {
					_availableLanguges = new List<string>();
				}
				completion?.Invoke(_availableLanguges, exn);
			}
		}
		/// <summary>
		/// Adds each file's name when its extension is ".sdslanguage" in any case, e.g.
		/// "de-DE.SDSLANGUAGE" adds "de-DE".
		/// </summary>
		private static void UpdateAvailableLanguages(string path) {
			if (!Directory.Exists(path)) return;

			foreach (var file in System.IO.Directory.EnumerateFiles(path)) {
				if (System.IO.Path.GetExtension(file).Equals(".sdslanguage", StringComparison.InvariantCultureIgnoreCase)) {
					var languageFileWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(file);
					if (!_availableLanguges.Contains(languageFileWithoutExtension)) _availableLanguges.Add(languageFileWithoutExtension);
				}
			}
		}

		/// <summary>
		/// Checks every file in the isolated-storage languages folder. GetIsolatedStoragePath
		/// creates that folder, so completion normally runs.
		/// </summary>
		public static void SynchroniseLanguageFiles(Action completion = null) {
			string directory = GetIsolatedStoragePath(IsolatedStorageFile.GetUserStoreForAssembly());
			if (!Directory.Exists(directory))
				return;

			Directory.EnumerateFiles(directory).ToList().ForEach(_SynchroniseLanguageFile);

			completion?.Invoke();
		}
		/// <summary>
		/// Uses a HEAD request and re-downloads when the server and local times differ by more than
		/// one second in either direction, e.g. 10:00:00 against 10:00:00.8 keeps the local copy. A
		/// network error or missing header keeps it as well.
		/// </summary>
		private static void _SynchroniseLanguageFile(string file) {
			if (!File.Exists(file))
				return;

			DateTime localLastModified = System.IO.File.GetLastWriteTime(file);
			var urlForFile = _URLForFileName(Path.GetFileName(file));
			try {
				var request = WebRequest.Create(urlForFile);
				request.Method = "HEAD";

				using (WebResponse response = request.GetResponse()) {
					var lastModifiedString = response.Headers.Get("last-modified");
					DateTime serverLastModified = new DateTime();
					if (!DateTime.TryParse(lastModifiedString, out serverLastModified)) {
						return;
					}

					if (Math.Abs((serverLastModified - localLastModified).TotalSeconds) > 1) {
						DownloadLanguageFile(file);
					}
				}
			} catch (WebException) {
			}
		}

		/// <summary>
		/// GetCultureInfo throws CultureNotFoundException for an unknown name.
		/// </summary>
		public static string DisplayNameFor(String language) {
			return CultureInfo.GetCultureInfo(language).DisplayName;
		}
		private static bool debugMode = false;
		private static bool languagesShouldGenerate = false;

		/// <summary>
		/// Starts true and turns false only when no usable file loads; from then on lookups return
		/// input unchanged unless generating.
		/// </summary>
		private static bool translationsLoaded = true;

		/// <summary>
		/// Each switch must equal a whole command-line argument.
		/// </summary>
		static International() {
			var args = Environment.GetCommandLineArgs();

			languagesShouldGenerate = args.Contains("generateLanguages");
			debugMode = args.Contains("debugLanguages");

			flushUserLanguageFile = args.Contains("flushUserLanguageFile");
		}

		private static String LocalisedWithoutComment(this String stringToTranslate) {
			return LocalisedWithComment(stringToTranslate, "");
		}

		/// <summary>
		/// The format string itself is the key, placeholders included, e.g. "{0} items".
		/// </summary>
		public static string LocalisedFormat(string format, params object[] args) {
			return String.Format(LocalisedWithoutComment(format), args);
		}

		/// <summary>
		/// The key is the escaped, trimmed text, matching how files store it. Unknown keys are
		/// added mapping to themselves, so later calls take the else branch and skip generation. An
		/// empty translation falls through to return the escaped, trimmed key.
		/// </summary>
		public static string LocalisedWithComment(this string stringToTranslate, string comment) {
			if (!translationsLoaded && !languagesShouldGenerate) return stringToTranslate;
			if (string.IsNullOrWhiteSpace(stringToTranslate))
				return stringToTranslate;

			// Gives a visible marker for every non-blank string without any lookup.
			if (debugMode) return "_____________" + stringToTranslate.ToUpper();
			// Nothing is looked up or generated before the available-language list exists, since
			// that list is the lock object.
			if (_availableLanguges == null) return stringToTranslate;

			stringToTranslate = stringToTranslate.escape().Trim();

			lock (_availableLanguges) {
				if (_localisedStrings.ContainsKey(stringToTranslate) == false) {
					// if needs be, write file.
					if (languagesShouldGenerate) {
						// The list is cached by now, so this callback runs synchronously for every
						// language inside the lock.
						International.GetAvailableLanguages((IEnumerable<string> languages, Exception ex) => {
							lock (languageFileLock) {
								//write file.
								foreach (var language in languages) {
									if (!_IsLanguageFileName(language)) continue;
									if (!Directory.Exists(International.LANGUAGE_DIRECTORY))
										Directory.CreateDirectory(International.LANGUAGE_DIRECTORY);

									var fileName = International.LANGUAGE_DIRECTORY + "/" + language + ".sdslanguage";

									if (!File.Exists(fileName)) {
										// File.Create returns an open stream, which must close
										// before File.Open reopens the file.
										File.Create(fileName).Dispose();
									}

									// ReadToEnd leaves the position at the end, so the writer
									// appends.
									using (var file = File.Open(fileName, FileMode.Open))
									using (var reader = new StreamReader(file)) {
										var contents = reader.ReadToEnd();

										var regex = new Regex("\"((?!\\\\\").*)\"\\s*=", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
										// Skip(1) drops the whole match and keeps only the
										// captured key.
										var allMatches = regex.Matches(contents).Cast<Match>().ToList().SelectMany((m) => m.Groups.Cast<Capture>().Skip(1).Select(c => c.Value)).ToList();

										var match = allMatches.Contains(stringToTranslate);
										if (match == false) {
											using (StreamWriter writer = new StreamWriter(file)) {
												writer.WriteLine("// Comment: '" + comment + "'");
												// Writes the "key" = "" form that _LoadLanguage
												// reads; an empty value makes lookups return the
												// key.
												writer.WriteLine("\"" + stringToTranslate.Replace("\n", "\\n").Replace("\r", "\\r").Replace("\"", "\\\"") + "\" = \"\"");
												writer.WriteLine();
											}
										}
									}
								}
							}
						});
					}

					lock (_localisedStrings) {
						if (_localisedStrings.ContainsKey(stringToTranslate)) {
							var loc = _localisedStrings[stringToTranslate];
							if (!string.IsNullOrEmpty(loc)) return loc.unescape();
						} else {
							// Storing the key as its own value means this key is not generated
							// again during the run.
							_localisedStrings.Add(stringToTranslate, stringToTranslate);
							return stringToTranslate.unescape();
						}
					}
				} else
					lock (_localisedStrings) {
						var loc = _localisedStrings[stringToTranslate];
						if (!string.IsNullOrEmpty(loc)) return loc.unescape();
					}
			}
			return stringToTranslate;
		}

		public static Int32 WillReturn2() {
			return 3;
		}

		/// <summary>
		/// True when both are identical or both null/empty, when they match after trimming under
		/// comparer, or when either trimmed string's translation equals the other. For example,
		/// with Save→Enregistrer loaded, "Save " and "Enregistrer" match. Looking up may add the
		/// strings to the dictionary or to generated files.
		/// </summary>
		public static bool IsEquivalentToLocal(this string o1, string o2, StringComparison comparer = StringComparison.InvariantCulture) {
			if (o1 == o2) return true;

			if (string.IsNullOrEmpty(o1) && string.IsNullOrEmpty(o2)) return true;
			else if (string.IsNullOrEmpty(o1) || string.IsNullOrEmpty(o2)) return false;

			var o1_ = o1.Trim();
			var o2_ = o2.Trim();
			if (o1_.Equals(o2_, comparer)) return true;

			if (o1_.LocalisedWithoutComment().Equals(o2_, comparer)) return true;
			else if (o2_.LocalisedWithoutComment().Equals(o1_, comparer)) return true;
			return false;
		}
	}
}
