using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


using pellaNo.UI;
using pellaNo.Utilities;

using System.Collections.Generic;

namespace pellaNo.Web {
    /// <summary>
    /// A MonoBehaviour to pass off gtAssetGroupManager info to and have the 
    /// pellaNo.UI.gtUIButton's UICallback event produce what we want
    /// </summary>
    public class gtAssetGroupPanel : MonoBehaviour {
        
        public delegate void OnGroupClicked(string Group);

        gtAssetGroupManager assetGroupMgr;

        [SerializeField]
        gtAssetGroupUI assetGroupPrefab;

        [SerializeField]
        RectTransform joinedParent;
        
        [SerializeField]
        RectTransform unjoinedParent;

        Dictionary<string, gtAssetGroupUI> joinedGroups = new Dictionary<string, gtAssetGroupUI>();
        Dictionary<string, gtAssetGroupUI> unjoinedGroups = new Dictionary<string, gtAssetGroupUI>();


        public void Start()
        {
        	#if !GT_STUDIO
            if (!gtApplication.IsDebugBuild()) {
                gtLogger.LogWarning("debug", "Can't Create asset group panel in a debug build.");
                Destroy(this.gameObject);
                return;
            }
            #endif
        }


        public void Update() {

            if (assetGroupMgr == null) {
                gtLogger.LogWarning("debug", "Updating Asset group panel with null gtAssetGroupManager");
                Destroy(this.gameObject);
                return;
            }

            UpdateCurrentGroupStatus();
        }

        /// <summary>
        /// Initializes the handler for the gtAssetGroupManager.
        /// </summary>
        /// <param name="assetGroupMgr">The current manager for gtAssetGroupManager in use</param>
        public void Init(gtAssetGroupManager assetGroupMgr) {

        	#if !GT_STUDIO
            if (!gtApplication.IsDebugBuild()) {
                gtLogger.LogWarning("debug", "Can't Create asset group panel in a debug build.");
                Destroy(this.gameObject);
                return;
            }
            #endif

            if (assetGroupMgr == null) {
                gtLogger.LogWarning("debug", "Initializing Asset group panel with null gtAssetGroupManager");
                Destroy(this.gameObject);
                return;
            }

            this.assetGroupMgr = assetGroupMgr;
            UpdateCurrentGroupStatus();
        }

        public void JoinGroup(string group) {
            if (!string.IsNullOrEmpty(group)) {
                assetGroupMgr.JoinGroup(group);
            }
        }

        public void LeaveGroup(string group) {
            if (!string.IsNullOrEmpty(group)) {
                assetGroupMgr.LeaveGroup(group);
            }
        }

        public void Close(){
            Destroy(this.gameObject);
        }

        void UpdateCurrentGroupStatus() {
            if (assetGroupMgr.JoinedGroups != null) {
                foreach (string group in assetGroupMgr.JoinedGroups) {
                    if(!joinedGroups.ContainsKey(group)) {

                        var obj = Instantiate<gtAssetGroupUI>(assetGroupPrefab);
                        obj.Init(LeaveGroup, group, true);
                        joinedGroups.Add(group, obj);
                        if (joinedGroups.Count == 1) {
                            joinedParent.gameObject.SetActive(true);
                        }
                        obj.transform.SetParent(joinedParent);
                        obj.transform.localScale = Vector3.one;

                    }
                    if(unjoinedGroups.ContainsKey(group)) {
                        Destroy(unjoinedGroups[group].gameObject);
                        unjoinedGroups.Remove(group);

                        if (unjoinedGroups.Count == 0) {
                            unjoinedParent.gameObject.SetActive(false);
                        }
                    }
                }
            }

            if (assetGroupMgr.UnjoinedGroups != null) {
                foreach (string group in assetGroupMgr.UnjoinedGroups) {
                    if (joinedGroups.ContainsKey(group)) {
                        Destroy(joinedGroups[group].gameObject);
                        joinedGroups.Remove(group);

                        if (joinedGroups.Count == 0) {
                            joinedParent.gameObject.SetActive(false);
                        }
                    }

                    if (!unjoinedGroups.ContainsKey(group)) {
                        var obj = Instantiate<gtAssetGroupUI>(assetGroupPrefab);
                        obj.Init(JoinGroup, group, false);
                        unjoinedGroups.Add(group, obj);
                        if (unjoinedGroups.Count == 1) {
                            unjoinedParent.gameObject.SetActive(true);
                        }

                        obj.transform.SetParent(unjoinedParent);
                        obj.transform.localScale = Vector3.one;
                    }
                }
            }
        }
    }
}
