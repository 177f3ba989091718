/*
 * Fits this RectTransform over a character's world bounds, clipped to the parent camera's view.
 * Awake must run before SetBounds because it caches the transform and camera.
 */
using UnityEngine;

public class SelfieCharacterBounds : MonoBehaviour {

    RectTransform rectTrans;
    Camera containingCam;

    void Awake() {
        this.rectTrans = this.transform as RectTransform;
        this.containingCam = GetComponentInParent<Camera>();
    }
    public void SetBounds(Bounds bounds) {
        Vector3 camMin = this.containingCam.ViewportToWorldPoint(new Vector3(0,0,0));
		Vector3 camMax = this.containingCam.ViewportToWorldPoint(new Vector3(1,1,0));

        Vector3 min = bounds.min;
        Vector3 max = bounds.max;
        // Only the left, right and top edges are clamped to the viewport; the bottom edge is left
        // as given.
        min.x = Mathf.Max(camMin.x,min.x);
        max.x = Mathf.Min(camMax.x,max.x);
        max.y = Mathf.Min(camMax.y,max.y);
        bounds.SetMinMax(min,max);

        this.rectTrans.position = bounds.center;
        Vector2 boundsSize = bounds.size;
        // At any scale other than 1x, the world size is divided by the screen scale factor before
        // it becomes sizeDelta.
        if (gtScreen.GetScreenScale() != gtScreen.ScreenScales.OneX) {
            boundsSize /= gtScreen.ScreenScaleFactor(false, true, true);
        }
        this.rectTrans.sizeDelta = boundsSize;
    }
}
