/*
 * Holds what is known about one account's save on one device: identifiers, a loose meta
 * dictionary, file names mapped to hashes, an integer per bucket and a character summary. The
 * currency and level properties read string values out of meta, and ToString writes all of it out
 * as indented text.
 */
using System;
using System.Collections.Generic;
using pellaNo.GameSystems;
using UnityEngine;
using MiniJSON;

namespace pellaNo.Manager
{
    public class gtSaveGameInfo
    {
        // basic info
        public string accountId;
        public string deviceId;
        public string deviceType;

        // meta info
        public Dictionary<string, object> meta;

        // the files that this account and device have uploaded in their
        // individual buckets and their hashes
        public Dictionary<string, string> files;

        // user information
        public Dictionary<string, int> lastBucketSaves;

        /// <summary>
        /// These return null when the key is absent; meta must be assigned first, and a present
        /// value that isn't a string makes the cast throw.
        /// </summary>
        public string hardCurrencyString { get { return meta.ContainsKey("hard") ? (string)meta["hard"] : null; } }
        public string softCurrencyString { get { return meta.ContainsKey("soft") ? (string)meta["soft"] : null; } }
        public string levelString { get { return meta.ContainsKey("level") ? (string)meta["level"] : null; } }
        public Friend charSummary;

        public gtSaveGameInfo() { }
        /// <summary>
        /// Only accountId is set here; the dictionaries and charSummary stay null until assigned.
        /// </summary>
        public gtSaveGameInfo(string accountId)
        {
            this.accountId = accountId;
        }

        /// <summary>
        /// files, lastBucketSaves, charSummary and its UnlockedItems are read without null checks,
        /// so all must be assigned before this is called.
        /// </summary>
        public override string ToString()
        {
            string infoString = "Save Game Info: ";
            infoString += "Account ID: " + accountId + "\n";
            infoString += "Device ID: " + deviceId + "\n";
            infoString += "Device Type: " + deviceType + "\n";

            infoString += "Files: \n";
            foreach (KeyValuePair<string, string> item in files)
            {
                infoString += ("\t" + item.Key + ": " + item.Value + "\n");
            }

            infoString += "Last Saves: \n";
            foreach (KeyValuePair<string, int> item in lastBucketSaves)
            {
                infoString += ("\t" + item.Key + ": " + item.Value + "\n");
            }

            infoString += "Name: " + charSummary.Name + "\n";
            infoString += "Level: " + charSummary.Level + "\n";
            infoString += "Hard Currecy: " + charSummary.HardCurrency + "\n";
            infoString += "SoftCurrency: " + charSummary.SoftCurrency + "\n";
            infoString += "Unlocked Items: " + charSummary.UnlockedItems.Count + "\n";

            return infoString;
        }
    }
}
