using System.Collections.Generic;
using UnityEngine;

namespace pellaNo.IO
{
	/// <summary>
	/// Loads the built-in resources of a folder.
	/// </summary>
	public static class ResourcesLoader
	{
		/// <summary>
		/// Every asset of type T directly in the Resources folder at that path (empty when there is none).
		/// </summary>
		public static List<T> LoadAllResourcesOfType<T>(string directory) where T : Object
		{
			List<T> result = new List<T>();
			T[] loaded = Resources.LoadAll<T>(directory ?? string.Empty);
			if (loaded != null)
			{
				result.AddRange(loaded);
			}
			return result;
		}
	}
}
