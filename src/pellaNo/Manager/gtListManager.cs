/*
 * Loads a JSON file of string lists from resources, two levels deep: each top-level key holds an
 * object whose keys map to arrays of strings. Each non-empty array becomes one List, named by the
 * hash of "outer:inner" and categorised by the hash of the inner key. Items are passed through the
 * localization manager when it exists. Lookups scan the lists in order, comparing these hashes.
 * Init must run first; it also registers a language-change listener that rebuilds the lists from
 * the same file text. GetRandomItem keeps one index anchor per category, so two lists sharing a
 * category can return items at the same position.
 */
using UnityEngine;
using pellaNo.Objects;
using pellaNo.Collections;
using SimpleJSON;

namespace pellaNo.Manager
{
    /// <summary>
    /// Name and category hold hashes, not the original JSON keys.
    /// </summary>
    public class List
    {
        public int			name;
        public int			category;
        public int			numItems;
        public string[]		items;

        /// <summary>
        /// An index at or past numItems is logged and thrown as a gtException with
        /// IndexOutOfBounds.
        /// </summary>
        public string this[int index]
        {
            get
            {
                if (index >= numItems)
                {
                    gtLogger.LogError("managers", gtErrorCode.IndexOutOfBounds, string.Empty);
                    throw new gtException("This index is out of bounds", gtErrorCode.IndexOutOfBounds);
                }
                return items[index];
            }
        }
    }

    public class ListReferenceAnchor
    {
        /// <summary>
        /// Hash name of the list that last recorded the anchor index for its category.
        /// </summary>
        public int anchorName;
        public int index;
    }

    public class gtListManager : gtComponent
    {
        private TextAsset loadedFile;

        private int	maxCategories;
        private int	numLists;
        private System.Collections.Generic.List<List> lists;
        /// <summary>
        /// Keyed by category hash and sized from Init's maxCategories; read and updated by
        /// GetRandomItem.
        /// </summary>
        private gtHashTable<ListReferenceAnchor> lastCategoryRefAnchor;

        public List this[int listName]
        {
            get
            {
                return GetList(listName);
            }
        }

        /// <summary>
        /// The anchor table is created even when the file fails to load; lists stays null then.
        /// </summary>
        public gtErrorCode Init(string directory, string fileName, int maxCategories)
        {
            // make sure we create a category hash table for the list.
            lastCategoryRefAnchor = new gtHashTable<ListReferenceAnchor>(maxCategories);

            // The path is built from directory and fileName with an empty third part.
            loadedFile = gtFileManager.LoadResource<TextAsset>(new AssetPath(directory, fileName, string.Empty));

            gtErrorCode errCode = gtErrorCode.Success;
            // If the file fails to load, errCode stays Success and no language listener is added.
            if (loadedFile != null)
            {
                errCode = LoadData(loadedFile);
                // The listener rebuilds lists from loadedFile in the new language.
                gtLocalizationManager.AddLanguageChangeListener(OnLanguageChange);
            }

            return errCode;
        }

        public void Destroy()
        {
            gtLocalizationManager.RemoveLanguageChangeListener(OnLanguageChange);
            if (lists != null)
            {
                lists.Clear();
            }
            lists = null;
            loadedFile = null;
            lastCategoryRefAnchor = null;
        }

        public List GetList(int listName)
        {
            // The scan is bounded by numLists, not lists.Count, so after Free it finds nothing.
            for (int i = 0; i < numLists;  i++)
            {
                List list = lists[i];
                if (list.name != listName)
                {
                    continue;
                }

                //Check if the list has any items in it. if not return null
                if (list.numItems <= 0)
                {
                    return null;
                }

                return list;
            }
            return null;
        }

        public void ClearLastCategoryTables()
        {
            lastCategoryRefAnchor.Clear();
        }

        /// <summary>
        /// Free keeps loadedFile and the language listener, so a later language change rebuilds the
        /// lists and resets numLists.
        /// </summary>
        public void Free()
        {
            lastCategoryRefAnchor.Clear();
            lists = null;
            numLists = 0;
        }

        public string GetItemAtIndex(int name, int index)
        {
            List list = GetList(name);

            if (list == null)
            {
                gtLogger.LogError("managers", gtErrorCode.BadHash, string.Empty);
                throw new gtException("List doesn't exist", gtErrorCode.BadHash);
            }

            if (index >= list.numItems)
            {
                gtLogger.LogError("managers", gtErrorCode.IndexOutOfBounds, string.Empty);
                throw new gtException("This index is out of bounds", gtErrorCode.IndexOutOfBounds);
            }
            return list.items[index];
        }

        public int GetListSize(int name)
        {
            List list = GetList(name);
            // Returns 0 both for an unknown name and when the list is absent.
            return list != null ? list.numItems : 0;
        }

        public string GetRandomItem(int name)
        {
            for (int i = 0; i < numLists; i++)
            {
                List list = lists[i];
                if (list.name != name)
                {
                    continue;
                }

                if (list.numItems == 0)
                {
                    return null;
                }

                // Range with integer bounds excludes the upper bound, giving an index from 0 to
                // numItems - 1.
                int index = UnityEngine.Random.Range(0, list.numItems);

                // Example: lists "a:x" and "b:x" share the category hash of "x". If a:x rolls
                // index 2, the anchor records {a:x, 2}. A following call on b:x then returns its
                // item 2 and clears the anchor, and the call after that starts fresh.
                if (list.category != 0)
                {
                    ListReferenceAnchor tableRef = lastCategoryRefAnchor[list.category];
                    // The anchor is followed only when it was set by another list and its index
                    // fits this list.
                    if (tableRef != null && tableRef.index < list.numItems && tableRef.anchorName != name)
                    {
                        index = tableRef.index;

                        // Removing the anchor once used means only one other list follows each
                        // recorded index.
                        lastCategoryRefAnchor.Remove(list.category);
                    }
                    else if (tableRef != null)
                    {
                        // Covers a repeat call on the same list, or an anchored index too large
                        // for this list: the anchor is overwritten with the new roll.
                        tableRef.anchorName = name;
                        tableRef.index = index;
                    }
                    else
                    {
                        ListReferenceAnchor newRef = new ListReferenceAnchor();
                        newRef.anchorName = name;
                        newRef.index = index;

                        lastCategoryRefAnchor.Add(list.category, newRef);
                    }
                }

                return list.items[index];
            }
            return null;
        }

        private gtErrorCode LoadData(TextAsset file)
        {
            JSONNode json = JSON.Parse(file.text);
            // Parse failure is logged, and the BadData code returned by LogError becomes Init's
            // result.
            if (json == null)
            {
                return gtLogger.LogError("managers", gtErrorCode.BadData, string.Format("ListManager attempted to parse non JSON file {0}.", file.name));
            }

            JSONClass lists1Obj = json.AsObject;

            // The new collection replaces any earlier lists.
            lists = new System.Collections.Generic.List<List>();

            //Traverse lists structure first level
            foreach (System.Collections.Generic.KeyValuePair<string, JSONNode>  listPair in lists1Obj)
            {
                // An empty outer object is only logged; its inner loop then adds nothing.
                if (listPair.Value.AsObject.Count == 0)
                {
                    gtLogger.LogError("managers", "In your JSON lists file there is a list with no items at [" + listPair.Key + "]");
                }
                        
                //Traverse the sub lists for categories
                foreach (System.Collections.Generic.KeyValuePair<string, JSONNode> itemsPair in listPair.Value.AsObject)
                {
                    // The category depends only on the inner key, so the same inner key under
                    // different outer keys shares one anchor.
                    int category = gtHelpers.Hash(itemsPair.Key);
                    JSONArray itemsArray =  itemsPair.Value.AsArray;

                    //sub list is empty so output a warning and move on
                    if (itemsArray == null || itemsArray.Count == 0)
                    {
                        gtLogger.LogWarning("managers", "In your JSON lists file there is a list with no items at [" + listPair.Key + "][" + itemsPair.Key + "]");
                        continue;
                    }
                            
                    List newList = new List();
                    // For keys "greetings" and "formal", this hashes "greetings:formal".
                    newList.name =  gtHelpers.Hash(listPair.Key + ":" + itemsPair.Key);
                    newList.category = category;
                    newList.numItems = itemsArray.Count;
                    newList.items = new string[itemsArray.Count];

                    for (int i = 0; i < itemsArray.Count; i++)
                    {
                        // The slot for a null element stays null, but numItems still counts it.
                        if (itemsArray[i] == null)
                        {
                            gtLogger.LogWarning("managers", "In your JSON lists file there is a null element at [" + listPair.Key + "][" + itemsPair.Key + "][" + i + "]");
                            continue;
                        }

                        // When a localization manager exists, each raw string is passed to
                        // GetLocalizedString and the result is stored.
                        if (gtLocalizationManager.Exists())
                        {
                            newList.items[i] = gtLocalizationManager.Instance.GetLocalizedString(itemsArray[i]);
                        }
                        else
                        {
                            newList.items[i] = itemsArray[i];
                        }
                    }
                    lists.Add(newList);
                }
            }

            // Cached for the loops in GetList and GetRandomItem.
            numLists = lists.Count;
            if (lists.Count == 0)
            {
                gtLogger.LogWarning("managers", "Your JSON lists file contained no lists");
            }

            // Success is returned even when no lists were built.
            return gtErrorCode.Success;
        }

        private void OnLanguageChange(gtEvent locEvent)
        {
            //Parse again if they chage languages while running.
            JSONClass lists1Obj = JSON.Parse(loadedFile.text).AsObject;
            // The anchor table is not cleared, so an existing anchor is reused only if its index
            // still fits the rebuilt list.
            lists = new System.Collections.Generic.List<List>();
            //Traverse lists structure first level
            foreach (System.Collections.Generic.KeyValuePair<string, JSONNode> listPair in lists1Obj)
            {
                if (listPair.Value.AsObject.Count == 0)
                {
                    gtLogger.LogError("managers", "In your JSON lists file there is a list with no items at [" + listPair.Key + "]");
                }

                //Traverse the sub lists for categories
                foreach (System.Collections.Generic.KeyValuePair<string, JSONNode> itemsPair in listPair.Value.AsObject)
                {
                    int category = gtHelpers.Hash(itemsPair.Key);
                    JSONArray itemsArray = itemsPair.Value.AsArray;

                    //sub list is empty so output a warning and move on
                    if (itemsArray == null || itemsArray.Count == 0)
                    {
                        gtLogger.LogWarning("managers", "In your JSON lists file there is a list with no items at [" + listPair.Key + "][" + itemsPair.Key + "]");
                        continue;
                    }

                    List newList = new List();
                    newList.name = gtHelpers.Hash(listPair.Key + ":" + itemsPair.Key);
                    newList.category = category;
                    newList.numItems = itemsArray.Count;
                    newList.items = new string[itemsArray.Count];

                    for (int i = 0; i < itemsArray.Count; i++)
                    {
                        if (itemsArray[i] == null)
                        {
                            gtLogger.LogWarning("managers", "In your JSON lists file there is a null element at [" + listPair.Key + "][" + itemsPair.Key + "][" + i + "]");
                            continue;
                        }

                        if (gtLocalizationManager.Exists())
                        {
                            newList.items[i] = gtLocalizationManager.Instance.GetLocalizedString(itemsArray[i]);
                        }
                        else
                        {
                            newList.items[i] = itemsArray[i];
                        }
                    }

                    lists.Add(newList);
                }
            }

            numLists = lists.Count;
            if (lists.Count == 0)
            {
                gtLogger.LogWarning("managers", "Your JSON lists file contained no lists");
            }
        }
    }

}
