/*
 * On start, replaces this object's children with one navigation button canvas instance. The prefab
 * comes from an asset bundle, or from Resources if the bundle has none. A gtMarker on the same
 * object, when present, supplies the canvas sorting layer and order.
 */
using pellaNo;
using pellaNo.Manager;
using pellaNo.Objects;
using UnityEngine;

public class NavigationButtonPlacer : MonoBehaviour
{
    private const string PrefabDirectory = "Prefabs/UI";
    private const string PrefabName = "navigation_button_canvas-dev";

    private void Start()
    {
        // Placement only happens while the application is playing.
        if (Application.isPlaying)
        {
            PurgeChildGameObjects();

            GameObject prefab = gtAssetBundleManager.LoadFile<GameObject>(PrefabName + ".prefab");
            if (prefab == null)
            {
                // Fallback path "Prefabs/UI/navigation_button_canvas-dev" inside Resources.
                prefab = Resources.Load<GameObject>(string.Format("{0}/{1}", PrefabDirectory, PrefabName));
            }

            if (prefab == null)
            {
                gtLogger.LogError("nav", "Could not load the NavigationButton prefab located at {0}", string.Format("{0}/{1}", PrefabDirectory, PrefabName));
                return;
            }

            GameObject newPrefabInstance = Instantiate(prefab);
            newPrefabInstance.transform.SetParent(transform);
            // Zero local position puts the canvas at the parent's origin.
            newPrefabInstance.transform.localPosition = Vector2.zero;

            gtMarker marker = GetComponent<gtMarker>();
            if (marker != null)
            {
                Canvas canvas = newPrefabInstance.GetComponent<Canvas>();
                canvas.sortingLayerName = marker.sortingLayer;
                canvas.sortingOrder = marker.sortOrder;
            }
        }
    }

    private void PurgeChildGameObjects()
    {
        // Destroy is deferred to the end of the frame, so childCount stays fixed during the loop
        // and every existing child is visited. The new instance is added afterwards and is not
        // affected.
        for (int i = 0; i < this.transform.childCount; i++)
        {
            Destroy(transform.GetChild(i).gameObject);
        }
    }
}
