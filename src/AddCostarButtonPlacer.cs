/*
 * In play mode, removes this object's children except those holding a TaskUIObject, then adds an
 * add-costar button under it. The button is added only for a project scene that is not a date, has
 * no costar yet, once the tutorial is done, and only on the placer whose name matches the add-NPC
 * anchor node. The prefab comes from the asset bundle first, with the Resources copy as a
 * fallback.
 */
using UnityEngine;

using pellaNo;
using pellaNo.Objects;
using pellaNo.GameSystems;
using pellaNo.Manager;

public class AddCostarButtonPlacer : MonoBehaviour
{
	private const string PrefabDirectory = "Prefabs/UI";

	private const string PrefabName = "add_costar_button_canvas-dev";

	private void Start()
	{
		if (Application.isPlaying)
		{
			PurgeChildGameObjects();

			// don't show it if the scene corresponds to a Project that's paired with an NPC already
			ProjectManager projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();
			gtProjectManager.ProjectInstance inst = projectManager.GetProjectInstance(gtLocation.CurrentLocation.Data);
			var sceneNpcMap = projectManager.GetNpcsForScene(gtLocation.CurrentLocation.Data);
            gtProjectManager.WorkingHelper wh = null;
            if (inst != null && inst.ProjectDefinition.ProjectScenes.Count > 0) {
                wh = inst.ProjectDefinition.ProjectScenes[0].WorkingHelper;
            }
			// Stops when the scene's first project scene has no working helper, or when the
			// scene's NPC map already has an entry for the helper's NPC anchor node.
			if (wh == null || wh != null && sceneNpcMap != null && sceneNpcMap.ContainsKey(wh.NpcAnchorNode))
				return;

			// wh is non-null here because of the return above; of the placers in the scene, only
			// the one named after the helper's add-NPC anchor node spawns a button.
			if (inst != null && !inst.IsDate && string.IsNullOrEmpty(inst.CostarNpcId) && GameManager.Instance.IsTutorialDone && name == wh.AddNpcAnchorNode)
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
				// SetParent keeps the world position, so the local position is zeroed right after
				// to put the button on this placer's origin.
				go.transform.SetParent(transform);
				go.transform.localPosition = Vector2.zero;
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
		// Destroy takes effect at the end of the frame, so childCount and the indices stay stable
		// while this loop runs.
		for (int i = 0; i < transform.childCount; i++)
		{
			if (transform.GetChild(i).GetComponent<TaskUIObject>() == null)
			{
				Destroy(transform.GetChild(i).gameObject);
			}
		}
	}
}
