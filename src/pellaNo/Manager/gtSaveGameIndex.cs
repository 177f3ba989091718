/*
 * Keeps a stack of save markers, each written by AddToday as today's date and the game version
 * joined by a colon, so the newest marker sits on top. GetLatestSaveDateTime reads the date part
 * of the top marker, and Pop discards it to step back to the previous one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace pellaNo.Manager
{
    public class gtSaveGameIndex
    {
        private Stack<string> records;

        public gtSaveGameIndex()
        {
            records = new Stack<string>();
        }

        public Stack<string> Records { get { return records; } }

        /// <summary>
        /// Returns true only if an older marker remains after popping; an empty stack, or popping
        /// the last marker, gives false.
        /// </summary>
        public bool Pop()
        {
            if (records.Count > 0)
            {
                records.Pop();
                return (records.Count > 0);
            }
            return false;
        }

        /// <summary>
        /// Returns null when the stack is empty or when the top marker's date part doesn't parse
        /// exactly as yyyy-MM-dd in the current culture.
        /// </summary>
        public DateTime? GetLatestSaveDateTime()
        {
            if (records.Count > 0)
            {
                DateTime result;
                string latestDateTimeVersion = records.Peek();
                string latestDateTime = RemoveVersionFromDateTimeString(latestDateTimeVersion);
                if (!String.IsNullOrEmpty(latestDateTime) && DateTime.TryParseExact(latestDateTime, "yyyy-MM-dd", CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out result))
                    return result;
            }
            return null;
        }

        public bool AddToday(string gameVersion)
        {
            bool addedToday = false;
            string versionedDateTime = string.Format("{0}:{1}", DateTime.Today.ToString("yyyy-MM-dd"), gameVersion);
            if (records != null)
            {
                // Only the top marker is compared, so a second call on the same day with the same
                // version adds nothing, while a new version on the same day pushes another marker.
                if (records.Count <= 0 || records.Peek() != versionedDateTime)
                {
                    AddItem(versionedDateTime);
                    addedToday = true;
                }
            }
            else
            {
                records = new Stack<string>();
                if (records.Count <= 0 || records.Peek() != versionedDateTime)
                {
                    AddItem(versionedDateTime);
                    addedToday = true;
                }
            }
            return addedToday;
        }

        public void AddItem(string item)
        {
            records.Push(item);
        }

        public string ToJSON()
        {
            // Copying a Stack enumerates it from top to bottom, so the JSON array lists the newest
            // marker first.
            var parts = new List<string>(records);
            return MiniJSON.Json.Serialize(parts, false);
        }

        public override string ToString()
        {
            string content = string.Empty;
            int i = 0;
            foreach (String record in records)
            {
                content += string.Format("{0} : {1}\n", i, record);
                i++;
            }
            return content;
        }

        public string RemoveVersionFromDateTimeString(string target)
        {
            // The date part has no colon, so the first colon is the separator; for example
            // date:1.4 becomes date, and a string without a colon comes back unchanged.
            int index = target.IndexOf(':');
            if (index > -1)
            {
                return target.Remove(index);
            }
            return target;
        }
    }
}
