/*
 * Defines plain data holders for tasks: currencies, events, variable changes and requirements,
 * task definitions, parent/child branches, and per-task save state. TaskDefinition and
 * TaskSaveData pair their fields with string key constants. TaskSaveData converts to and from a
 * string-keyed dictionary, so its key constants must stay the same for earlier saves to load.
 */
using System.Collections.Generic;

namespace pellaNo.GameSystems {
    public class TaskCurrency {
        string name;
        int amount;

        public TaskCurrency(string name, int amount) {
            this.name = name;
            this.amount = amount;
        }

        public string Name {
            get { return name; }
            set { name = value; }
        }

        public int Amount {
            get { return amount; }
            set { amount = value; }
        }
    }

    public class TaskEvent {
        string name;
        List<object> eventParams;

        public TaskEvent() {
        }

        public string Name {
            get { return name; }
            set { name = value; }
        }

        public List<object> EventParams {
            get { return eventParams; }
            set { eventParams = value; }
        }
    }

    public class TaskVarChange {
        string name;
        string type;
        int amount;

        public TaskVarChange() {
        }

        public string Name {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// The hash is computed from name on every access rather than cached, so it always matches
        /// the current Name.
        /// </summary>
        public int NameHash {
            get { return gtHelpers.Hash(name); }
        }

        public string Type {
            get { return type; }
            set { type = value; }
        }

        public int Amount {
            get { return amount; }
            set { amount = value; }
        }
    }

    /// <summary>
    /// Ranges holds int values with no pairing or length rule enforced here.
    /// </summary>
    public class TaskVarReq {
        string name;
        List<int> ranges;

        public TaskVarReq() {
        }

        public string Name {
            get { return name; }
            set { name = value; }
        }

        public List<int> Ranges {
            get { return ranges; }
            set { ranges = value; }
        }
    }

    /// <summary>
    /// The default constructor sets strings to empty and TaskOptions to a new list, so a new
    /// definition has no null members.
    /// </summary>
    public class TaskDefinition {
        public TaskDefinition() {
			TaskId = string.Empty;
			CategoryId = string.Empty;
			MarkerName = string.Empty;
			HuntMarkerName = string.Empty;
			TaskOptions = new List<gtTaskOption>();
			VisibleOptions = 0;
			Locked = 0;
			SceneName = string.Empty;
		}

		// A value copy constructor
		public TaskDefinition(TaskDefinition copyDef) {
			TaskId = copyDef.TaskId;
			CategoryId = copyDef.CategoryId;
			MarkerName = copyDef.MarkerName;
			HuntMarkerName = copyDef.HuntMarkerName;
			// Only the list is new. Both definitions still share the same gtTaskOption objects, so
			// editing an option through the copy also changes the source.
			TaskOptions = new List<gtTaskOption>(copyDef.TaskOptions);
			VisibleOptions =  copyDef.VisibleOptions;
			Locked = copyDef.Locked;
			SceneName = copyDef.SceneName;
		}
		
		public string TaskId { get; set; }
		public string CategoryId { get; set; }
		public string MarkerName { get; set; }
		public string HuntMarkerName { get; set; }
		public List<gtTaskOption> TaskOptions { get; set; }
		public int VisibleOptions { get; set; }
		public int Locked { get; set; }
		public string SceneName { get; set; }

		/// <summary>
		/// These keys name each TaskDefinition property, with VisibleOptions stored under
		/// "options_visible".
		/// </summary>
		public const string TaskIdKey = "task_id";
        public const string CategoryIdKey = "category_id";
        public const string MarkerNameKey = "marker_name";
        public const string HuntMarkerNameKey = "hunt_marker_name";
        public const string TaskOptionsKey = "task_options";
        public const string VisibleOptionsKey = "options_visible";
        public const string LockedKey = "locked";
        public const string SceneNameKey = "scene_name";
    }

    /// <summary>
    /// Pairs a definition with a flag saying whether it is a parent. Both values are fixed at
    /// construction and cannot be changed from outside.
    /// </summary>
    public class TaskBranch{
        public TaskBranch(bool isParent, TaskDefinition taskDef)
        {
            IsParent = isParent;
            TaskDef = taskDef;
        }

        public bool IsParent { get; private set; }
        public TaskDefinition TaskDef { get; private set; }
    }

    public class TaskSaveData {
        public const string IsActiveKey = "IsActive";
        public const string IsActiveChildKey = "IsActiveChild";
        public const string IsDisabledKey = "IsDisabled";
        public const string TotalClicksKey = "TotalClicks";
        public const string DisplayedOptionsKey = "DisplayedOptions";
        public const string CooldownLeftKey = "CooldownLeft";

        /// <summary>
        /// Each array has one slot per task option, except displayedOptions, which has one slot per
        /// visible option slot.
        /// </summary>
        public int[] totalClicks = null;
        public int[] displayedOptions = null;
        public uint[] cooldownLeft = null;

        public bool isActive = false;
        public bool isDisabled = false;

		// Check this field during load to determine if we are doing a reset child on load
		public bool isActiveChild = true;

        /// <summary>
        /// totalClicks and cooldownLeft start at zero for every option. Every displayed slot starts
        /// at -1.
        /// </summary>
        public TaskSaveData(int numOptions, int numDisplayedOptions, string childId = "") {
            totalClicks = new int[numOptions];
            displayedOptions = new int[numDisplayedOptions];
            cooldownLeft = new uint[numOptions];

            for(int i = 0; i < displayedOptions.Length; i++)
            {
                displayedOptions[i] = -1;
            }
        }

        /// <summary>
        /// Rebuilds save state from a dictionary such as the one GetDataAsDictionary produces.
        /// IsActive, IsDisabled and the three array keys must be present, or the lookups throw.
        /// </summary>
        public TaskSaveData(Dictionary<string, object> data) {

            isActive = (bool)data[IsActiveKey];
			// Updated saved task data value for resetting tasks on load.
			if(!data.ContainsKey(IsActiveChildKey))
			{
				// A save without IsActiveChild loads as false, even though a freshly constructed
				// TaskSaveData defaults to true.
				isActiveChild = false;
			}
			else
			{
				isActiveChild = (bool)data[IsActiveChildKey];
			}
            isDisabled = (bool)data[IsDisabledKey];

            // Each value is copied through Convert, so stored elements such as long or double
            // values turn into int or uint. A value outside the target range throws an
            // OverflowException.
            List<object> totalClickObj = ParseObjectAsList(data[TotalClicksKey]);
            totalClicks = new int[totalClickObj.Count];
            for(int i = 0; i < totalClickObj.Count; i++)
            {
                totalClicks[i] = System.Convert.ToInt32(totalClickObj[i]);
            }

            List<object> optionsObj = ParseObjectAsList(data[DisplayedOptionsKey]);
            displayedOptions = new int[optionsObj.Count];
            for(int i = 0; i < optionsObj.Count; i++)
            {
                displayedOptions[i] = System.Convert.ToInt32(optionsObj[i]);
            }

            List<object> cooldownObj = ParseObjectAsList(data[CooldownLeftKey]);
            cooldownLeft = new uint[cooldownObj.Count];
            for(int i = 0; i < cooldownObj.Count; i++)
            {
                cooldownLeft[i] = System.Convert.ToUInt32(cooldownObj[i]);
            }        
        }

        /// <summary>
        /// The arrays are stored by reference, not copied, so later changes to this object show up
        /// in the returned dictionary.
        /// </summary>
        public Dictionary<string, object> GetDataAsDictionary() {
            Dictionary<string, object> newData = new Dictionary<string, object>();
            newData.Add(TotalClicksKey, totalClicks);
            newData.Add(DisplayedOptionsKey, displayedOptions);
            newData.Add(CooldownLeftKey, cooldownLeft);
            newData.Add(IsActiveKey, isActive);
            newData.Add(IsDisabledKey, isDisabled);
            newData.Add(IsActiveChildKey, isActiveChild);
            return newData;
        }

        /// <summary>
        /// Accepts any IList, whether it is an int[] straight from GetDataAsDictionary or a
        /// deserialized list, and copies its items into a List&lt;object&gt;.
        /// </summary>
        private List<object> ParseObjectAsList(object listObj) {
            System.Collections.IList list = (System.Collections.IList)listObj;
            List<object> finalList = new List<object>();
            for(int i = 0; i < list.Count; i++)
            {
                finalList.Add(list[i]);
            }
            return finalList;
        }
    }
}
