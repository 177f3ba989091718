using System;
using System.Collections.Generic;

using MiniJSON;

using UnityEngine;
using pellaNo.UI;
using pellaNo.Utilities;
using pellaNo.Manager;

namespace pellaNo.Web {
    /// <summary>
    /// Contains the logic for the different asset groups. The allows addlitional downloadable asset bundles and resources
    /// and provides UI save logic for viewing and toggling asset groups 
    /// </summary>
    public class gtAssetGroupManager {

        public delegate void AssetGroupCallback(bool success);

        List<string> joinedGroups;
        List<string> unjoinedGroups;

        List<GroupDesc> groups;
        AssetGroupCallback assetGroupCb;

        string playerPrefsJoinedDefaultKey = "joined_default_asset_group";
        string defaultAssetGroup_IOS = "IOS-Default";
        string defaultAssetGroup_ANDROID = "ANDROID-Default";

        public gtAssetGroupManager(string host) {
            // Host is the base URL. Join and leave append "_join/" or "_leave/" plus the group
            // name to it, unescaped.
            Host = host;
            groups = new List<GroupDesc>();
            unjoinedGroups = new List<string>();
            joinedGroups = new List<string>();
            assetGroupCb = null;
        }

        public List<string> JoinedGroups {
            get { return joinedGroups; }
        }

        public List<string> UnjoinedGroups {
            get { return unjoinedGroups; }
        }

        public string Host { get; set; }

        public bool IsMember(string group) {
            return joinedGroups.Contains(group);
        }

        /// <summary>
        /// Uses a gtRequest to check the server for current groups and what groups the current device is in
        /// </summary>
        public void UpdateGroups() {
            gtLogger.LogSuccess( "Updating asset groups!!!" );

            // With the network disabled, no request is sent and no pending callback fires.
            if (!gtGameManager.Instance.disableNetwork) {

#pragma warning disable 0618
#pragma warning disable 0219
				string url = Host + "?deviceid=" + gtDevice.DeviceGUID;
				gtRequest request = gtRequest.GetRequestGameObject("asset_Group_Request");
				request.Init(-1f, false, true);
				request.SetUrl(url, false);
                request.CallOnComplete += updateGroupCb;
				request.Method = gtRequest.RequestMethod.Get;
				request.Send(string.Empty);

#pragma warning restore 618
#pragma warning restore 219

			}
        }

        /// <summary>
        /// Add this device to an asset group. This means the AssetLoader will check the server
        /// for any assets that said device is a part of
        /// </summary>
        /// <param name="groupName"> The name of an asset group that we want to join</param>
        public bool JoinGroup( string groupName ) {


#pragma warning disable 0618
#pragma warning disable 0219
			// Returns only whether the request was sent. JoinedGroups changes later, when
			// updateGroupCb parses the response.
			string url = Host + "_join/" + groupName + "?deviceid=" + gtDevice.DeviceGUID;
			gtRequest request = gtRequest.GetRequestGameObject("asset_Group_Request");
            request.Init(-1f, false, true);			
			request.SetUrl(url, false);
			request.CallOnComplete += updateGroupCb;
			request.Method = gtRequest.RequestMethod.Get;
			return request.Send(string.Empty) == gtErrorCode.Success;
#pragma warning restore 618
#pragma warning restore 219

		}

        /// <summary>
        /// Remove this device from an asset groups.
        /// </summary>
        /// <param name="groupName">The name of an asset group which we want to remove this device from</param>
        public bool LeaveGroup(string groupName) {

#pragma warning disable 0618
#pragma warning disable 0219
			string url = Host + "_leave/" + groupName + "?deviceid=" + gtDevice.DeviceGUID;
			gtRequest request = gtRequest.GetRequestGameObject("asset_Group_Request");
			request.Init(-1f, false, true);
			request.SetUrl(url, false);
			request.CallOnComplete += updateGroupCb;
			request.Method = gtRequest.RequestMethod.Get;
			return request.Send(string.Empty) == gtErrorCode.Success;

#pragma warning restore 618
#pragma warning restore 219
        }

        public bool JoinDefaultAssetGroup( AssetGroupCallback cb ) {
            // Runs once per install, because the flag is set before any request is sent; a failed
            // join is not retried unless the key is reset to 0. When already done, this returns
            // false and keeps no callback.
            if( !PlayerPrefs.HasKey( playerPrefsJoinedDefaultKey ) || PlayerPrefs.GetInt( playerPrefsJoinedDefaultKey ) == 0) {
                string asset_group = defaultAssetGroup_IOS;

                // A null cb keeps any earlier stored callback.
                if( cb != null ) {
                    assetGroupCb = cb;
                }
                PlayerPrefs.SetInt( playerPrefsJoinedDefaultKey, 1 );

				// This overwrites the iOS value, so the Android default group is always the one
				// joined.
				asset_group = defaultAssetGroup_ANDROID;

				// From now on always join the default asset group, but also join debug asset groups that we produce.
				List<string> debugAssetGroups = null;
				if(CustomAndroidUtils.Instance != null)
				{
					debugAssetGroups = CustomAndroidUtils.Instance.GetExtraDebugAssetGroups();
				}

                // Extra debug groups are joined first. All requests share updateGroupCb, so the
                // first response to arrive fires cb.
                if( debugAssetGroups != null) {
                	foreach(string extraAssetGroup in debugAssetGroups ) {
                		gtLogger.Log("web", "Joining default asset group {0}, success? {1}", extraAssetGroup, this.JoinGroup(extraAssetGroup));
                    }
                }

                gtLogger.Log("web", String.Format("Joining default asset group {0}", asset_group));
                return JoinGroup( asset_group );
            }
            return false;
        }

        private void updateGroupCb(gtResponse response) {
            if (response.StatusCode != 200) {
                gtLogger.LogError("web", "Asset group response with status code: " + response.StatusCode);
                if (assetGroupCb != null) {
                    assetGroupCb(false);
                    assetGroupCb = null;
                }
                return;
            }

            try {

                groups.Clear();
                this.joinedGroups.Clear();
                unjoinedGroups.Clear();


                // The lists were cleared above, so they stay empty when parsing fails. A null doc
                // returns without firing the callback.
                var doc = Json.Deserialize(response.ResponseString) as Dictionary<string, object>;
                if(doc == null) {
                    gtLogger.Log("web", "AssetGroupManager failed to JSON parse the response from the server: " + response.ResponseString);

                    return;
                    }

                // The expected shape is {"groups": {"name": true}}. A missing key, or a value that
                // is not a bool, throws and lands in the catch.
                object joinedGroups = doc["groups"];

                // The local joinedGroups hides the field, which is why this.joinedGroups is used
                // below.
                if(joinedGroups is Dictionary<string, object>) {

                    foreach(KeyValuePair<string, object> kvp in (Dictionary<string, object>)joinedGroups) {
                        bool isMember = (bool)kvp.Value;

                        groups.Add(new GroupDesc(isMember, kvp.Key));
                        if(isMember) {
                            gtLogger.Log(string.Format("Joined asset group {0}", kvp.Key));
                            this.joinedGroups.Add(kvp.Key);
                        } else {
                            unjoinedGroups.Add(kvp.Key);
                        }
                    }
                }
            } catch(Exception e ) {
                gtLogger.Log("web", e.Message);

                if( assetGroupCb != null ) {
                    assetGroupCb(true);
                    assetGroupCb = null;
                }

                return;
            }


            // The callback is cleared after firing, so each stored cb runs at most once.
            if( assetGroupCb != null ) {
                assetGroupCb(true);
                assetGroupCb = null;
            }
        }

        /// <summary>
        /// A helper class. 
        /// </summary>
        private class GroupDesc {
            /// <summary>
            /// A bool represening whether or not this device is a member or not.
            /// </summary>
            public bool IsMember;
            /// <summary>
            /// The name of the asset group as set on the server
            /// </summary>
            public string Name;

            public GroupDesc(bool isMember, string name) {
                IsMember = isMember;
                Name = name;
            }

        }
    }
}
