using System;
using System.Collections;
using System.Collections.Generic;

namespace pellaNo.Objects
{
	/// <summary>
	/// The identity of a piece of saved data: the id it is saved under (unique over all buckets) and the version of
	/// its layout. Saved with the data as its "META" entry.
	/// </summary>
	public class gtSaveMetaData
	{
		public const string UniqueIdKey = "unique_id";
		public const string VersionKey = "version";

		private readonly string uniqueId;
		private readonly int version;

		/// <summary>
		/// Reads the META entry of saved data; throws gtException when it has no id.
		/// </summary>
		public gtSaveMetaData(Dictionary<string, object> metaData)
		{
			if (metaData == null)
			{
				throw new gtException("Save meta data is missing", gtErrorCode.BadData);
			}
			object value;
			if (!metaData.TryGetValue(UniqueIdKey, out value) || value == null || string.IsNullOrEmpty(value.ToString()))
			{
				throw new gtException("Save meta data has no unique id", gtErrorCode.BadData);
			}
			uniqueId = value.ToString();
			if (metaData.TryGetValue(VersionKey, out value) && value != null)
			{
				try
				{
					version = Convert.ToInt32(value);
				}
				catch (FormatException)
				{
					throw new gtException("Save meta data of " + uniqueId + " has a bad version", gtErrorCode.BadVersion);
				}
			}
		}

		public gtSaveMetaData(string uniqueId, int version)
		{
			if (string.IsNullOrEmpty(uniqueId))
			{
				throw new gtException("Save meta data needs a unique id", gtErrorCode.BadData);
			}
			this.uniqueId = uniqueId;
			this.version = version;
		}

		public string UniqueId
		{
			get { return uniqueId; }
		}

		public int Version
		{
			get { return version; }
		}

		public Dictionary<string, object> ToDictionary()
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			result.Add(UniqueIdKey, uniqueId);
			result.Add(VersionKey, version);
			return result;
		}
	}

	/// <summary>
	/// A component's saved data: named values (numbers, strings, bools, lists and dictionaries of them) under its
	/// meta data. Dirty tells whether anything changed since the last DoFinalize; DoFinalize makes the data ready to
	/// hand to the save game manager (with its META entry).
	/// </summary>
	public class gtSaveFile
	{
		public const string MetaKey = "META";

		private readonly gtSaveMetaData metaData;
		private readonly Dictionary<string, object> data;
		private bool dirty;

		/// <summary>
		/// New data: nothing saved yet.
		/// </summary>
		public gtSaveFile(gtSaveMetaData metaData) : this(metaData, null)
		{
			dirty = true;
		}

		/// <summary>
		/// Data as it was loaded (its META entry is renewed on DoFinalize).
		/// </summary>
		public gtSaveFile(gtSaveMetaData metaData, Dictionary<string, object> data)
		{
			if (metaData == null)
			{
				throw new gtException("A save file needs meta data", gtErrorCode.BadData);
			}
			this.metaData = metaData;
			this.data = data ?? new Dictionary<string, object>();
		}

		public gtSaveMetaData MetaData
		{
			get { return metaData; }
		}

		public Dictionary<string, object> Data
		{
			get { return data; }
		}

		/// <summary>
		/// Something changed since the last DoFinalize.
		/// </summary>
		public bool Dirty
		{
			get { return dirty; }
			set { dirty = value; }
		}

		/// <summary>
		/// The saved value of that name; null when there is none.
		/// </summary>
		public object GetFromSave(string key)
		{
			object value;
			return key != null && data.TryGetValue(key, out value) ? value : null;
		}

		/// <summary>
		/// Adds a value (replacing one of that name, with a warning).
		/// </summary>
		public void AddToSave(string key, object value)
		{
			if (string.IsNullOrEmpty(key) || key == MetaKey)
			{
				gtLogger.LogError("Save", "Can't save a value named \"{0}\" in {1}.", key, metaData.UniqueId);
				return;
			}
			if (data.ContainsKey(key))
			{
				gtLogger.LogWarning("Save", "{0} already holds {1}; replacing it.", metaData.UniqueId, key);
			}
			data[key] = value;
			dirty = true;
		}

		/// <summary>
		/// Changes a value that is already there (adds it when addIfMissing). True when the value is stored.
		/// </summary>
		public bool UpdateInSave(string key, object value, bool addIfMissing = false)
		{
			if (string.IsNullOrEmpty(key) || key == MetaKey)
			{
				return false;
			}
			object old;
			if (!data.TryGetValue(key, out old))
			{
				if (!addIfMissing)
				{
					return false;
				}
				data.Add(key, value);
				dirty = true;
				return true;
			}
			if (!SameValue(old, value))
			{
				dirty = true;
			}
			data[key] = value;
			return true;
		}

		public bool RemoveFromSave(string key)
		{
			if (key != MetaKey && data.Remove(key))
			{
				dirty = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Writes the META entry and clears Dirty; false when the data can't be saved.
		/// </summary>
		public bool DoFinalize()
		{
			if (string.IsNullOrEmpty(metaData.UniqueId))
			{
				return false;
			}
			data[MetaKey] = metaData.ToDictionary();
			dirty = false;
			return true;
		}

		/// <summary>
		/// Plain values that are equal; collections always count as changed (they may have changed inside).
		/// </summary>
		private static bool SameValue(object a, object b)
		{
			if (a == null || b == null)
			{
				return a == null && b == null;
			}
			if ((a is ICollection && !(a is string)) || (b is ICollection && !(b is string)) || ReferenceEquals(a, b) && a is IEnumerable && !(a is string))
			{
				return false;
			}
			if (a.GetType() != b.GetType() && IsNumber(a) && IsNumber(b))
			{
				return Convert.ToDouble(a) == Convert.ToDouble(b);
			}
			return a.Equals(b);
		}

		private static bool IsNumber(object value)
		{
			return value is int || value is long || value is uint || value is float || value is double || value is short || value is ulong || value is byte || value is decimal;
		}
	}
}
