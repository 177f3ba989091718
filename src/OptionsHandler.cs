/*
 * Fans a list of option GameObjects out above the fromTrans anchor, each tweening from the anchor
 * to its own slot, and collapses them when a press lands outside every OptionsHandler or the
 * canvas closes. New lists wait in pendingOptionObjs until the canvas's start-open hook shows them
 * as currentOptionObjs. HideCurrentOptions tweens them back, and FinishClose destroys them and
 * then answers a held canvas close, shows the next pending list, or closes the canvas. Slot
 * targets are placeholder RectTransforms created on demand and reused by index.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using pellaNo.UI;
using System.Collections.Generic;

public class OptionsHandler : MonoBehaviour
{
    public delegate void OnCloseAllCallback(GameObject[] closedObjects);
    public delegate void OnCloseSingleCallback(GameObject closedObject);

    /// <summary>
    /// Close callback given to OpenOptions; ShowPendingOptions moves it into closedAllCallback,
    /// which HideCurrentOptions fires once with the shown options and then clears.
    /// </summary>
    private OnCloseAllCallback pendingOnClose = null;
    private OnCloseAllCallback closedAllCallback = null;
    private bool initialized = false;
    public enum State
    {
        Opened = 0,
        Opening,
        Closed,
        Closing,
    }
    private State currentState = State.Closed;
    [SerializeField] private gtCanvas canvas;
    [SerializeField] private RectTransform fromTrans;
    [SerializeField] private int offsetFromTrans = 0;
    [SerializeField] private int spacing = 10;
    private List<RectTransform> toTransforms = null;
    /// <summary>
    /// Options shown or animating; null means nothing is shown, which Update, HideCurrentOptions
    /// and OnCanvasStartClose all test.
    /// </summary>
    private List<GameObject> currentOptionObjs = null;
    private List<GameObject> pendingOptionObjs = null;
    /// <summary>
    /// Held canvas close callback, answered by FinishClose once the collapse ends so the canvas
    /// waits for the options.
    /// </summary>
    private gtCanvas.OnFinishCloseCallback closeCallback = null;

    #region Properties
    public State CurrentState
    {
        get { return currentState; }
    }
    #endregion

    #region Monobehaviours
    void Awake()
    {
        toTransforms = new List<RectTransform>();

        canvas.OnStartOpen = OnCanvasStartOpen;
        canvas.OnStartClose = OnCanvasStartClose;
    }

    void Update()
    {
        if (currentOptionObjs != null)
        {
            // Zero stands for no new press this frame; a mouse press wins over the first touch,
            // and touches count only in their Began phase.
            Vector2 checkPos = Vector2.zero;
            if (Input.GetMouseButtonDown(0))
            {
                checkPos = Input.mousePosition;
            }
            else if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                    checkPos = Input.GetTouch(0).position;
                }
            }
            if (checkPos != Vector2.zero)
            {
                // if the tutorial is done or the camera isn't locked
                if (GameManager.Instance.IsTutorialDone || 
                    Camera.main.GetComponent<SceneCamera>() && !Camera.main.GetComponent<SceneCamera>().IsLocked)
                {
                    PointerEventData ped = new PointerEventData(EventSystem.current);
                    ped.position = checkPos;
                    List< RaycastResult > results = new List< RaycastResult>();
                    gameObject.GetComponent<UnityEngine.UI.GraphicRaycaster>().Raycast(ped, results);
                    // A press on nothing, or on an object with no OptionsHandler on itself or any
                    // ancestor, dismisses the options; only the first raycast hit is checked.
                    if (results.Count == 0 ||
                        !FindOptionHandler(results[0].gameObject))
                    {
                        HideCurrentOptions();
                    }
                }
            }
        }
    }

    #endregion

    #region Public Functions
    /// <summary>
    /// Every given object is reparented here at unit scale on the anchor before the state decides
    /// its fate: destroyed while Opening; made pending while Opened (the current set is hidden and
    /// FinishClose shows it), while Closing (it waits for FinishClose), or while Closed (the canvas
    /// is opened and its start-open hook shows it). setOnClose is stored in every case.
    /// </summary>
    public void OpenOptions(List<GameObject> optionObjs, OnCloseAllCallback setOnClose = null)
    {
        Initialize();

        pendingOnClose = setOnClose;
        for (int i = 0; i < optionObjs.Count; ++i)
        {
            optionObjs[i].transform.SetParent(transform);
            optionObjs[i].transform.localScale = Vector3.one;
            optionObjs[i].transform.position = fromTrans.position;
        }
        // Only one list can wait: an older pending list is destroyed before the new one replaces
        // it.
        if (pendingOptionObjs != null)
        {
            DestroyAll(pendingOptionObjs);
        }
        switch(currentState)
        {
            case State.Opening:
                DestroyAll(optionObjs);
                break;
            case State.Opened:
                pendingOptionObjs = optionObjs;
                HideCurrentOptions();
                break;
            case State.Closing:
                pendingOptionObjs = optionObjs;
                break;
            case State.Closed:
                pendingOptionObjs = optionObjs;
                canvas.Open();
                break;
        }

    }

    /// <summary>
    /// Works only on an Opened set; in any other state only a warning is logged. The new option
    /// goes to slot Count-1 after adding, e.g. with two options shown it takes slot 2, one past the
    /// farthest existing slot.
    /// </summary>
    public void OpenOption(GameObject option)
    {
        switch (currentState)
        {
            case State.Opened:
                Initialize();

                option.transform.SetParent(transform);
                option.transform.localScale = Vector3.one;
                option.transform.position = fromTrans.position;
                currentOptionObjs.Add(option);

                AnimateOption(option, currentOptionObjs.Count - 1, true);
                break;

            default:
                gtLogger.LogWarning("game", "Don't add single options to a closed handler. Use OpenOptions() instead.");
                break;

        }
    }

    public void CloseOptions()
    {
        canvas.Close();
    }

    public void HideCurrentOptions()
    {
        if (currentOptionObjs == null)
        {
            return;
        }
        // An empty set has no tween to finish, so FinishClose runs directly to keep the close
        // sequence moving.
        if (currentOptionObjs.Count == 0)
        {
            FinishClose(null);
            return;
        }

        if (closedAllCallback != null)
        {
            closedAllCallback(currentOptionObjs.ToArray());
            closedAllCallback = null;
        }

        currentState = State.Closing;
        // Slots run in reverse list order: with three options, element 0 uses slot 2, element 1
        // slot 1, element 2 slot 0.
        int index = currentOptionObjs.Count - 1;
        for (int i = 0; i < currentOptionObjs.Count; ++i)
        {
            TweenerAnimationCurve.TweenDelegate callback = null;
            // Only element 0's tween reports FinishClose, so the finish step runs once per
            // collapse.
            if (i == 0)
            {
                callback = FinishClose;
            }
            AnimateOption(currentOptionObjs[i], index, false, callback);
            --index;
            // Without a tween component AnimateOption calls the callback at once; FinishClose then
            // sets currentOptionObjs to null inside this loop, so iteration must stop.
            if (currentOptionObjs == null)
            {
                return;
            }
        }
    }

    /// <summary>
    /// Needs a shown set, since currentOptionObjs is used directly. closeSingleCallback runs before
    /// removal and destruction, so it still sees the object alive.
    /// </summary>
    public void CloseOption(GameObject option, bool destroyObject = true, OnCloseSingleCallback closeSingleCallback = null, OnCloseAllCallback repositionCB = null)
    {
        if (closeSingleCallback != null)
        {
            closeSingleCallback(option);
            closeSingleCallback = null;
        }

        currentOptionObjs.Remove(option);
        if (destroyObject)
        {
            Destroy(option);
        }
        RepositionDisplayedOptions(repositionCB);
    }
    #endregion

    #region Private Functions
    private void Initialize()
    {
        if (!initialized)
        {
            initialized = true;
            toTransforms = new List<RectTransform>();

            canvas.OnStartOpen = OnCanvasStartOpen;
            canvas.OnStartClose = OnCanvasStartClose;
        }
    }

    #region Callbacks
    private void OnCanvasStartOpen()
    {
        ShowPendingOptions();
    }

    /// <summary>
    /// With options shown, the canvas's callback is held and answered by FinishClose after the
    /// collapse; with none shown it is answered immediately.
    /// </summary>
    private void OnCanvasStartClose(gtCanvas.OnFinishCloseCallback closeCallback)
    {

        if (currentOptionObjs != null)
        {
            this.closeCallback = closeCallback;
            HideCurrentOptions();
        }
        else
        {
            closeCallback(false, true);
        }
    }
    #endregion

    private void ShowPendingOptions()
    {
        if (pendingOnClose != null)
        {
            closedAllCallback = pendingOnClose;
            pendingOnClose = null;
        }
        currentState = State.Opening;
        int index = pendingOptionObjs.Count - 1;
        for (int i = 0; i < pendingOptionObjs.Count; ++i)
        {
            TweenerAnimationCurve.TweenDelegate callback = null;
            if (i == 0)
            {
                callback = FinishOpen;
            }
            AnimateOption(pendingOptionObjs[i], index, true, callback);
            --index;
        }
        currentOptionObjs = pendingOptionObjs;
        pendingOptionObjs = null;
    }

    private void AnimateOption(GameObject obj, int index, bool animIn, TweenerAnimationCurve.TweenDelegate finishCallback = null)
    {
        RectTransform rt = obj.GetComponent<RectTransform>();

        // Slot distance above the anchor: offset 0, spacing 10, height 50 and index 2 give 0 + 3 *
        // 60 = 180, then scaled by the screen factor, e.g. 2 gives 360; each int cast truncates.
        int distance = offsetFromTrans + (index + 1) * (spacing + (int)rt.rect.height);
        distance = (int)((float)distance * gtScreen.ScreenScaleFactor(true));
        Vector3 toPos = new Vector3(fromTrans.position.x, fromTrans.position.y + distance);

        TweenPositionTransforms tween = TweenerAnimationCurve.FindTweenerAnimationCurveById(animIn ? "open" : "close", obj) as TweenPositionTransforms;
        if (tween != null)
        {
            RectTransform toTrans = GetTrans(index);
            toTrans.position = toPos;

            if (animIn)
            {
                tween.FromTrans = fromTrans;
                tween.ToTrans = toTrans;
            }
            else
            {
                tween.FromTrans = toTrans;
                tween.ToTrans = fromTrans;
            }

            tween.onFinished = finishCallback;
            tween.Play();
        }
        else
        {
            // With no matching tween the object snaps to its end position and the finish callback
            // runs synchronously with null.
            gtLogger.LogWarning("gui", "OptionsHandler was told to open a list of options but the GameObjects did not have a TweenPositionTransforms on them!");
            rt.position = animIn ? toPos : fromTrans.position;
            if (finishCallback != null)
            {
                finishCallback(null);
            }
        }
    }

    #region Callbacks
    private void FinishOpen(TweenerAnimationCurve tweener)
    {
        currentState = State.Opened;
    }

    private void FinishClose(TweenerAnimationCurve tweener)
    {
        currentState = State.Closed;
        DestroyAll(currentOptionObjs);
        currentOptionObjs = null;

        // A held canvas close takes priority: any pending list is destroyed instead of shown, and
        // the canvas is told to go on.
        if (closeCallback != null)
        {
            if (pendingOptionObjs != null)
            {
                DestroyAll(pendingOptionObjs);
            }
            closeCallback(false, true);
            closeCallback = null;
        }
        else if (pendingOptionObjs != null)
        {
            ShowPendingOptions();
        }
        else
        {
            // Nothing left to show; closing the canvas re-enters OnCanvasStartClose, which now
            // finds currentOptionObjs null and answers the canvas at once.
            CloseOptions();
        }
    }
    #endregion

    /// <summary>
    /// Walks from the hit object up through its parents, true at the first one carrying any
    /// OptionsHandler.
    /// </summary>
    private bool FindOptionHandler(GameObject obj)
    {
        if (obj.GetComponent<OptionsHandler>())
        {
            return true;
        }
        if (obj.transform.parent != null)
        {
            return FindOptionHandler(obj.transform.parent.gameObject);
        }
        return false;
    }

    /// <summary>
    /// Grows the list until the index exists, e.g. slot 3 with one placeholder creates three more,
    /// all parented here and kept for reuse.
    /// </summary>
    private RectTransform GetTrans(int index)
    {
        while (index >= toTransforms.Count)
        {
            GameObject toTransObj = new GameObject("toTrans");
            RectTransform toTrans = toTransObj.AddComponent<RectTransform>();
            toTrans.SetParent(transform);
            toTransforms.Add(toTrans);
        }
        return toTransforms[index];
    }

    private void DestroyAll(List<GameObject> objs)
    {
        for (int i = 0; i < objs.Count; ++i)
        {
            Destroy(objs[i]);
        }
    }

    private void RepositionDisplayedOptions(OnCloseAllCallback repositionCB = null)
    {
        int index = currentOptionObjs.Count - 1;
        for (int i = 0; i < currentOptionObjs.Count; ++i)
        {
            GameObject obj = currentOptionObjs[i];
            RectTransform rt = obj.GetComponent<RectTransform>();

            int distance = offsetFromTrans + (index + 1) * (spacing + (int)rt.rect.height);
            distance = (int)((float)distance * gtScreen.ScreenScaleFactor(true));
            Vector3 toPos = new Vector3(fromTrans.position.x, fromTrans.position.y + distance);

            TweenPositionTransforms tween = TweenerAnimationCurve.FindTweenerAnimationCurveById("open", obj) as TweenPositionTransforms;
            if (tween != null)
            {
                RectTransform toTrans = GetTrans(index);
                toTrans.position = toPos;

                tween.FromTrans = fromTrans;
                tween.ToTrans = toTrans;
            }

            // IGtTweenable options glide vertically: any running tween is removed first so two
            // never drive one object, and a new one starts only if the height differs; others snap
            // into place.
            if (obj.GetComponent<pellaNo.IGtTweenable>() != null)
            {
                pellaNo.IGtTweenable ugf = obj.GetComponent<pellaNo.IGtTweenable>();
                if (ugf != null)
                {
                    if (pellaNo.gtTweener.HasTween(ugf))
                    {
                        pellaNo.gtTweener.RemoveTween(ugf);
                    }
                    if (rt.position.y != toPos.y)
                    {
                        pellaNo.gtTweener.AddTween(ugf, 250, pellaNo.gtTweener.ProgressStyle.EaseInOut).TweenY(toPos.y);
                    }
                }
            }
            else
            {
                rt.position = toPos;
            }
            --index;
        }
        if (repositionCB != null)
        {
            repositionCB(currentOptionObjs.ToArray());
            repositionCB = null;
        }
    }
    #endregion
}
