using pellaNo.Objects;

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// For caching customer icons on iOS devices, this class is a part of game scene's prefab
/// </summary>
public class CustIconCache : gtComponent
{
    // in editor
    /// <summary>
    /// Asset folder containing all icon assets - 1x - downsampled for memory
    /// </summary>
    [HideInInspector]
    public Object IconsFolder;
    [HideInInspector]
    public List<string> IconFolderPaths;
    /// <summary>
    /// Asset folder containing all retina icon assets - retina displays
    /// </summary>
    [HideInInspector]
    public Object Icons2xFolder;
    [HideInInspector]
    public List<string> Icon2xFolderPaths;

    // in scene
    private Dictionary<string, Sprite> itemIcons = new Dictionary<string, Sprite>();    // cache item icons here to avoid multiloading & hdd access

    /// <summary>
    /// Retrieves the icon with the given name from an internal dictionary of item icons it caches.
    /// </summary>
    /// <param name="iconName">The name of the icon to retrieve.</param>
    /// <param name="loadFromDisk">if set to <c>true</c> load the icon into memory if not already there.</param>
    /// <returns>The icon sprite.</returns>
    public Sprite GetIconFromCache(string iconName, bool loadFromDisk = true)
    {
        // A failed lookup is also stored (as null), so a missing icon is searched for only once
        // per cache lifetime.
        if (!itemIcons.ContainsKey(iconName) && loadFromDisk)
        {
            Sprite res = null;
            // get 2x asset for bigger displays
            if (gtScreen.Use2xAssets())
            {
                res = UIManager.GetIconFromResource(iconName + "_2x", Icon2xFolderPaths.ToArray());
                if (res == null)
                {
                    res = UIManager.GetIconFromResource(iconName, Icon2xFolderPaths.ToArray());
                }
            }

            if (res == null)
            {
                res = UIManager.GetIconFromResource(iconName, IconFolderPaths.ToArray());
            }

            // Stored even when res is null, which makes later calls return null without disk
            // access.
            itemIcons[iconName] = res;
        }

        // return nothing if icon doesn't exist
        if (itemIcons.ContainsKey(iconName))
            return itemIcons[iconName];
        return null;
    }

    /// <summary>
    /// Retrieves the icon with the give name, if found returning the given default sprite.
    /// </summary>
    /// <param name="iconName">The name of the icon to retrieve.</param>
    /// <param name="defaultSprite">The default sprite to return in the even the given name does not exist.</param>
    /// <returns>The icon sprite.</returns>
    public Sprite GetIconFromCache(string iconName, Sprite defaultSprite)
    {
        // Always loads from disk on a miss; a cached null still yields the default sprite.
        Sprite s = GetIconFromCache(iconName);
        return s == null ? defaultSprite : s;
    }

    /// <summary>
    /// Clears the cache.
    /// </summary>
    public void ClearCache()
    {
        itemIcons.Clear();
        // Clearing the dictionary first drops the cache's references so the unload can free the
        // sprites.
        Resources.UnloadUnusedAssets();
    }
}
