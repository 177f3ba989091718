using System.Collections.Generic;
using UnityEngine;
using pellaNo.Rendering;
using pellaNo.Objects;
using pellaNo.GameSystems;

namespace pellaNo.Manager
{
    /// <summary>
    /// A manager that handles the spawning and animation of rewards within the game.
    /// </summary>
    public class gtRewardManager : gtStaticComponent<gtRewardManager>
    {
        /// <summary>
        /// Used only to define where floor is at for our rewards.
        /// </summary>
        private const string BouncingIconsMarkerName = "_bouncingicons_marker";

        /// <summary>
        /// A simple object pool used to reduce the overhead slighlty to display the animations seen in-game.
        /// </summary>
        gtObjectPooler rewardTriggerPool;
        protected GameObject poolParent;

        protected List<gtRewardObject> displayedRewards = new List<gtRewardObject>();

        protected List<DelayedRewardData> delayedRewards;

        /// <summary>
        /// A reference to the floor so we can go ahead and set this up before we initialize specific data into the reward.
        /// </summary>
        private GameObject floorObject;

        /// <summary>
        /// The base particle animation that plays when an reward object is triggered.
        /// </summary>
        public gtFlashScene triggerAnimationPrefab;

        /// <summary>
        /// The specific rewards that are available. This is a little clunky since we have to set directly in the manager in Unity.
        /// </summary>
        public gtRewardObject[] rewardObjects;

        /// <summary>
        /// How many rewards do we allow on screen before we automatically remove one (to make sure visuals dont start to get choppy).
        /// </summary>
        public int maximumRewardsOnScreen = 10;

        #region Overridden functions from gtStaticComponent
        /// <summary>
        /// Make sure we initialize the reward pool.
        /// </summary>
        protected override void OnAwake()
        {
            // The pool is sized to the on-screen cap, so raising maximumRewardsOnScreen also grows
            // how many trigger animations are preallocated here.
            rewardTriggerPool = new gtObjectPooler(maximumRewardsOnScreen, triggerAnimationPrefab.gameObject, true, true, true);
            delayedRewards = new List<DelayedRewardData>();

            // The pool parent survives scene loads so pooled trigger objects are not destroyed
            // with the scene; every pooled object is reparented under it below.
            poolParent = new GameObject("Reward Pool");
            DontDestroyOnLoad(poolParent);

            List<GameObject> pooledObjects = rewardTriggerPool.PooledObjects;
            int pooledCount = pooledObjects.Count;
            for (int i = 0; i < pooledCount; i++)
            {
                pooledObjects[i].transform.SetParent(poolParent.transform);
            }
        }
        #endregion

        #region Overridden functions from gtManager
        public override void OnPostSceneChange(gtLocationData sceneData)
        {
            base.OnPostSceneChange(sceneData);
            // The floor marker is looked up again after every scene change because the previous
            // scene's marker is gone; if the new scene has none, Find returns null and rewards get
            // a null floor.
            floorObject = GameObject.Find(BouncingIconsMarkerName);
        }

        /// <summary>
        /// Generate any delayed rewards
        /// </summary>
        /// <param name="sceneData"></param>
        public override void OnPostFadeIn(gtLocationData sceneData)
        {
            base.OnPostFadeIn(sceneData);

            // Delayed rewards stay queued until a location with a main scene exists, so they are
            // not lost on a fade-in that happens before the game scene is up.
            if (gtLocation.CurrentLocation == null || gtLocation.CurrentLocation.mainScene == null)
            {
                return;
            }

            // Each queued reward is passed through the string overload, which checks the location
            // again and could queue it a second time, but the check above makes that path
            // unreachable here.
            for (int i = 0; i < delayedRewards.Count; i++)
            {
                GenerateReward(delayedRewards[i].toSpawnPosition, delayedRewards[i].toSpawnName, delayedRewards[i].toSpawnAmount, delayedRewards[i].extraData, true);
            }

            // Cleared only after every queued reward has been generated, so nothing queued before
            // this fade-in is spawned twice.
            delayedRewards.Clear();
        }
        #endregion

        #region Display Functionality
        /// <summary>
        /// Adds a reward to the list of delayed rewards that we need to generate after the scene has faded in
        /// </summary>
        /// <param name="position">World position of the start of the animation</param>
        /// <param name="rewardType">Name based off the list we've set in the Unity Editor</param>
        /// <param name="amount">How much reward do we want to generate</param>
        /// <param name="extraData">If we need to append any extra data (such as giftbox type, is related to hashname)</param>
        public virtual void AddDelayedReward(Vector2 position, string rewardType, int amount, string extraData = "")
        {
            // The braces that follow are a plain block, not an object initializer; the fields are
            // assigned one by one.
            DelayedRewardData toAdd = new DelayedRewardData();
            {
                toAdd.toSpawnPosition = position;
                toAdd.toSpawnName = rewardType;
                toAdd.toSpawnAmount = amount;
                toAdd.extraData = extraData;
            };
            delayedRewards.Add(toAdd);
        }

        /// <summary>
        /// Generate a reward that should appear visible on screen.
        /// </summary>
        /// <param name="position">World position that this reward should display at.</param>
        /// <param name="rewardType">What reward do we want to spawn - Should limited to items in the gtGameManager.Instance.playerValues list.</param>
        /// <param name="amount">How much of this reward do we want</param>
        /// <param name="cleanup">If there are already max amount allowed, should we automatically remove the oldest one?</param>
        public virtual void GenerateReward(Vector2 position, string rewardType, int amount, string extraData = "", bool cleanup = true)
        {
            // we've caught a reward generation request before the game has come into proper focus. Lets queue this up so it can spawn after the game has started
            if (gtLocation.CurrentLocation == null || gtLocation.CurrentLocation.mainScene == null)
            {
                // Requests made before a scene is ready are queued and replayed in OnPostFadeIn,
                // with cleanup forced on at that point.
                AddDelayedReward(position, rewardType, amount, extraData);
                return;
            }

            // Hashing happens only after the location check, so the queue keeps the readable name
            // rather than the hash.
            GenerateReward(position, gtHelpers.Hash(rewardType), amount, extraData, cleanup);
        }

        /// <summary>
        /// Generate a reward that should appear visible on screen.
        /// </summary>
        /// <param name="position">World position that this reward should display at.</param>
        /// <param name="rewardType">What reward do we want to spawn - Should limited to items in the gtGameManager.Instance.playerValues list except energy_max potentially.</param>
        /// <param name="amount">How much of this reward do we want</param>
        /// <param name="cleanup">If there are already max amount allowed, should we automatically remove the oldest one?</param>
        public virtual void GenerateReward(Vector2 position, int rewardType, int amount, string extraData = "", bool cleanup = true)
        {
            // Only zero is rejected; negative amounts still spawn a reward.
            if (amount == 0)
            {
                gtLogger.LogWarning("managers", "Generating a reward with an amount of 0! Returning.");
                return;
            }

            // can't have a giftbox! :(
            if (rewardType == gtHelpers.Hash("giftbox") && KillSwitchManager.IsKilled("gacha"))
            {
                return;
            }

            // Triggering the oldest reward makes room, assuming its trigger callback removes it
            // from displayedRewards; the new reward is added regardless, so the list can briefly
            // go over the cap.
            if (cleanup && displayedRewards.Count >= maximumRewardsOnScreen)
            {
                displayedRewards[0].Trigger();
            }

            // rewardObjects is matched to playerValues by index, so both lists must keep the same
            // order for the right prefab to be chosen.
            for (int i = 0; i < gtGameManager.Instance.playerValues.Count; i++)
            {
                // energy_max has no entry of its own in playerValues and reuses the energy prefab,
                // but it is initialized with the name "energy_max".
                if (rewardType == gtHelpers.Hash("energy_max"))
                {
                    if (gtGameManager.Instance.playerValues[i] == "energy")
                    {
                        if (rewardObjects.Length > i && rewardObjects[i])
                        {
                           gtRewardObject obj = Object.Instantiate<gtRewardObject>(rewardObjects[i]).GetComponent<gtRewardObject>();
                           SetUpRewardObject(obj, position, amount, "energy_max", extraData);
                        }
                        else
                        {
                            gtLogger.LogError("managers", "Trying to generate a reward for \"" + gtGameManager.Instance.playerValues[i] + "\" without the base prefab, or one of its sprites defined.");
                        }

                        // Stop at the first match, whether or not a prefab existed, so at most one
                        // reward is spawned per call.
                        break;
                    }
                }
                else
                {
                    if (rewardType == gtHelpers.Hash(gtGameManager.Instance.playerValues[i]))
                    {
                        if (rewardObjects.Length > i && rewardObjects[i])
                        {
                            gtRewardObject obj = Object.Instantiate<gtRewardObject>(rewardObjects[i]).GetComponent<gtRewardObject>();
                            SetUpRewardObject(obj, position, amount, gtGameManager.Instance.playerValues[i], extraData);

                        }
                        else
                        {
                            gtLogger.LogError("managers", "Trying to generate a reward for \"" + gtGameManager.Instance.playerValues[i] + "\" without the base prefab, or one of its sprites defined.");
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Triggers every reward currently on screen and clears the list.
        /// </summary>
        public void TriggerAllRewards()
        {
            // Work on a copy, because Trigger calls back into OnRewardTriggered, which removes
            // from displayedRewards while the loop is running.
            gtRewardObject[] list = new gtRewardObject[displayedRewards.Count];
            displayedRewards.CopyTo(list);

            for (int i = 0; i < list.Length; i++)
            {
                if (list[i])
                {
                    list[i].Trigger();
                }
            }
            displayedRewards.Clear();
        }


        /// <summary>
        /// Gets the next trigger object.
        /// </summary>
        /// <returns>The trigger object.</returns>
        public GameObject GetTriggerObject()
        {
            GameObject obj = rewardTriggerPool.GetPooledObject();

            if (obj != null)
            {
                if (obj.GetComponent<gtFlashScene>())
                {
                    // Pooled trigger animations are set to keep their sprites, presumably so they
                    // can be reused.
                    obj.GetComponent<gtFlashScene>().permanentSprites = true;
                }

                // Objects the pool creates after OnAwake have no parent yet, so they are attached
                // here to survive scene loads as well.
                if (obj.transform.parent == null)
                {
                    obj.transform.SetParent(poolParent.transform);
                }
                return obj;
            }
            return null;
        }
        #endregion

        protected void SetUpRewardObject(gtRewardObject rewardObject, Vector2 position, int amount, string rewardType, string extraData = "")
        {
            // Reparenting under the persistent pool parent keeps a reward alive across scene
            // changes until it is triggered.
            if (rewardObject.transform.parent == null)
                rewardObject.transform.SetParent(poolParent.transform);

            rewardObject.transform.position = new Vector3(position.x, position.y);
            rewardObject.Initialize(amount, rewardType, OnRewardTriggered, extraData);
            // Position is set before the floor, so the floor is applied to the object where it
            // spawns.
            rewardObject.SetFloorPosition(floorObject);
            displayedRewards.Add(rewardObject);
        }

        protected virtual void OnRewardTriggered(gtRewardObject reward)
        {
            // A guard so a reward that has already been removed, for example by TriggerAllRewards
            // clearing the list, is not removed twice.
            if (displayedRewards.Contains(reward))
            {
                displayedRewards.Remove(reward);
            }
        }

        public class DelayedRewardData
        {
            public Vector2 toSpawnPosition = new Vector2();
            public string toSpawnName = string.Empty;
            public string extraData = string.Empty;
            public int toSpawnAmount;
        }
    }
}
