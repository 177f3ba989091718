// Stand-in for the Unity engine: screen and rectangle geometry used by the player's selfie and customization scripts.
namespace UnityEngine
{
    /// <summary>
    /// Screen points against RectTransforms. A screen point is turned into world space through the camera
    /// (no camera: a screen-space overlay canvas, where screen and world coincide), then into the rectangle's
    /// local space.
    /// </summary>
    public static partial class RectTransformUtility
    {
        static Vector3 ScreenToWorld(Vector2 screenPoint, Camera cam)
        {
            return cam == null ? new Vector3(screenPoint.x, screenPoint.y, 0f) : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return RectangleContainsScreenPoint(rect, screenPoint, null);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null)
            {
                return false;
            }
            Vector3 local = rect.InverseTransformPoint(ScreenToWorld(screenPoint, cam));
            return rect.rect.Contains(new Vector2(local.x, local.y));
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null)
            {
                return false;
            }
            Vector3 local = rect.InverseTransformPoint(ScreenToWorld(screenPoint, cam));
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = ScreenToWorld(screenPoint, cam);
            return rect != null;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }
    }
}
