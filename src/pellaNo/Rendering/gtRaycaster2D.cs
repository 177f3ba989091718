/*
 * Wraps Unity's 2D physics raycaster so pointer events find no 2D colliders while gtUIManager
 * blocks touches or a canvas holds exclusive touch. In every other case it falls through to the
 * base raycast.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using pellaNo.Manager;

namespace pellaNo.Rendering
{
    [AddComponentMenu("Event/Physics 2D Raycaster")]
    [RequireComponent(typeof(Camera))]
    public class gtRaycaster2D : Physics2DRaycaster
    {
        public override void Raycast( PointerEventData eventData, System.Collections.Generic.List<RaycastResult> resultAppendList )
        {
            gtUIManager uiMgr = gtGameManager.Instance.GetGtComponent<gtUIManager>();

            // Returning without appending anything leaves resultAppendList unchanged, so this
            // camera reports no hits.
            if( !gtUIManager.AllowTouches || ( uiMgr && uiMgr.GetExclusiveTouchCanvas() ) )
                return;

            base.Raycast( eventData, resultAppendList );
        }
    }
}
