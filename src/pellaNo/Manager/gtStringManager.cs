/*
 * Builds an id-to-text table from every .json file in a resource folder and serves lookups by
 * string id or by its precomputed hash, rebuilding the table on language changes. Creation runs
 * OnCreate, which registers the language listener and calls Init, which creates the table, runs
 * LoadData and then LoadProfanityList. Each string id is hashed with gtHelpers.Hash, so the string
 * and int overloads share one table. Each value is passed through the localization manager when
 * stored. A CSV word list backs the profanity test that CheckStringValidity uses when validating
 * names.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using pellaNo.Objects;
using pellaNo.Collections;
using pellaNo.Utilities;

using SimpleJSON;

namespace pellaNo.Manager
{
    [Serializable]
    public class StringManagerInfo
    {
        /// <summary>
        /// Resource folder scanned for *.json string files, both at creation and on every language
        /// change.
        /// </summary>
        public string jsonFolder = "GameContent/Strings";
    }

    public class gtStringManager : gtScriptableObject<gtStringManager>
    {
        private const string stringManagerAssetName = "StringManager";

        /// <summary>
        /// Keys are the int hash of each string id, not the id text itself.
        /// </summary>
        private gtHashTable<string> stringHash;
        /// <summary>
        /// One slot per CSV row after the header; rows with no cells leave null slots, which the
        /// profanity checks skip.
        /// </summary>
        private string[] profanityList;

		public StringManagerInfo managerInfo;

        [SerializeField]
        public TextAsset profanityCsv;

        override public void OnDestroy()
        {
            if (stringHash != null) stringHash.Clear();
            stringHash = null;
            gtLocalizationManager.RemoveLanguageChangeListener(OnLanguageChange);
        }

        override protected string GetAssetName()
        {
            return stringManagerAssetName;
        }

        override protected void OnCreate()
        {
			// Without managerInfo neither the listener nor Init runs, so stringHash stays null and
			// every lookup reports the string as missing.
			if (managerInfo == null)
			{
				return;
			}
			if (gtLocalizationManager.Exists())
			{
				gtLocalizationManager.AddLanguageChangeListener(OnLanguageChange);
			}

			Init(managerInfo.jsonFolder);
        }

        protected virtual void Init(string stringFile)
        {
            // The table is created before the folder check, so AddString still works when no file
            // is loaded.
            stringHash = new gtHashTable<string>();

            if (stringFile == null)
            {
                gtLogger.LogWarning("managers", "String Manager has no string file to load.");
                // Returning here also skips LoadProfanityList, so profanityList stays null and
                // DoesStringContainProfanity returns false.
                return;
            }

			List<TextAsset> files = null;
			gtErrorCode error = gtFileManager.LoadAllTextFilesFromResource(stringFile, "*.json", out files);
            if (error == gtErrorCode.NONE)
            {
                LoadData (files);
            }
            else
            {
                gtLogger.LogWarning("managers", error, string.Format("String Manager failed to load string file at {0}.", stringFile));
            }

            // Runs whether or not the JSON load succeeded.
            LoadProfanityList();
        }

        public string this[int index]
        {
            get { return GetString(index) ; }
        }
        public string this[string index]
        {
            get { return GetString(index) ; }
        }

        virtual public void AddString(string indentifier, string str)
        {
            AddString(gtHelpers.Hash(indentifier), str);
        }

        /// <summary>
        /// Unlike LoadData, which logs and skips duplicate keys, this overwrites an existing entry
        /// with the new text.
        /// </summary>
        virtual public void AddString(int hashIdentifier, string str)
        {
            if (stringHash == null) return;
            if (!stringHash.ContainsKey(hashIdentifier))
            {
                stringHash.Add(hashIdentifier, str);
            }
            else
            {
                stringHash[hashIdentifier] = str;
            }
        }
        virtual public string GetString(string strId)
        {
            // Logs an error and returns null when the id is absent, so callers must handle null.
            int strHashId = gtHelpers.Hash(strId);
            if (!ContainsKey(strHashId))
            {
                gtLogger.LogError("managers", "gtStringManager.GetString(\"{0}\") found no string.", strId);
                return null;
            }

            return stringHash[strHashId];
        }
        virtual public string GetString(int strId)
        {
            if (!ContainsKey(strId))
            {
                gtLogger.LogError("managers", "gtStringManager.GetString({0}) found no string.", strId);
                return null;
            }
            return stringHash[strId];
        }
        virtual public bool ContainsKey(string strId)
        {
            return ContainsKey (gtHelpers.Hash(strId));
        }
        virtual public bool ContainsKey(int strId)
        {
            if (stringHash != null) return stringHash.Contains(strId);
            return false;
        }
        virtual public void RemoveString(string strId)
        {
            RemoveString(gtHelpers.Hash(strId));
        }
        virtual public void RemoveString(int strId)
        {
            if (stringHash != null) stringHash.Remove(strId);
        }

        public string GetLocalizedString(string englishString)
        {
            // Falls back to the given text unchanged when no localization manager exists.
            if (gtLocalizationManager.Exists())
                return gtLocalizationManager.instance.GetLocalizedString(englishString);
            return englishString;
        }

        public bool DoesStringContainProfanity(string inputString)
        {
            if (string.IsNullOrEmpty(inputString)) return false;

            if (profanityList == null)
            {
                gtLogger.LogWarning("gtStringManager", "The profanity list is null when checking a string.");
                return false;
            }

            // Only the input is lowercased; list entries are compared as stored, and any entry
            // found inside a longer word also counts.
            inputString = inputString.ToLower();
            foreach (string profanity in profanityList)
            {
                if (!string.IsNullOrEmpty(profanity) && inputString.Contains(profanity))
                {
                    gtLogger.Log("manager", "Found Profanity in string: " + inputString + " - Found matching profanity: " + profanity);
                    return true;
                }
            }

            // Second pass drops every character that is neither a word character nor whitespace,
            // so "b.a.d" becomes "bad" and matches an entry "bad" that the first pass missed.
            inputString = Regex.Replace(inputString, @"[^\w\s]", string.Empty);
            foreach (string profanity in profanityList)
            {
                if (!string.IsNullOrEmpty(profanity) && inputString.Contains(profanity))
                {
                    gtLogger.Log("manager", "(Removed Punctuation) Found Profanity in string: " + inputString + " - Found matching profanity: " + profanity);
                    return true;
                }
            }

            return false;
        }

        // Basic string validity
        public virtual StringCheckError CheckStringValidity(ref string name, bool trimSpaces = true, bool checkProfanity = true, int minCharacters = 3, int maxCharacters = 32, string validCharacters = " ")
        {
            // The name is passed by ref so the caller receives the collapsed text, e.g. "ab  \t
            // cd" comes back as "ab cd".
            if (trimSpaces)
            {
                // Convert any run of whitespace into a single space
                name = Regex.Replace(name, @"\s+", " ");
            }

            StringCheckError stringCheckResult = new StringCheckError(StringCheckErrorCode.VALID);

            // Later checks overwrite the code, so the result reports the last failing check in the
            // order length, profanity, characters; "a!" with the defaults ends as
            // INVALID_CHARACTERS, not TOO_SHORT.
            if (name.Length < minCharacters)
            {
                stringCheckResult.errorCode = StringCheckErrorCode.TOO_SHORT;
            }
            else if (name.Length > maxCharacters)
            {
                stringCheckResult.errorCode = StringCheckErrorCode.TOO_LONG;
            }

            if (checkProfanity)
            {
                if (DoesStringContainProfanity(name))
                {
                    stringCheckResult.errorCode = StringCheckErrorCode.PROFANITY;
                }
            }

            for (int index = 0; index < name.Length; ++index)
            {
                if (!char.IsDigit(name[index]) &&
                    !char.IsLetter(name[index]))
                {
                    // validCharacters lists the extra characters allowed besides letters and
                    // digits; by default only a space.
                    if (!validCharacters.Contains(name[index].ToString()))
                    {
                        stringCheckResult.errorCode = StringCheckErrorCode.INVALID_CHARACTERS;
                        // Every offending character is added, repeats included, so "a!!b" records
                        // "!" twice for ToString to print.
                        stringCheckResult.invalidCharacterList.Add(name[index].ToString());
                    }
                }
            }

            return stringCheckResult;
        }

        protected virtual void LoadData(List<TextAsset> files)
        {
            // An id that appears in several files keeps its first value, in the order the files
            // were returned, and each later copy is logged as a duplicate.
            for (int i = 0; i < files.Count; ++i)
            {
                var json = JSON.Parse(files[i].text);
                if (json == null)
                {
                    gtLogger.LogWarning("managers", "gtStringManager could not parse JSON file: {0}", files[i].name);
                    continue;
                }
                JSONClass strings = json.AsObject;

                foreach (KeyValuePair<string,JSONNode> pair in strings)
                {
                    int key = gtHelpers.Hash(pair.Key);
                    string text = (string)pair.Value;

                    if (!stringHash.ContainsKey(key))
                    {
                        // Text is localized once at load time, so stored strings reflect the
                        // language active then.
                        AddString(key, this.GetLocalizedString(text));
                    }
                    else
                    {
                        gtLogger.LogError("managers", gtErrorCode.Duplicate, string.Format("String file contains duplicate string {0}:{1}", pair.Key, text));
                    }
                }
            }
        }

        protected virtual void OnLanguageChange(gtEvent locEvent)
        {
            List<TextAsset> files = null;
			// Files are loaded before the table is cleared, so a failed load leaves the previous
			// strings in place.
			gtErrorCode error = gtFileManager.LoadAllTextFilesFromResource(managerInfo.jsonFolder, "*.json", out files);
            if (error != gtErrorCode.NONE)
            {
                gtLogger.LogError("managers", error, string.Format("String Manager was unable to load JSON files located in: {0}", this.managerInfo.jsonFolder));
                return;
            }

            //get rid of all current strings
            this.stringHash.Clear();

            //iterate the new files and build the string table again
            for (int i = 0; i < files.Count; i++)
            {
                var json = JSON.Parse(files[i].text);
                JSONClass strings = json != null ? json.AsObject : null;
                if (strings == null)
                {
                    gtLogger.LogError("managers", "Failed to parse JSON from string file");
                    continue;
                }

                foreach (KeyValuePair<string, JSONNode> pair in strings)
                {
                    int key = gtHelpers.Hash(pair.Key);
                    string text = (string)pair.Value;

                    if (!stringHash.ContainsKey(key))
                    {
                        AddString(key, this.GetLocalizedString(text));
                    }
                    else
                    {
                        gtLogger.LogError("managers", gtErrorCode.Duplicate, string.Format("String file contains duplicate string {0}:{1}", pair.Key, text));
                    }
                }
            }
        }

        private void LoadProfanityList()
        {
            if (!profanityCsv)
            {
                gtLogger.LogWarning("manager", "No Profanity List found for string manager.");
                return;
            }

            // A file with the same name in an asset bundle takes precedence over the inspector
            // asset, which is used only as a fallback.
            TextAsset loadedProfanity = gtAssetBundleManager.LoadFile<TextAsset>(profanityCsv.name);
            if (!loadedProfanity)
            {
                loadedProfanity = profanityCsv;
            }

            List<List<string>> profanityCSVData = gtCSV.GetCSVDataFromTextAsset(loadedProfanity);
            // The header row is skipped, so a CSV with 4 rows yields 3 entries, with row i stored
            // at index i - 1; only the first cell of each row is used.
            profanityList = new string[profanityCSVData.Count - 1];
            for (int i = 1; i < profanityCSVData.Count; ++i)
            {
                if (profanityCSVData[i] != null && profanityCSVData[i].Count > 0)
                {
                    profanityList[i - 1] = profanityCSVData[i][0];
                }
            }
        }
    }

}
