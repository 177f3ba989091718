using System.Collections;
using pellaNo.Manager;
using pellaNo.Rendering;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace pellaNo.GameSystems
{
    /// <summary>
    /// Spawns a hunt prefab at this object's gtMarker. Tapping it plays an animation and a sound,
    /// and may award rewards.
    /// </summary>
    public class gtHuntPeck : MonoBehaviour
    {
        private const string PrefabResourceDir = "Prefabs/SceneAdditions/";

        protected gtFlashScene huntFlashScene;
        protected Animator animator;
        protected gtHuntPeckDef def;

        protected readonly string defaultAnim = "ambient";

        public virtual void Initialize(gtHuntPeckDef def)
        {
            this.def = def;

            // The asset bundle is tried first, then Resources under PrefabResourceDir. If both
            // fail, huntFlashScene and animator stay null.
            GameObject prefab = gtAssetBundleManager.LoadFile<GameObject>(new AssetPath(string.Empty, def.PrefabName, ".prefab"));
            if (prefab == null)
            {
                prefab = gtFileManager.LoadResource<GameObject>(new AssetPath(PrefabResourceDir, def.PrefabName, ".prefab"));
            }
            if (prefab == null)
            {
                gtLogger.LogError("hunt", "Could not load hunt prefab located at {0}", PrefabResourceDir + def.PrefabName);
                return;
            }
            huntFlashScene = Instantiate(prefab).GetComponent<gtFlashScene>();
            huntFlashScene.InitFlashScene(null);
            huntFlashScene.AttachToMarker(gameObject.GetComponent<pellaNo.Objects.gtMarker>(), huntFlashScene.FindMarkerByName("_placement_marker"), true, 0, false, false);
            huntFlashScene.gameObject.name = def.PrefabName;

            animator = huntFlashScene.GetComponent<Animator>();

            // Tap handling is installed only when Cooldown is above zero. Otherwise ActivateHunt
            // has to be called directly.
            if (def.Cooldown > 0)
            {
                // Add a graphical raycast handler it not exists (since it is needed when we are interacting with a canvas object).
                if (huntFlashScene.UICanvas && !huntFlashScene.UICanvas.GetComponent<GraphicRaycaster>())
                {
                    huntFlashScene.UICanvas.gameObject.AddComponent<GraphicRaycaster>();
                }
                else
                {
                    // Add a 2d raycast handler it not exists (since it is needed when we are interacting with a world object).
                    if (Camera.main && !Camera.main.gameObject.GetComponent<gtRaycaster2D>())
                    {
                        Camera.main.gameObject.AddComponent<gtRaycaster2D>();
                    }

                    // Add a box collider 2d so that it can trigger the hunt peck when the user click and release on it.
                    BoxCollider2D boxCollider = huntFlashScene.gameObject.AddComponent<BoxCollider2D>();
                    // The collider takes the RectTransform's sizeDelta, so a 200x100 rect gives a
                    // 200x100 trigger.
                    boxCollider.size = huntFlashScene.GetComponent<RectTransform>().sizeDelta;
                    boxCollider.isTrigger = true;
                }

                EventTrigger events = huntFlashScene.gameObject.AddComponent<EventTrigger>();
                EventTrigger.Entry entry = new EventTrigger.Entry
                {
                    eventID = EventTriggerType.PointerClick,
                    callback = new EventTrigger.TriggerEvent()
                };

                entry.callback.AddListener(ActivateHunt);
                // Replaces any triggers the prefab already had.
                events.triggers = new System.Collections.Generic.List<EventTrigger.Entry>();
                events.triggers.Add(entry);
            }
        }

        /// <summary>
        /// Plays the hunt animation, generates the rewards and plays the sound effect.
        /// </summary>
        public virtual void ActivateHunt(BaseEventData baseEvent = null)
        {
            // The animation needs an Animator, but rewards and sound are attempted regardless.
            if (animator != null)
            {
                animator.Play(def.AnimationName, 0);
                StartCoroutine(WaitForTriggerAnim());
            }

            GenerateRewards();

            var audio = gtGameManager.Instance.GetGtComponent<gtAudioManager>();
            if (audio != null && !string.IsNullOrEmpty(def.SoundEffect))
                audio.PlaySoundById(def.SoundEffect, false);
        }

        #region REWARD HACKERY
        // these will become redundant after the features are actually implemented in the system.
        // we don't have time to wait for that.

        protected virtual int GenerateReward(string name, int min, int max, int chance, Vector2 generatePos)
        {
            int total = 0;

            if (Random.Range(0, 100) < chance)
            {
                // The int overload's upper bound is exclusive. With min 5 and max 10, the result
                // is 5 to 10.
                total = Random.Range(min, max + 1); // because apparently it's exclusive?
            }

            // A total of zero or less awards nothing.
            if (total > 0)
            {
                gtGameManager.Instance.GetGtComponent<gtRewardManager>().GenerateReward(generatePos, name, total, string.Empty, true);
            }

            return 0;
        }

        IEnumerator WaitForTriggerAnim()
        {
            yield return new WaitForEndOfFrame();// kick over the state.

            // Returns to defaultAnim once the first pass of the state finishes, when
            // normalizedTime reaches 1.
            while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
            {
                yield return new WaitForEndOfFrame();
            }

            animator.Play(defaultAnim, 0);
        }
        #endregion

        void GenerateRewards()
        {
            if (huntFlashScene == null) {
                gtLogger.LogError("gtHuntPeck", "Somehow huntFlashScene is null in GenerateRewards.");
                return;
            }

            if (def == null) {
                gtLogger.LogError("gtHuntPeck", "Somehow def is null in GenerateRewards.");
                return;
            }

            // Get the position of the _hit_area marker.
            Vector2 generatePos = huntFlashScene.transform.position;
            pellaNo.Objects.gtMarker hitArea = huntFlashScene.FindMarkerByName("_hit_area");

            if(hitArea != null)
            {
                generatePos = hitArea.transform.position;

                var huntBounds = huntFlashScene.GetBounds();
                // Example: a hit area at (10, 5) with bounds 4 wide and 2 high gives (12, 4).
                generatePos.x += (huntBounds.max.x - huntBounds.min.x)/2; // move right into the center of the prefab
                generatePos.y -= (huntBounds.max.y - huntBounds.min.y) / 2; // move down into the center of the prefab
            }

            GenerateReward("cash", def.CashMin, def.CashMax, def.CashPercent, generatePos);
            GenerateReward("xp", def.XpMin, def.XpMax, def.XpPercent, generatePos);
            GenerateReward("energy", def.EnergyMin, def.EnergyMax, def.EnergyPercent, generatePos);
            // Gems use GemAmount as both bounds, so a passing roll always awards exactly that
            // amount.
            GenerateReward("gems", def.GemAmount, def.GemAmount, def.GemPercent, generatePos);
        }
    }
}
