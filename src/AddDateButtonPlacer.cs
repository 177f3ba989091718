/*
 * In play mode, removes every child of this object, then adds an add-date button under it when the
 * current scene is eligible. The scene must not be a working or tutorial location, have no
 * audition or project instance, not be an NPC's home, and the tutorial must be done. The prefab is
 * taken from the downloaded asset bundle first and from Resources otherwise; if neither loads, an
 * error is logged and nothing is added.
 */
using UnityEngine;

using pellaNo;
using pellaNo.Objects;
using pellaNo.GameSystems;
using pellaNo.Manager;

public class AddDateButtonPlacer : MonoBehaviour
{
	private const string PrefabDirectory = "Prefabs/UI";

    private const string PrefabName = "add_date_button_canvas-dev";

    private void Start()
    {
        if (Application.isPlaying)
		{
            PurgeChildGameObjects();

            ProjectManager projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();

            string sceenUID = gtLocation.CurrentLocation.Data.UniqueId;
            // Matched by the suffix of the scene's unique id, so an id such as "cafe_working" is
            // excluded.
            bool eligibleLocation = !sceenUID.EndsWith("_working") && !sceenUID.EndsWith("_tutorial"); // not Working or Tutorial
            bool eligibleAudition = (projectManager.GetAuditionProject(gtLocation.CurrentLocation.Data) == null); // not Audition
            bool eligibleDate = (projectManager.GetProjectInstance(gtLocation.CurrentLocation.Data) == null); // not Project/Date
            bool eligiblePartner = !GameManager.Instance.GetGtComponent<HomeManager>().SceneIsNPCHome(sceenUID); // not NPC home

            if (eligibleLocation && eligibleAudition && eligibleDate && eligiblePartner && GameManager.Instance.IsTutorialDone)
            {
                // the prefab might have been downloaded a non-default set of assets so use that instead of the static version
                GameObject prefab = gtAssetBundleManager.LoadFile<GameObject>($"{PrefabName}.prefab");
                if (prefab == null) {
                    prefab = Resources.Load<GameObject>($"{PrefabDirectory}/{PrefabName}");
                }
                if (prefab == null)
                {
                    gtLogger.LogError("nav", "Could not load the NavigationButton prefab located at {0}", $"{PrefabDirectory}/{PrefabName}");
                    return;
                }

                GameObject go = Instantiate(prefab);
                go.transform.SetParent(transform);
                go.transform.localPosition = Vector2.zero;
                // When a gtMarker sits on this placer, its sorting layer and order are copied onto
                // the new button's Canvas, so the button draws in the marker's layer.
                gtMarker marker = GetComponent<gtMarker>();
                if (marker != null) {
                    Canvas c3 = go.GetComponent<Canvas>();
                    c3.sortingLayerName = marker.sortingLayer;
                    c3.sortingOrder = marker.sortOrder;
                }
            }
        }
    }

	private void PurgeChildGameObjects()
	{
		// No child is spared here, unlike the costar placer; Destroy is deferred to the end of the
		// frame, so the children stay indexable during the loop.
		for (int i = 0; i < transform.childCount; i++)
		{
			Destroy(transform.GetChild(i).gameObject);
		}
	}
}
