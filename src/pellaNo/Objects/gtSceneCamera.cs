/*
 * Drives an orthographic camera over a flash scene. AttachToScene reads the scene's data and
 * bounds, sizes the camera and places it at an alignment. After that, Update does one of three
 * things each frame: it follows a mouse or single-touch drag with decaying momentum, it runs a
 * timed eased pan (optionally with zoom) started by PanCameraTo or PanCameraToAndZoom, or it only
 * resets the drag origin. Drag and momentum steps are clamped as movements by
 * KeepInBoundsMovement, which reports them through OnMoveCamera. Pan targets and marker positions
 * are clamped as points by KeepInBounds. GetParallaxedMarkerPosition searches iteratively for the
 * camera x at which a parallax-shifted marker sprite lands. Zoom is subtracted from the
 * orthographic half-height, so the visible area shrinks as zoom grows.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using pellaNo.Utilities;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Rendering;
using pellaNo.Objects;
using pellaNo.UI;

namespace pellaNo.Objects
{
    /// <summary>
    /// Needs a Camera component on the same object, fetched lazily through CameraObj, and a
    /// sceneBackground. That scene is either assigned in the inspector and attached in Start, or
    /// passed to AttachToScene.
    /// </summary>
    public class gtSceneCamera : MonoBehaviour
    {
        /// <summary>
        /// Anchors used by SetAlignment. LEFT and RIGHT put the view's edge on the bounds' min or
        /// max x, UPPER and LOWER put it on max or min y, and CENTER or MIDDLE use the bounds'
        /// center on that axis.
        /// </summary>
        public enum Alignments
        {
            UPPER_LEFT,
            MIDDLE_LEFT,
            LOWER_LEFT,
            UPPER_CENTER,
            MIDDLE_CENTER,
            LOWER_CENTER,
            UPPER_RIGHT,
            MIDDLE_RIGHT,
            LOWER_RIGHT
        }

        /// <summary>
        /// Receives each drag or momentum step after bounds clamping; pans and alignment changes do
        /// not raise it.
        /// </summary>
        public delegate void PanCamera(Vector3 movement);
        /// <summary>
        /// Runs once when a pan finishes, or at once from PanCameraTo when the target is too close
        /// to animate.
        /// </summary>
        public delegate void panFinishedCb();

        /// <summary>
        /// Starts with an empty handler so it can be invoked without a null check.
        /// </summary>
        public event PanCamera OnMoveCamera = delegate {};

        pellaNo.Rendering.gtFlashSceneData sceneData;
        /// <summary>
        /// Upper limit applied by IncrementZoom only; SetZoom stores any value.
        /// </summary>
        private readonly int maxZoom = 150;

        Camera cameraObj;
        /// <summary>
        /// panTime is the pan's length in seconds and panT the seconds elapsed; their ratio drives
        /// the easing in Update.
        /// </summary>
        float panTime;
        float panT;
        /// <summary>
        /// zoomValue is the current zoom in world units; zoomStart and zoomTarget are the ends
        /// interpolated during a zooming pan.
        /// </summary>
        float zoomValue;
        float zoomStart;
        float zoomTarget;
        /// <summary>
        /// isPanning blocks drag input while a pan runs. isZooming makes Update resize the camera
        /// every frame. isDragging turns true only after DragThreshold is passed.
        /// </summary>
        bool isPanning;
        bool isZooming;
        bool isDragging;
        Vector3 panStart = Vector3.zero;
        Vector3 panTarget = Vector3.zero;
        /// <summary>
        /// touchStart is the world point that drag steps are measured against; velocity is the last
        /// drag step, carried on as momentum after release.
        /// </summary>
        Vector3 touchStart = Vector3.zero;
        Vector3 velocity = Vector3.zero;
        /// <summary>
        /// Refreshed from sceneBackground on every clamp, but SetAlignment reads whatever was
        /// stored last.
        /// </summary>
        Bounds cameraMovementBounds;
        /// <summary>
        /// Reused by UIHasTouch each frame instead of allocating a new list and pointer event.
        /// </summary>
        List<RaycastResult> results = new List<RaycastResult>();
        PointerEventData currentPointer = new PointerEventData(null);
        static PanCamera bak;

        panFinishedCb panCallback;
        /// <summary>
        /// When set, Update ignores drag input and stops momentum, but a running pan still
        /// completes.
        /// </summary>
        bool isLocked;

        /// <summary>
        /// Scene whose bounds confine the camera; both clamping methods read its bounds on every
        /// call, so it must be set before any drag or pan.
        /// </summary>
        public pellaNo.Rendering.gtFlashScene sceneBackground = null;
        /// <summary>
        /// Locking an axis removes drag and momentum on it and skips clamping on it; a locked x
        /// also makes marker centering return zero.
        /// </summary>
        public bool constrainX = false;
        public bool constrainY = false;

        /// <summary>
        /// Applied by AttachToScene; SetAlignment overwrites it, so the last alignment chosen is
        /// reused on the next attach.
        /// </summary>
        public Alignments startingAlignment = Alignments.MIDDLE_CENTER;

        /// <summary>
        /// Distance before a touch should be considered a drag instead of a click.
        /// Acquired empirically on a Nexus 5 (xhdpi).
        /// </summary>
        public int DragThreshold = 10;

        /// <summary>
        /// Caches the component after the first successful lookup; while none is found the lookup
        /// repeats on each access and null is returned.
        /// </summary>
        public Camera CameraObj
        {
            get
            {
                if (cameraObj == null)
                {
                    cameraObj = GetComponent<Camera>();
                }
                return cameraObj;
            }
        }
        
        public bool IsLocked
        {
          get { return isLocked; }
          set { isLocked = value; }
        }

        /// <summary>
        /// Order matters: the bounds are read and the camera sized before SetAlignment, because
        /// alignment offsets by the view's half-size. A null scene leaves the previous scene in
        /// place. A scene without data is still stored, but the camera is not resized or aligned.
        /// </summary>
        public void AttachToScene(pellaNo.Rendering.gtFlashScene scene)
        {
            if (!scene)
            {
                gtLogger.LogWarning("objects", "Scene is null!");
                return;
            }

            sceneBackground = scene;
            sceneData = sceneBackground.GetSceneData();

            if (sceneData == null)
            {
                gtLogger.LogWarning("objects", "SceneCamera's FlashScene has no sceneData!");
                return;
            }

            // The cast drops any fractional part of the scene's frame rate.
            Application.targetFrameRate = (int) sceneData.fps;

            cameraMovementBounds = sceneBackground.GetBounds();
            CameraObj.backgroundColor = sceneData.backColour;
            CalculateCameraSize();

            SetAlignment( startingAlignment );
        }

        public void SetAlignment( Alignments alignment )
        {
            // Sizes come from Camera.main, so the placement matches this camera only when it is
            // the main camera or the same size. Example: orthographicSize 540 and aspect 16:9 give
            // height 1080 and width 1920. With bounds min.x 0 and max.y 2000, UPPER_LEFT puts the
            // camera at (960, 1460).
            float height = 2f * UnityEngine.Camera.main.orthographicSize;
            float width = height * UnityEngine.Camera.main.aspect;
            startingAlignment = alignment;

            // z is kept in every case. The result is not clamped, so a view larger than the bounds
            // extends past them.
            switch ( alignment )
            {
                case Alignments.UPPER_LEFT:
                    transform.position = new Vector3( cameraMovementBounds.min.x + width / 2, cameraMovementBounds.max.y - height / 2, transform.position.z );
                    break;
                case Alignments.MIDDLE_LEFT:
                    transform.position = new Vector3( cameraMovementBounds.min.x + width / 2, cameraMovementBounds.center.y, transform.position.z );
                    break;
                case Alignments.LOWER_LEFT:
                    transform.position = new Vector3( cameraMovementBounds.min.x + width / 2, cameraMovementBounds.min.y + height / 2, transform.position.z );
                    break;
                case Alignments.UPPER_CENTER:
                    transform.position = new Vector3( cameraMovementBounds.center.x, cameraMovementBounds.max.y - height / 2, transform.position.z );
                    break;
                case Alignments.MIDDLE_CENTER:
                    transform.position = new Vector3( cameraMovementBounds.center.x, cameraMovementBounds.center.y, transform.position.z );
                    break;
                case Alignments.LOWER_CENTER:
                    transform.position = new Vector3( cameraMovementBounds.center.x, cameraMovementBounds.min.y + height / 2, transform.position.z );
                    break;
                case Alignments.UPPER_RIGHT:
                    transform.position = new Vector3( cameraMovementBounds.max.x - width / 2, cameraMovementBounds.max.y - height / 2, transform.position.z );
                    break;
                case Alignments.MIDDLE_RIGHT:
                    transform.position = new Vector3( cameraMovementBounds.max.x - width / 2, cameraMovementBounds.center.y, transform.position.z);
                    break;
                case Alignments.LOWER_RIGHT:
                    transform.position = new Vector3( cameraMovementBounds.max.x - width / 2, cameraMovementBounds.min.y + height / 2, transform.position.z );
                    break;
            }
        }

        /// <summary>
        /// Calculates flashscene that has parallax and the button that we have attached an event
        /// on to as child objects. (gtButtons are child buttons). For example:
        ///
        /// SceneBackground (Marker located here)
        ///     \--- SceneForeground
        ///         |--- God Illustration Clip Mask
        ///         |        \--- God Illustration Sprites
        ///         |--- Altar Art Clip Mask
        ///         |        \--- God Illustration Clip Mask
        ///         |                    \-- Altar Art Clip Sprites
        ///         \--- JJGod Button ( Touch collider and
        ///                \            event for squashing)
        ///                 \--- God God Button
        ///                              \--- God Button Animation
        ///
        /// We are calculating the positions of
        ///
        ///               SceneBackground (Marker located here)
        ///                          /      \
        ///       sceneBackground.position  childButton.position
        ///      (to figure out camera scroll)
        /// </summary>
        /// <returns>The parallaxed marker position.</returns>
        /// <param name="targetMarker">Target marker.</param>
        /// <param name="flashScene">Flash scene that has marker.</param>
        /// <param name="childTransform">Optional search for a child object inside of the 
        /// flashScene's layout to find a point that needs to be centered. If nothing is specified
        /// it will return find the position of the targetMarker.
        /// </param>
        public Vector3 GetParallaxedMarkerPosition(gtMarker targetMarker, pellaNo.Rendering.gtFlashScene flashScene, Transform childTransform = null)
        {
            // A missing marker returns the current camera position and a missing scene returns the
            // marker's own position, so callers still get a point.
            if (targetMarker == null)
            {
                gtLogger.LogWarning("camera","No target marker provided for parallax position calculation");
                return transform.position;
            }

            if (flashScene == null)
            {
                gtLogger.LogWarning("camera", "No flash scene provided for parallax position calculation");
                return targetMarker.transform.position;
            }

            // Offset from the marker's origin to the child; only its x is added to the result, so
            // the child rather than the marker gets centered. A child outside the marker is warned
            // about but still used.
            Vector3 deltaMarkerCenter = Vector3.zero;

            if (childTransform != null)
            {
                if (targetMarker.IsGameObjectInMarker(childTransform.gameObject) == false)
                {
                    gtLogger.LogWarning("camera", "Attempting to find position of a child of marker that doesn't exist");
                }

                deltaMarkerCenter = childTransform.position - targetMarker.transform.position;
            }

            // With x locked there is no horizontal scroll to solve for. CenterOnMarker returns
            // early in the same case, and PanCameraToAndZoom treats zero as no adjustment.
            if (constrainX)
            {
                return Vector3.zero;
            }

            // Camera y captured before solving, restored at the end when constrainY is set.
            float y = transform.position.y;

            // Linear search of the scene's current sprite transforms for the marker's sprite id.
            // The first match decides the result; no match returns zero.
            for (int i = 0; i < flashScene.GetSceneData().numSprites; i++)
            {
                SceneFrame trans = flashScene.GetSceneData().GetCurrentTransforms()[i];
                if (targetMarker.spriteID == trans.spriteId)
                {

                    // first get the transform of the target marker in the scene and apply the sceneCamera offset to it
                    Matrix2x3 yAdjust = Matrix2x3.inverseY;
                    Matrix2x3 finalMtrx = Matrix2x3.zero;
                    // Combines the y-inversion matrix with the sprite's transform scaled by the
                    // scene scale, giving the sprite's placement before parallax.
                    Matrix2x3.Matrix2x3Multiply(ref finalMtrx, yAdjust, trans.transform * flashScene.FlashSceneScale);

                    // Initialize the loop to find the correct x position
                    float snapX = 0f;
                    // Candidate camera position: it starts at the scene's x and the camera's
                    // current y and z.
                    Vector3 deltaPos = new Vector3(flashScene.transform.position.x, transform.position.y, transform.position.z);
                    int loopCount = 0;

                    bool toggle = true;
                    // Fixed-point search: the sprite's x depends on the camera x through parallax.
                    // Each pass places the sprite for the current guess and moves the guess to
                    // where it landed. The loop stops once the two are under one unit apart, or
                    // after 5000 moves.
                    do
                    {
                        Vector2 clickPos = Vector2.zero;
                        Matrix2x3 temp = new Matrix2x3(finalMtrx);
                        float maxScreenWidth = gtScreen.Use2xAssets() ? gtScreen.Get2xMax().x : gtScreen.Get1xMax().x;
                        // Parallax shift = parallax × (scene x − guess x + visible width − scaled
                        // scene width), where visible width is the screen width capped at the 1x
                        // or 2x maximum. With parallax 0 the shift is constant, so the loop ends
                        // after a single move.
                        temp.Cw.x = temp.Cw.x + trans.parallax * (flashScene.transform.position.x - deltaPos.x + (Mathf.Min(Screen.width, maxScreenWidth)) - flashScene.GetSceneData().GetWidth(flashScene.FlashSceneScale));

                        // A non-identity flip transform is applied on top, so mirrored scenes
                        // resolve the same way.
                        if (flashScene.GetFlipTransform() != Matrix2x3.identity) {
                            Matrix2x3.Matrix2x3Multiply(ref temp, flashScene.GetFlipTransform(), temp);
                        }

                        // Transforming the origin gives the sprite's translated position. Removing
                        // the game-object offset and adding the child offset gives the camera x
                        // that centers it.
                        Matrix2x3.Vector2Multiply(ref clickPos, temp, Vector2.zero);
                        snapX = clickPos.x - flashScene.GetGameObjectOffset().x + deltaMarkerCenter.x;

                        // Both branches set deltaPos.x to snapX. Example: guess 100 and snapX 130
                        // give a new guess of 130, and the next pass recomputes the shift for 130.
                        if (Mathf.Abs(snapX - deltaPos.x) >= 1.0f)
                        {
                            if (snapX < deltaPos.x)
                            {
                                deltaPos.x -= Mathf.Abs(snapX - deltaPos.x);
                            }
                            else if (snapX > deltaPos.x)
                            {
                                deltaPos.x += Mathf.Abs(snapX - deltaPos.x);
                            }

                            loopCount++;
                        }
                        else
                        {
                            toggle = false;
                        }
                    } while (toggle && loopCount < 5000);

                    // Hitting the cap means the search did not settle; the last guess is still
                    // clamped and returned.
                    if (loopCount >= 5000)
                        gtLogger.LogError("objects", "Tried 5000 times to position camera on marker!");

                    // Clamping happens before y is restored, so with constrainY set the returned y
                    // is the unclamped camera y.
                    KeepInBounds(ref deltaPos);

                    if (constrainY == true)
                        deltaPos = new Vector3(deltaPos.x, y, deltaPos.z);
                    
                    return deltaPos;
                }
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Centers the camera. This will work even if the markerTarget transform
        /// is on a mask and the mask has been scrolled left and right.
        /// </summary>
        /// <param name="targetMarker">Target marker.</param>
        /// <param name="flashScene">Flash scene.</param>
        public void CenterOnMarker(gtMarker targetMarker, pellaNo.Rendering.gtFlashScene flashScene)
        {
            // Moves the camera instantly, without animation and without any child offset.
            if (constrainX)
                return;

            transform.position = GetParallaxedMarkerPosition(targetMarker, flashScene);
        }

        /// <summary>
        /// Cancels the currently occurring camera pan.
        /// </summary>
        public void CancelPanning()
        {
            // The dropped callback never runs. isZooming is not cleared here.
            isPanning = false;
            panCallback = null;
        }

        /// <summary>
        /// Pans the Camera to panTarget over an INTERVAL in seconds. Once it is done calls the panCallback.
        /// </summary>
        /// <param name="panTarget">Pan target.</param>
        /// <param name="panTime">Pan time.</param>
        /// <param name="panCallback">Pan callback.</param>
        public void PanCameraTo(Vector3 panTarget, float panTime, panFinishedCb panCallback = null)
        {
            // Targets within 5 units are not animated. With a callback, the camera snaps to the
            // target and the callback runs at once; without one, the call does nothing. Example:
            // camera at (0,0) and target (3,4) are exactly 5 apart, so the camera snaps.
            if ((panTarget != transform.position) && Vector3.Distance(transform.position, panTarget) > 5.0f) 
            {
                // Replaces any running pan and its callback; timing restarts from zero.
                isPanning = true;
                panStart = transform.position;
                panT = 0;
                this.panTime = panTime;
                this.panTarget = panTarget;
                this.panCallback = panCallback;
            }
            else if (panCallback != null)
            {
                transform.position = panTarget;
                panCallback();
            }
        }

        public void PanCameraToAndZoom(gtMarker marker, Vector3 panTarget, float zoomTarget, float panTime, panFinishedCb panCallback = null)
        {
            // If no scene data is loaded yet, Start runs here to attach sceneBackground first.
            if (sceneData == null)
                Start();

            // Unlike PanCameraTo, this always animates, with no minimum distance, and zoom starts
            // from the current value.
            isPanning = true;
            isZooming = true;
            panStart = transform.position;
            zoomStart = zoomValue;
            panT = 0;

            Vector3 markerPosition = marker.transform.position;
            Vector3 parallaxPosition = GetParallaxedMarkerPosition(marker, sceneBackground);

            // Shifts the target x by the gap between the marker's raw x and its parallaxed camera
            // x. Example: marker x 400 and parallaxed x 350 lower the target x by 50. A zero
            // result leaves the target unchanged.
            if (parallaxPosition != Vector3.zero)
                panTarget.x -= markerPosition.x - parallaxPosition.x;

            this.panTime = panTime;
            this.panTarget = panTarget;
            this.zoomTarget = zoomTarget;
            this.panCallback = panCallback;

        }

        public void SetZoom(float zoom)
        {
            // Visible only after CalculateCameraSize next runs: each frame while zooming or in the
            // editor, otherwise on the next attach.
            zoomValue = zoom;
        }
        
        public void IncrementZoom(float zoom)
        {
            // Clamped to 0..maxZoom. Example: at 140, adding 20 gives 160, which is cut to 150.
            zoomValue += zoom;
            if (zoomValue<0) zoomValue = 0;
            if (zoomValue>maxZoom) zoomValue = maxZoom;
        }

        public float GetZoom()
        {
            return zoomValue;
        }

        public void UpdateCamera()
        {
        }

        public void ResetCameraSettings()
        {
        }

        // Use this for initialization
        public virtual void Start()
        {
            // Without a scene manager nothing is attached, so the camera keeps its default size
            // and position.
            if ( gtGameManager.Instance.GetGtComponent<gtSceneManager>() == null )
            {
                return;
            }

            // Warns only when no scene is assigned, the loaded level is not the manager's load
            // scene, and the current location has a main scene.
            if ( !sceneBackground && 
                Application.loadedLevelName != gtGameManager.Instance.GetGtComponent<gtSceneManager>().GetLoadScene() &&
                gtLocation.CurrentLocation && 
                gtLocation.CurrentLocation.mainScene )
            {
                gtLogger.LogWarning("objects", "Attach a FlashScene to " + gameObject.name);
            }

            if (sceneBackground != null)
                AttachToScene(sceneBackground);
        }

        public virtual void Update()
        {
            // Outside the editor, the size is recomputed only during zooming pans.
            if ( isZooming || Application.isEditor )
            {
                CalculateCameraSize();
            }

            // A missing scene or any nonzero zoom is treated like a UI touch, so dragging works
            // only at zero zoom with a scene attached.
            bool uiHasTouch = !sceneBackground || zoomValue != 0 || UIHasTouch();

            Object exclusiveUI = null;
            if (gtStaticComponent<gtUIManager>.Exists()) {
                exclusiveUI = gtStaticComponent<gtUIManager>.Instance.GetExclusiveTouchCanvas();
            }
                
            // Drag input needs touches allowed, no exclusive touch canvas, no pan, no UI under the
            // pointer and no lock. Otherwise, when no pan runs, the last branch resets the drag
            // origin and stops momentum.
            if (gtUIManager.AllowTouches && exclusiveUI == null && !isPanning && !uiHasTouch && !IsLocked)
            {
                // Desireable dragging methods we can use
                if ( Application.platform != RuntimePlatform.IPhonePlayer &&
                     Application.platform != RuntimePlatform.Android &&
                     Application.platform != RuntimePlatform.BlackBerryPlayer &&
                     Application.platform != RuntimePlatform.WP8Player )
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        StartDrag(Input.mousePosition);
                        return;
                    }
                    if (Input.GetMouseButton(0))
                    {
                        Drag(Input.mousePosition);
                        return;
                    }
                    if (Input.GetMouseButtonUp(0))
                    {
                        EndDrag(Input.mousePosition);
                        return;
                    }
                }
                else if ( Input.touchCount > 0 )
                {
                    var touch = Input.GetTouch( 0 );
                    if ( touch.phase == TouchPhase.Began )
                    {
                        StartDrag( touch.position );
                    }
                    else if ( touch.phase == TouchPhase.Moved )
                    {
                        Drag( touch.position );
                    }
                    else if ( touch.phase == TouchPhase.Ended )
                    {
                        EndDrag( touch.position );
                    }
                    return;
                }

                // Keep moving if we have velocity
                if ( velocity != Vector3.zero )
                {
                    // The step shrinks by deltaTime × 4 of its length each frame, about 6.7% at 60
                    // fps. Clamping writes back into velocity, so an axis that hits an edge drops
                    // to zero and stays there.
                    velocity = Vector3.Slerp( velocity, Vector3.zero, Time.deltaTime * 4 );
                    KeepInBoundsMovement( ref velocity );
                    transform.position += velocity;
                }
            }
            else if (isPanning)
            {
                // Pan Camera to target at specified panTime
                Vector3 targPos;

                // Eased progress panT/panTime runs from 0 to 1, and the frame after it reaches the
                // end snaps exactly to the target. A panTime of zero or less skips interpolation
                // and finishes on the first frame.
                if (panT < panTime)
                {
                    panT += Time.deltaTime;
                    float lerpValue = pellaNo.Utilities.gtMath.EaseInEaseOut (panT / panTime);
                    targPos = Vector3.Lerp(panStart, panTarget, lerpValue);

                    if (isZooming)
                    {
                        // Zoom uses the same eased progress, so pan and zoom end together.
                        lerpValue = pellaNo.Utilities.gtMath.EaseInEaseOut (panT / panTime);
                        zoomValue = Mathf.Lerp(zoomStart, zoomTarget, lerpValue);
                    }
                }
                else
                {
                    isPanning = false;
                    targPos = panTarget;
                    // Zoom ends exactly on target for zooming pans; pans that only panned keep
                    // the current zoom.
                    if (isZooming)
                        zoomValue = zoomTarget;
                    isZooming = false;
                    // Resetting the drag origin and momentum keeps a press held through the pan
                    // from jumping the camera when input resumes.
                    touchStart = CameraObj.ScreenToWorldPoint(Input.mousePosition);
                    velocity = Vector3.zero;

                    if ( panCallback != null )
                    { 
                        // The callback is cleared before it runs, so a callback that starts a
                        // new pan keeps that pan's own callback.
                        panFinishedCb finishedCallback = panCallback;
                        panCallback = null;
                        finishedCallback();
                    }
                }

                // Every pan frame, including the last, is clamped, so a target outside the bounds
                // stops at the edge.
                KeepInBounds( ref targPos );
                transform.position = targPos;
            }
            else
            {
                // Keeping touchStart on the pointer while input is blocked lets a later drag
                // measure from the current point.
                touchStart = CameraObj.ScreenToWorldPoint(Input.mousePosition);
                velocity = Vector3.zero;
            }

            transform.position = new Vector3( transform.position.x, transform.position.y, transform.position.z );
        }

        /// <summary>
        /// Determines if a UI element has currenty been touched
        /// </summary>
        protected bool UIHasTouch()
        {
            // Do not treat UI tap as level tap if there is no current UI RenderMode
            if (EventSystem.current == null)
            {
                return false;
            }

            // Uses the mouse on non-mobile platforms and the first touch on mobile. On mobile with
            // no touch, it reports no UI hit.
            Vector2 position;
            if ( Application.platform != RuntimePlatform.IPhonePlayer &&
                Application.platform != RuntimePlatform.Android &&
                Application.platform != RuntimePlatform.BlackBerryPlayer &&
                Application.platform != RuntimePlatform.WP8Player )
            {
                position = Input.mousePosition;

                currentPointer.position = position;
            }
            else if ( Input.touchCount > 0 )
            {
                position = Input.GetTouch( 0 ).position;

                currentPointer.position = position;
            }
            else
            {
                return false;
            }

            // Only hits from exactly a GraphicRaycaster, not a subclass, on a gtCanvas whose
            // render mode is not world space count as UI. World-space canvases and other
            // raycasters let drags through.
            results.Clear();
            EventSystem.current.RaycastAll( currentPointer, results );

            // Only check the UI element is we have results from the emulated graphics module
            for ( int i = 0; i < results.Count; i++ )
            {
                if ( results[i].module.GetType() == typeof( GraphicRaycaster ) )
                {
                    pellaNo.UI.gtCanvas currentCanvas = results[i].module.GetComponent<pellaNo.UI.gtCanvas>();
                    if ( currentCanvas && currentCanvas.RenderMode != RenderMode.WorldSpace )
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Calcualte the Camera size based on game screen parameters.
        /// - Matches FlashScene's canvas size when 1 - 1
        /// - Matches the device when balanced between both res
        /// - Matches device when 2 - 2
        /// </summary>
        protected void CalculateCameraSize()
        {
            // orthographicSize is half the visible height minus zoom, so a higher zoom shows less.
            // Example: a virtual height of 1536 at zoom 100 gives 668.
            if (gtScreen.GetScreenScale() == gtScreen.ScreenScales.InBetween ||
                gtScreen.GetScreenScale() == gtScreen.ScreenScales.Above2x
                )
            {
                CameraObj.orthographicSize = gtScreen.GetVirtualScreenSize().y / 2 - zoomValue;
            }
            else if (gtScreen.GetScreenScale() == gtScreen.ScreenScales.OneX)
            {
                // Prevent dragging and scaffolding bleeding on to other screens
                CameraObj.orthographicSize = Mathf.Max(540, gtScreen.Get1xMin().y / 2) - zoomValue; 
            }
            else
            {
                // Uses the device height, so at zoom 0 one world unit spans one pixel.
                CameraObj.orthographicSize = Screen.height / 2f - zoomValue;
            }
        }

        // Methods for manual UI control

        // Start the drag
        void StartDrag(Vector3 position)
        {
            // Save the original touch location
            touchStart = CameraObj.ScreenToWorldPoint(position);
            // Cleared so that later moves must pass DragThreshold before the camera follows.
            velocity = Vector3.zero;
            isDragging = false;

        }
        // Drag the camera while the button is held
        void Drag(Vector3 position)
        {
            // Measure the distance between the touches
            Vector3 movement = touchStart - CameraObj.ScreenToWorldPoint(position);
            if ( isDragging )
            {
                KeepInBoundsMovement( ref movement );
                transform.position += movement;
                velocity = movement;
            }
            else if ( ExceedsDragThreshold( movement ) )
            {
                // Re-anchoring at the threshold keeps the threshold distance from being applied as
                // a jump.
                isDragging = true;
                touchStart = CameraObj.ScreenToWorldPoint( position );
            }
        }
        // Drop the drag and set the camera velocity
        void EndDrag(Vector3 position)
        {
            // Taps that never passed the threshold end without moving the camera or setting
            // momentum.
            if ( !isDragging )
            {
                return;
            }

            Vector3 movement = touchStart - CameraObj.ScreenToWorldPoint(position);
            KeepInBoundsMovement( ref movement );
            transform.position += movement;
            // Only overwrite our velocity if it is faster
            if ( movement.magnitude > velocity.magnitude )
            {
                velocity = movement;
            }
        }


        /// <summary>
        /// Keeps the movement inside of the bounds.
        /// </summary>
        /// <param name="movement">Movement.</param>
        void KeepInBoundsMovement(ref Vector3 movement) {

            // Clamps a step so the view's edges stay in bounds. An axis is frozen when constrained
            // or when the view is at least as large as the bounds. Example: bounds x 0..3000,
            // width 1920, camera x 2000 and step +100 give a right edge of 3060, so the step
            // becomes 3000 − 2960 = 40.
            cameraMovementBounds = sceneBackground.GetBounds();

            float height = 2f * CameraObj.orthographicSize;
            float width = height * CameraObj.aspect;

            if ( constrainX || width >= cameraMovementBounds.size.x) {
                movement.x = 0;
            } else if (transform.position.x + width / 2f + movement.x > cameraMovementBounds.max.x) {
                movement.x = cameraMovementBounds.max.x - (transform.position.x + width / 2f);
            } else if (transform.position.x - width / 2f + movement.x < cameraMovementBounds.min.x) {
                movement.x = cameraMovementBounds.min.x - (transform.position.x - width / 2f);
            }

            if ( constrainY || height >= cameraMovementBounds.size.y) {
                movement.y = 0;
            } else if (transform.position.y + height / 2f + movement.y > cameraMovementBounds.max.y) {
                movement.y = cameraMovementBounds.max.y - (transform.position.y + height / 2f);
            } else if (transform.position.y - height / 2f + movement.y < cameraMovementBounds.min.y) {
                movement.y = cameraMovementBounds.min.y - (transform.position.y - height / 2f);
            }
          
            // Fires after clamping, even when the step has become zero.
            OnMoveCamera(movement);
        }


        /// <summary>
        /// Keeps our point in bounds.
        /// </summary>
        /// <param name="pos">Pos.</param>
        void KeepInBounds( ref Vector3 pos)
        {

            // Clamps a position, not a step, and raises no event. Unlike KeepInBoundsMovement, it
            // does not freeze an axis when the view is larger than the bounds, so the max check
            // wins. Example: bounds x 0..1000, half-width 960 and x 500 give x 40.
            cameraMovementBounds = sceneBackground.GetBounds();

            float height = 2f * CameraObj.orthographicSize;
            float width = height * CameraObj.aspect;

            height /= 2;
            width /= 2;

            if (!constrainX)
            {
                if (pos.x + width > cameraMovementBounds.max.x)
                {
                    pos.x = cameraMovementBounds.max.x - width;
                }
                else if (pos.x - width < cameraMovementBounds.min.x)
                {
                    pos.x = cameraMovementBounds.min.x + width;
                }
            }

            if (!constrainY)
            {
                if (pos.y + height > cameraMovementBounds.max.y)
                {
                    pos.y = cameraMovementBounds.max.y - height;
                }
                else if (pos.y - height < cameraMovementBounds.min.y)
                {
                    pos.y = cameraMovementBounds.min.y + height;
                }
            }
        }

        bool ExceedsDragThreshold(Vector3 movement)
        {
            // Each unconstrained axis is tested alone, in world units. A move of (7,7) with
            // threshold 10 does not count, though its length is about 9.9.
            return (!constrainX && (Mathf.Abs(movement.x) >= DragThreshold)) ||
                (!constrainY && (Mathf.Abs(movement.y) >= DragThreshold));
        }
    }
}
