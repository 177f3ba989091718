#region

using System.Collections.Generic;
using UnityEngine;
using pellaNo.Utilities;

#endregion

namespace pellaNo
{
  /// <summary>
  ///     An object encapsulating various data
  ///     that represents a tween object in the world
  /// </summary>
  public class gtTweenObject
  {
    // The progress event used by the various progress based callbacks
    // for this tweening object
    public delegate bool ProgressCallback(gtTweenEvent pEvent);

    // The callback function type to be used by gtTweenObjects
    public delegate void TweenCallbackFunction(gtTweenEvent pEvent);

    // *** All the tweenable data

    // The list of tween types involved in this tween object.
    private List<gtTweener.TweenType> tweenTypeList;
    private List<ProgressTweenEvent> progressEventList;
    // The callback function to be called on all tweens
    private object callbackData;
    private TweenCallbackFunction tweenCallback;
    // The in-world object to tween
    private IGtTweenable tweenedObject;
    // The ProgressStyle of the tween
    private gtTweener.ProgressStyle progressStyle;
    // The EffectType of the tween
    private gtTweener.EffectType effect;
    // The current time at the time of making this tween & The end target time
    private double tweenStartTime;
    private double tweenEndTime;

    // Fields relevant to opacity/alpha lerping
    // The initial & final alpha used as progress tweens towards the target tween
    private float initialAlpha;

    private float finalAlpha;

    // Fields relevant to fade lerping
    // The initial & final fade used as progress tweens towards the target tween
    private float initialFade;

    private float finalFade;

    // Fields relevant to lerping in worldspace
    // Initial & final values used during this tween
    private float initialX;
    private float finalX;
    private float initialY;
    private float finalY;

    // Fields relevant to lerping in local space
    // Initial & final values used during this tween
    private float initialXLocal;
    private float finalXLocal;
    private float initialYLocal;
    private float finalYLocal;

    // Fields relevant to lerping scale
    // Initial & final values used during this tween
    private float initialScaleX;
    private float finalScaleX;
    private float initialScaleY;
    private float finalScaleY;

    // Fields relevant to lerping a rectTransform's sizeDelta
    // Initial & final values used during this tween
    private float initialSizeDeltaX;
    private float finalSizeDeltaX;
    private float initialSizeDeltaY;
    private float finalSizeDeltaY;

    // Fields relevant to the curved tween
    private int curvedTweenObjectIndex;
    private bool curvedTweenInverted;
    private bool curvedTweenBack;
    private float curvedTweenXOffset;
    private float curvedTweenYOffset;
    private Rect curvedTweenBaseRect;
    private float curvedTweenBubbleWidth;

    // holds the finalDims while tweening, to be updated on Finish()
    private Vector3 finalDims;
    private Vector3 initialDims = Vector3.zero;

    // holds the finalColour while tweening, to be updated on Finish()
    private Color finalColour;
    private Color initialColour = Color.white;

    // The progress in milliseconds since this tween began
    private float progress;
    // The threshold that causes the EarlyTermination callback
    private float progressCap;

    // is this tween set to use fixed time or not
    private bool useFixedUpdateTime;


    // Initializes a new instance of the <see cref="pellaNo.gtTweenObject" /> class.
    // param name="gameObject">The tweenable object.
    // <param name="useFixedTime"></param>
    public gtTweenObject(IGtTweenable gameObject, double durationMS, bool useFixedTime)
    {
      // Save the tweenable object
      tweenedObject = gameObject;
      // Setup this tween
      Setup(durationMS, useFixedTime);
    }

    // Accesses the tween type at a certain index
    // @return gtTweener.TweenType The tween type at the supplied 'index'
    // <param name="param name="index"">The index of the tween type</i></param>
    // Accesses the tween type at a certain index
    public gtTweener.TweenType this[int index]
    {
      get { return GetTypeAt(index); }
    }

    // Gets the tween effect
    public gtTweener.EffectType TweenEffect
    {
      get { return effect; }
    }

    // Gets the progress style of this tween
    public gtTweener.ProgressStyle TweenProgressStyle
    {
      get { return progressStyle; }
    }

    // Gets the in-game object being tweened
    public IGtTweenable SceneObject
    {
      get { return tweenedObject; }
    }

    // Gets the progress cap
    public float ProgressCap
    {
      get { return progressCap; }
    }

    // A count of how many tween types exist in
    // the 'tweenTypeList'
    // @return int The tween type count
    public int TweenTypesCount
    {
      get { return tweenTypeList.Count; }
    }

    // Whether this tween uses fixed update time
    public bool UseFixedUpdateTime
    {
      get { return useFixedUpdateTime; }
    }

    // Set amount of tween progress relative to duration
    // @return float The progress to set
    public float Progress
    {
      set { progress = value; }
      get { return progress; }
    }

    // The duration of this tween in milliseconds
    // @return double The duration of this tween
    public double Duration
    {
      // Duration is in the same units as the start and end times, which are milliseconds added to
      // the game clock.
      get { return tweenEndTime - tweenStartTime; }
    }

    // The end time of this tween
    // @return double The end time of this tween
    public double EndTime
    {
      get { return tweenEndTime; }
    }

    // check if the tweened object is valid
    public bool IsDeadTween()
    {
      // A destroyed Unity object compares equal to null, so this also reports tweens whose object
      // has been destroyed.
      return tweenedObject == null || tweenedObject.gameObject == null;
    }

    // Returns the tweened object as a GameObject
    // @return GameObject The tweened object as a GameObject
    public GameObject GetGameObject()
    {
      if (tweenedObject != null)
      {
        return tweenedObject.gameObject;
      }

      return null;
    }

    // Accesses the tween type in the tween typelist at 'index'
    // @return gtTweener.TweenType The tween type at 'index'
    // <param name="param name="index"">The index of the tween type to access</i></param>
    // Accesses the tween type in the tween typelist at 'index'
    public gtTweener.TweenType GetTypeAt(int index)
    {
      if (index >= tweenTypeList.Count)
      {
        // Count is returned as an out-of-range marker, which matches no case in the switches and
        // is skipped.
        return gtTweener.TweenType.Count; // INVALID
      }

      return tweenTypeList[index];
    }

    // Sets the style of progress of this tween
    // @return gtTweenObject Itself
    // <param name="param name="progressStyle"">The new progress style</i></param>
    // Sets the style of progress of this tween
    public gtTweenObject SetProgressStyle(gtTweener.ProgressStyle progressStyle)
    {
      this.progressStyle = progressStyle;
      return this;
    }

    // Sets the effect type of this tween (the method by which the progress style is applied)
    // @return gtTweenObject Itself
    // <param name="param name="type"">The new effect type</i></param>
    // Sets the effect type of this tween (the method by which the progress style is applied)
    public gtTweenObject SetEffect(gtTweener.EffectType effect)
    {
      this.effect = effect;
      return this;
    }

    // Adds a local X tween
    // @return gtTweenObject Itself
    // <param name="param name="finalX">The final X</param>
    public gtTweenObject TweenXLocal(float finalX)
    {
      // Adding a type that is already present is ignored, so the first target set for that type
      // wins.
      if (tweenTypeList.Contains(gtTweener.TweenType.localX)) // FAILSAFE IF YOU ENTER A DUPLICATE TWEEN TYPE
      {
        return this;
      }

      finalXLocal = finalX;
      tweenTypeList.Add(gtTweener.TweenType.localX);
      return this;
    }

    // Adds a local X tween and the initial value to use
    // @return gtTweenObject Itself
    // <param name="param name="finalX">The final X</param>
    // <param name="param name="initX">The initial X to use in the tween</param>
    public gtTweenObject TweenXLocal(float finalX, float initX)
    {
      if (tweenTypeList.Contains(gtTweener.TweenType.localX)) // FAILSAFE IF YOU ENTER A DUPLICATE TWEEN TYPE
      {
        return this;
      }

      finalXLocal = finalX;
      initialXLocal = initX;
      tweenTypeList.Add(gtTweener.TweenType.localX);
      return this;
    }

    // Adds a local Y tween
    // @return gtTweenObject Itself
    // <param name="param name="finalY">The final Y</param>
    public gtTweenObject TweenYLocal(float finalY)
    {
      if (tweenTypeList.Contains(gtTweener.TweenType.localY)) // FAILSAFE IF YOU ENTER A DUPLICATE TWEEN TYPE
      {
        return this;
      }

      finalYLocal = finalY;
      tweenTypeList.Add(gtTweener.TweenType.localY);
      return this;
    }

    // Adds a local Y tween and the initial value to use
    // @return gtTweenObject Itself
    // <param name="param name="finalY">The final Y</param>
    // <param name="param name="initY">The initial Y to use in the tween</param>
    public gtTweenObject TweenYLocal(float finalY, float initY)
    {
      if (tweenTypeList.Contains(gtTweener.TweenType.localY)) // FAILSAFE IF YOU ENTER A DUPLICATE TWEEN TYPE
      {
        return this;
      }

      finalYLocal = finalY;
      initialYLocal = initY;
      tweenTypeList.Add(gtTweener.TweenType.localY);
      return this;
    }

    // Adds a X tween
    // @return gtTweenObject Itself
    // <param name="param name="finalX">The final X</param>
    // Adds a X tween
    public gtTweenObject TweenX(float finalX)
    {
      if (tweenTypeList.Contains(gtTweener.TweenType.X)) // FAILSAFE IF YOU ENTER A DUPLICATE TWEEN TYPE
      {
        return this;
      }

      this.finalX = finalX;
      tweenTypeList.Add(gtTweener.TweenType.X);
      return this;
    }

    // Adds a X tween and the initial value to use
    // @return gtTweenObject Itself
    // <param name="param name="finalX">The final X</param>
    // <param name="param name="initX">The initial X to use in the tween</param>
    public gtTweenObject TweenX(float finalX, float initX)
    {
      if (tweenTypeList.Contains(gtTweener.TweenType.X)) // FAILSAFE IF YOU ENTER A DUPLICATE TWEEN TYPE
      {
        return this;
      }

      this.finalX = finalX;
      initialX = initX;
      tweenTypeList.Add(gtTweener.TweenType.X);
      return this;
    }

    // Adds a Y tween
    // @return gtTweenObject Itself
    // <param name="param name="finalY">The final Y</param>
    // Adds a Y tween
    public gtTweenObject TweenY(float finalY)
    {
      if (tweenTypeList.Contains(gtTweener.TweenType.Y)) // FAILSAFE IF YOU ENTER A DUPLICATE TWEEN TYPE
      {
        return this;
      }

      this.finalY = finalY;
      tweenTypeList.Add(gtTweener.TweenType.Y);
      return this;
    }

    // Adds a Y tween and the initial value to use
    // @return gtTweenObject Itself
    // <param name="param name="finalY">The final Y</param>
    // <param name="param name="initY">The initial Y to use in the tween</param>
    public gtTweenObject TweenY(float finalY, float initY)
    {
      if (tweenTypeList.Contains(gtTweener.TweenType.Y)) // FAILSAFE IF YOU ENTER A DUPLICATE TWEEN TYPE
      {
        return this;
      }

      this.finalY = finalY;
      initialY = initY;
      tweenTypeList.Add(gtTweener.TweenType.Y);
      return this;
    }

    // Adds an anchored X tween
    // @return gtTweenObject Itself
    // <param name="param name="finalX">The final X</param>
    // Adds a anchored X tween
    public gtTweenObject TweenAnchoredX(float finalX)
    {
      // The anchored tweens return null rather than the tween when there is no RectTransform, so a
      // chained call on the result will throw.
      if (!tweenedObject.gameObject.GetComponent<RectTransform>())
      {
        gtLogger.LogWarning("Adding anchored position tween to object without a RectTransform (" +
          tweenedObject.gameObject + ")");
        return null;
      }

      if (tweenTypeList.Contains(gtTweener.TweenType.AnchoredX)) // FAILSAFE IF YOU ENTER A DUPLICATE TWEEN TYPE
      {
        return this;
      }

      this.finalX = finalX;
      // The single-argument form reads the start from the anchored position, overwriting the world
      // X captured in Setup.
      initialX = tweenedObject.gameObject.GetComponent<RectTransform>().anchoredPosition.x;
      tweenTypeList.Add(gtTweener.TweenType.AnchoredX);
      return this;
    }

    // Adds a anchored X tween and the initial value to use
    // @return gtTweenObject Itself
    // <param name="param name="finalX">The final X</param>
    // <param name="param name="initX">The initial X to use in the tween</param>
    public gtTweenObject TweenAnchoredX(float finalX, float initX)
    {
      if (!tweenedObject.gameObject.GetComponent<RectTransform>())
      {
        gtLogger.LogWarning("Adding anchored position tween to object without a RectTransform (" +
          tweenedObject.gameObject + ")");
        return null;
      }

      if (tweenTypeList.Contains(gtTweener.TweenType.AnchoredX)) // FAILSAFE IF YOU ENTER A DUPLICATE TWEEN TYPE
      {
        return this;
      }

      this.finalX = finalX;
      initialX = initX;
      tweenTypeList.Add(gtTweener.TweenType.AnchoredX);
      return this;
    }

    // Adds aa anchored Y tween
    // @return gtTweenObject Itself
    // <param name="param name="finalY">The final Y</param>
    // Adds a anchored Y tween
    public gtTweenObject TweenAnchoredY(float finalY)
    {
      if (!tweenedObject.gameObject.GetComponent<RectTransform>())
      {
        gtLogger.LogWarning("Adding anchored position tween to object without a RectTransform (" +
          tweenedObject.gameObject + ")");
        return null;
      }

      if (tweenTypeList.Contains(gtTweener.TweenType.AnchoredY)) // FAILSAFE IF YOU ENTER A DUPLICATE TWEEN TYPE
      {
        return this;
      }

      this.finalY = finalY;
      initialY = tweenedObject.gameObject.GetComponent<RectTransform>().anchoredPosition.y;
      tweenTypeList.Add(gtTweener.TweenType.AnchoredY);
      return this;
    }

    // Adds a anchored Y tween and the initial value to use
    // @return gtTweenObject Itself
    // <param name="param name="finalY">The final Y</param>
    // <param name="param name="initY">The initial Y to use in the tween</param>
    public gtTweenObject TweenAnchoredY(float finalY, float initY)
    {
      if (!tweenedObject.gameObject.GetComponent<RectTransform>())
      {
        gtLogger.LogWarning("Adding anchored position tween to object without a RectTransform (" +
          tweenedObject.gameObject + ")");
        return null;
      }
      if (tweenTypeList.Contains(gtTweener.TweenType.AnchoredY)) // FAILSAFE IF YOU ENTER A DUPLICATE TWEEN TYPE
      {
        return this;
      }

      this.finalY = finalY;
      initialY = initY;
      tweenTypeList.Add(gtTweener.TweenType.AnchoredY);
      return this;
    }

    [System.Obsolete("This function for curve tween doesn't take into account that object will not always be the same size.")]
    public gtTweenObject TweenCurved(int index, float xOffset, float yOffset, bool backTween = false, bool inverted = false)
    {
      // Uses a fixed 410 by 65 rect and a bubble width of 450 for every object.
      return TweenCurved(index, xOffset, yOffset, new Rect(0f, 0f, 410f, 65f), bubbleWidth:450f, backTween: backTween, inverted: inverted);
    }

    // Adds a curved tween
    // @return gtTweenObject Itself
    // <param name="param name="yOffset">The Y offset of this tween</param>
    // Adds a curved tween
    public gtTweenObject TweenCurved(int index, float xOffset, float yOffset, UnityEngine.Rect objectRect, float bubbleWidth, bool backTween, bool inverted)
    {
      if (tweenTypeList.Contains(gtTweener.TweenType.Curved)) // FAILSAFE IF YOU ENTER A DUPLICATE TWEEN TYPE
      {
        return this;
      }

      // Store the relevant info
      curvedTweenObjectIndex = index;
      curvedTweenBack = backTween;
      curvedTweenInverted = inverted;
      curvedTweenXOffset = xOffset;
      curvedTweenYOffset = yOffset;
      curvedTweenBaseRect = objectRect;
      curvedTweenBubbleWidth = bubbleWidth;

      tweenTypeList.Add(gtTweener.TweenType.Curved);
      return this;
    }

    // Adds a colour tween
    // @return gtTweenObject Itself
    // <param name="param name="finalColour">The target colour to tween towards</param>
    public gtTweenObject TweenColour(Color finalColour)
    {
      if (tweenTypeList.Contains(gtTweener.TweenType.Colour)) // FAILSAFE IF YOU ENTER A DUPLICATE TWEEN TYPE
      {
        return this;
      }

      this.finalColour = finalColour;
      tweenTypeList.Add(gtTweener.TweenType.Colour);
      return this;
    }

    // Adds a alpha tween
    // @return gtTweenObject Itself
    // <param name="param name="finalAlpha">The target alpha to tween towards</param>
    // <param name="param name="initAlpha">The initial alpha of the tween</param>
    public gtTweenObject TweenAlpha(float finalAlpha, float initAlpha)
    {
      if (tweenTypeList.Contains(gtTweener.TweenType.Alpha)) // FAILSAFE IF YOU ENTER A DUPLICATE TWEEN TYPE
      {
        return this;
      }

      initialAlpha = initAlpha;
      this.finalAlpha = finalAlpha;
      tweenTypeList.Add(gtTweener.TweenType.Alpha);

      // Apply the initial alpha value
      tweenedObject.Alpha = initialAlpha;

      return this;
    }

    // Adds a alpha tween
    // @return gtTweenObject Itself
    // <param name="param name="finalAlpha">The target alpha to tween towards</param>
    public gtTweenObject TweenAlpha(float finalAlpha)
    {
      if (tweenTypeList.Contains(gtTweener.TweenType.Alpha)) // FAILSAFE IF YOU ENTER A DUPLICATE TWEEN TYPE
      {
        return this;
      }

      // Without an explicit start, the alpha captured at construction is used.
      this.finalAlpha = finalAlpha;
      tweenTypeList.Add(gtTweener.TweenType.Alpha);
      return this;
    }

    // Adds a scaleX tween
    // @return gtTweenObject Itself
    // <param name="param name="finalScale">The final scaleX</param>
    public gtTweenObject TweenScaleX(float finalScaleX)
    {
      if (tweenTypeList.Contains(gtTweener.TweenType.ScaleX)) // FAILSAFE IF YOU ENTER A DUPLICATE TWEEN TYPE
      {
        return this;
      }

      this.finalScaleX = finalScaleX;
      tweenTypeList.Add(gtTweener.TweenType.ScaleX);
      return this;
    }

    // Adds a scaleY tween
    // @return gtTweenObject Itself
    // <param name="param name="finalScale">The final scaleY</param>
    public gtTweenObject TweenScaleY(float finalScaleY)
    {
      if (tweenTypeList.Contains(gtTweener.TweenType.ScaleY)) // FAILSAFE IF YOU ENTER A DUPLICATE TWEEN TYPE
      {
        return this;
      }

      this.finalScaleY = finalScaleY;
      tweenTypeList.Add(gtTweener.TweenType.ScaleY);
      return this;
    }

    // Adds a sizeDeltaX tween
    // @return gtTweenObject Itself
    // <param name="param name="finalSizeDeltaX">The final sizeDeltaX target</param>
    public gtTweenObject TweenSizeDeltaX(float finalSizeDeltaX)
    {
      if (tweenTypeList.Contains(gtTweener.TweenType.SizeDeltaX)) // FAILSAFE IF YOU ENTER A DUPLICATE TWEEN TYPE
      {
        return this;
      }

      this.finalSizeDeltaX = finalSizeDeltaX;
      tweenTypeList.Add(gtTweener.TweenType.SizeDeltaX);
      return this;
    }

    // Adds a sizeDeltaY tween
    // @return gtTweenObject Itself
    // <param name="param name="finalSizeDeltaY">The final sizeDeltaY target</param>
    public gtTweenObject TweenSizeDeltaY(float finalSizeDeltaY)
    {
      if (tweenTypeList.Contains(gtTweener.TweenType.SizeDeltaY)) // FAILSAFE IF YOU ENTER A DUPLICATE TWEEN TYPE
      {
        return this;
      }

      this.finalSizeDeltaY = finalSizeDeltaY;
      tweenTypeList.Add(gtTweener.TweenType.SizeDeltaY);
      return this;
    }

    // Adds a fade tween
    // @return gtTweenObject Itself
    // <param name="param name="finalFade">The final Fade</param>
    // <param name="param name="initialFade">(Optional) The initial Fade</param>
    public gtTweenObject TweenFade(float finalFade, float initialFade = 0)
    {
      if (tweenTypeList.Contains(gtTweener.TweenType.Fade)) // FAILSAFE IF YOU ENTER A DUPLICATE TWEEN TYPE
      {
        return this;
      }

      this.finalFade = finalFade;
      // The start defaults to 0, not to the object's current fade.
      this.initialFade = initialFade;
      tweenTypeList.Add(gtTweener.TweenType.Fade);
      return this;
    }

    // Adds a dimension tween
    // @return gtTweenObject Itself
    // <param name="param name="finalDims">The final dimensions</param>
    public gtTweenObject TweenDimensions(Vector2 finalDims)
    {
      if (tweenTypeList.Contains(gtTweener.TweenType.Dims)) // FAILSAFE IF YOU ENTER A DUPLICATE TWEEN TYPE
      {
        return this;
      }

      // Only x and y are taken; z keeps its previous value.
      this.finalDims.x = finalDims.x;
      this.finalDims.y = finalDims.y;
      tweenTypeList.Add(gtTweener.TweenType.Dims);
      return this;
    }

    // Adds a callback to be invoked at every progress interval
    // @return gtTweenObject Itself
    // <param name="param name="tweenCb">The progress callback</param>
    // <param name="param name="userData">(Optional) The user data</param>
    // <param name="param name="progressList">A list of floats representing the progress mark at which the progress callback should be invoked</param>
    public gtTweenObject WithProgressCallback(ProgressCallback tweenCb, object userData, params float[] progressList)
    {
      // Repeated calls append to the list; they do not replace earlier events.
      if (progressEventList == null)
      {
        progressEventList = new List<ProgressTweenEvent>();
      }

      // Calling without marks registers a single event at 0, which fires from the first call
      // onward, except while a Sine effect drives progress negative.
      if (progressList.Length == 0)
      {
        // Simply use 0 (which renders the progress tween as a normal tween)
        var evt = new ProgressTweenEvent();
        evt.progressAmount = 0;
        evt.pUserData = userData;
        evt.progressCustomCb = tweenCb;
        progressEventList.Add(evt);
      }
      else
      {
        // All numbers within this range must be called with the
        // 'progress' specification
        for (int i = 0; i < progressList.Length; i++)
        {
          var evt = new ProgressTweenEvent();
          evt.progressAmount = progressList[i];
          evt.pUserData = userData;
          evt.progressCustomCb = tweenCb;
          progressEventList.Add(evt);
        }
      }

      return this;
    }

    // Adds a callback to fire when this tween object has completed
    // @return gtTweenObject Itself
    // <param name="param name="tweenCb">The complete callback function</param>
    // <param name="param name="userData">(Optional) The user data</param>
    public gtTweenObject WithCallback(TweenCallbackFunction tweenCb, object userData = null)
    {
      // Only one completion callback is held; a second call replaces the first.
      tweenCallback = tweenCb;
      callbackData = userData;
      return this;
    }

    #region Public Interface

    // Handles the tween object (expected to be invoked
    // by the gtTweener in use)
    // <return>True if the tween should end</return>
    // <param name="currentTime">The time to use in the handling</param>
    public bool HandleTween(double currentTime)
    {
      // A missing object ends the tween at once by returning true.
      if (tweenedObject == null)
      {
        gtLogger.LogError("pellaNo", "Trying to tween a null object!");
        return true;
      }

      // THE ACUTAL EXECUTION OF A TWEEN OBJECT
      // All access to data should be from the locked info in this
      // object.
      // Data should be either locked at initialization or at the
      // first execution of this function
      // THE FOLLOWING CALLS MANIPULATE THE LOCAL VARIABLES OF
      // THIS CLASS INSTANCE ONLY

      // First of all, calculate a base proportion for the length of the tween
      float tweenProgress = 0.0f;
      // Time values are read once per call so every tween type in the loop below uses the same
      // progress value.
      double tweenStart = tweenStartTime;
      double tweenDuration = Duration;

      // Check for delayed start
      // NOTE: If tweenStart is greater than 'currentTime'
      // the tween is delayed, thus progress should be 0
      if (tweenStart > currentTime)
      {
        tweenProgress = 0;
      } else {
        // Progress is the elapsed fraction of the duration: with a start of 1000, a duration of
        // 500 and a current time of 1250, it is 0.5. It can exceed 1 after the end time; the
        // progress styles clamp it.
        tweenProgress = (float)((currentTime - tweenStart) / tweenDuration);
      }

      // update the normalized time progress
      // next we want to use the ProgressStyle
      // to determine the internal normalized progress of the tween

      // Regular, Linear progress - no work needed outside calculating the progress proportion
      switch (progressStyle)
      {
      case gtTweener.ProgressStyle.Linear:
        // Every eased style clamps to 0..1 after easing, so effects below always receive a value
        // in that range, except Cubic and unknown styles, which pass the raw, unclamped fraction
        // through.
        tweenProgress = Mathf.Clamp(tweenProgress, 0, 1.0f);
        break;
      case gtTweener.ProgressStyle.EaseIn:
        tweenProgress = Mathf.Clamp(gtMath.EaseIn(tweenProgress), 0, 1.0f);
        break;
      case gtTweener.ProgressStyle.EaseOut:
        tweenProgress = Mathf.Clamp(gtMath.EaseOut(tweenProgress), 0, 1.0f);
        break;
      case gtTweener.ProgressStyle.EaseInOut:
        tweenProgress = Mathf.Clamp(gtMath.EaseInEaseOut(tweenProgress), 0, 1.0f);
        break;
      // Cubic leaves progress unclamped, so it can run past 1 after the end time.
      case gtTweener.ProgressStyle.Cubic:
        break; // Also not impl.
      default:
        break; // Not impl.
      }

      // Apply the effect type algorithms
      switch (effect)
      {
      case gtTweener.EffectType.Sine:
        // One full sine period over the tween: 0.25 gives 1, 0.5 gives 0, 0.75 gives -1, and 1
        // returns to 0. Negative values move properties past their start in the opposite
        // direction.
        tweenProgress = Mathf.Sin(tweenProgress * 360 * Mathf.Deg2Rad);
        break;
      case gtTweener.EffectType.HalfSine:
        // Half a period rises to 1 at 0.5 and returns to 0 at 1, so the property goes out and
        // back.
        tweenProgress = Mathf.Sin(tweenProgress * 180 * Mathf.Deg2Rad);
        break;
      case gtTweener.EffectType.UpDown:
        // Triangle wave: 0.25 gives 0.5, 0.5 gives 1, 0.75 gives 0.5, and 1 gives 0.
        if (tweenProgress <= 0.5f)
        {
          tweenProgress *= 2;
          break;
        }
        tweenProgress = (1 - tweenProgress) * (2);
        break;
      case gtTweener.EffectType.Bounce:
        {
          float adj;
          // Piecewise parabola with four segments split at 1, 2 and 2.5 over 2.75 (about 0.364,
          // 0.727 and 0.909). Each segment is shifted to its own vertex and lifted by adj, so the
          // value touches 0.75, 0.9375 and 0.984375 before reaching 1 at t=1. For example, 0.2
          // gives 7.5625 * 0.04 = 0.3025.
          if (tweenProgress < (1 / 2.75f))
          {
            adj = 0;
          }
          else if (tweenProgress < (2 / 2.75f))
          {
            tweenProgress -= (1.5f / 2.75f);
            adj = 0.75f;
          }
          else if (tweenProgress < (2.5f / 2.75f))
          {
            tweenProgress -= (2.25f / 2.75f);
            adj = 0.9375f;
          }
          else
          {
            tweenProgress -= (2.625f / 2.75f);
            adj = 0.984375f;
          }

          tweenProgress = (7.5625f * (tweenProgress) * tweenProgress + adj);
          break;
        }
      default:
        break; // Not impl.
      }

      // Bounds the eased value to -2..2. With the default cap of 2, the early-termination check
      // below passes only when progress reaches exactly 2, which the clamped styles never produce.
      tweenProgress = Mathf.Clamp(tweenProgress, -2.0f, 2.0f);
      // SAVE THE PROGRESS VAR TO THIS INSTANCE
      progress = tweenProgress;

      // Types are applied in the order they were added. Each pass re-reads the positions, so an X
      // and a Y tween in the same list each keep the other axis written in the same call.
      for (int i = 0; i < tweenTypeList.Count; i++)
      {
        // Cache the position data
        Vector3 localPos = tweenedObject.LocalPosition;
        Vector3 worldPos = tweenedObject.Position;
        Vector3 anchoredPos = tweenedObject.AnchoredPosition;

        // do changes to the current tween object providing the progress percentage (0.0f - 1.0f)
        switch (GetTypeAt(i))
        {
        case gtTweener.TweenType.X:
          {
            // X and AnchoredX share initialX and finalX, and Y and AnchoredY share initialY and
            // finalY. Adding both of a pair to one tween makes them use the same start and end
            // values.
            float xStart = initialX;
            float xEnd = finalX;
            float xDiff = xEnd - xStart;
            float currentX = xStart + xDiff * tweenProgress;
            Vector3 pos = new Vector3(currentX, worldPos.y, worldPos.z);
            tweenedObject.Position = pos;
            break;
          }
        case gtTweener.TweenType.Y:
          {
            float yStart = initialY;
            float yEnd = finalY;
            float yDiff = yEnd - yStart;
            Vector3 pos = new Vector3(worldPos.x, yStart + yDiff * tweenProgress, worldPos.z);
            tweenedObject.Position = pos;
            break;
          }
        case gtTweener.TweenType.localX:
          {
            // initialXLocal and initialYLocal are not captured in Setup. Without the two-argument
            // overload, the local tween starts from 0.
            float xStart = initialXLocal;
            float xEnd = finalXLocal;
            float xDiff = xEnd - xStart;
            float currentX = xStart + xDiff * tweenProgress;
            Vector3 pos = new Vector3(currentX, localPos.y, localPos.z);
            tweenedObject.LocalPosition = pos;
            break;
          }
        case gtTweener.TweenType.localY:
          {
            float yStart = initialYLocal;
            float yEnd = finalYLocal;
            float yDiff = yEnd - yStart;
            Vector3 pos = new Vector3(localPos.x, yStart + yDiff * tweenProgress, localPos.z);
            tweenedObject.LocalPosition = pos;
            break;
          }
        case gtTweener.TweenType.AnchoredX:
          {
            float yStart = initialX;
            float yEnd = finalX;
            float yDiff = yEnd - yStart;
            Vector3 pos = new Vector3(yStart + yDiff * tweenProgress, anchoredPos.y, anchoredPos.z);
            tweenedObject.AnchoredPosition = pos;
            break;
          }
        case gtTweener.TweenType.AnchoredY:
          {
            float yStart = initialY;
            float yEnd = finalY;
            float yDiff = yEnd - yStart;
            Vector3 pos = new Vector3(anchoredPos.x, yStart + yDiff * tweenProgress, anchoredPos.z);
            tweenedObject.AnchoredPosition = pos;
            break;
          }
        case gtTweener.TweenType.Curved:
          {
            // Calculate the specifiable curved points
            float finalProgress = curvedTweenBack ? 1 - tweenProgress : tweenProgress;

            // Inverted mirrors the horizontal offset to the other side.
            float multiplier = curvedTweenInverted ? -1f : 1f;
            // yDist is the rect's top edge plus 4. With the default 65-high rect, it is 69, and
            // each index step adds one more yDist of travel: index 0 at full progress moves 69,
            // index 1 moves 138.
            float yDist = curvedTweenBaseRect.yMax + 4;

            // The curve is always eased in and out here, on top of the progress style and effect
            // already applied.
            float easeInEaseOut = gtMath.EaseInEaseOut(finalProgress);

            float yLocal = yDist * (curvedTweenObjectIndex + 1) * easeInEaseOut;
            float yLocal2 = yDist * (curvedTweenObjectIndex + 1) * easeInEaseOut;

            // Temporary ugly formula for a curve pattern
            // Only needed until game redesign has been completed
            Vector3 pos;
            pos = new Vector3();
            // x is the bubble width minus a sine wobble of amplitude 50 and minus the rect's
            // width, taken from the x offset and mirrored by the multiplier. The default 410-wide
            // rect and 450 width leave a base of 40 before the wobble.
            pos.x = curvedTweenXOffset + (curvedTweenBubbleWidth -
              Mathf.Sin((yLocal2 + 40) / 100) * 50 * 1
              - (curvedTweenBaseRect.xMax - curvedTweenBaseRect.xMin)) * multiplier;
            // The curve writes both coordinates of LocalPosition and sets z to 0, overriding any
            // localX or localY tween applied earlier in the same list.
            pos.y = (curvedTweenYOffset - yLocal) + 3;

            tweenedObject.LocalPosition = pos;
            break;
          }
        case gtTweener.TweenType.Fade:
          {
            float fadeStart = initialFade;
            float fadeEnd = finalFade;
            float fadeDiff = fadeEnd - fadeStart;
            tweenedObject.OnFadeTween(fadeStart + fadeDiff * tweenProgress);
            break;
          }
        case gtTweener.TweenType.Alpha:
          {
            float alphaStart = initialAlpha;
            float alphaEnd = finalAlpha;
            float alphaDiff = alphaEnd - alphaStart;

            float currenAlpha = alphaStart + alphaDiff * tweenProgress;
            tweenedObject.Alpha = currenAlpha;
            // Children receive both the computed alpha and the raw progress.
            tweenedObject.OnChildAlphaTween(currenAlpha, tweenProgress);
            break;
          }
        case gtTweener.TweenType.ScaleX:
          {
            float scaleStart = initialScaleX;
            float scaleEnd = finalScaleX;
            float scaleDiff = scaleEnd - scaleStart;

            var localScale = tweenedObject.LocalScale;
            localScale.x = scaleStart + scaleDiff * tweenProgress;
            tweenedObject.LocalScale = localScale;
            break;
          }
        case gtTweener.TweenType.ScaleY:
          {
            float scaleStart = initialScaleY;
            float scaleEnd = finalScaleY;
            float scaleDiff = scaleEnd - scaleStart;

            var localScale = tweenedObject.LocalScale;
            localScale.y = scaleStart + scaleDiff * tweenProgress;
            tweenedObject.LocalScale = localScale;
            break;
          }
        case gtTweener.TweenType.SizeDeltaX:
          {
            float sizeDeltaStart = initialSizeDeltaX;
            float sizeDeltaEnd = finalSizeDeltaX;
            float sizeDeltaDiff = sizeDeltaEnd - sizeDeltaStart;

            var sizeDelta = tweenedObject.SizeDelta;
            sizeDelta.x = sizeDeltaStart + sizeDeltaDiff * tweenProgress;
            tweenedObject.SizeDelta = sizeDelta;
            break;
          }
        case gtTweener.TweenType.SizeDeltaY:
          {
            float sizeDeltaStart = initialSizeDeltaY;
            float sizeDeltaEnd = finalSizeDeltaY;
            float sizeDeltaDiff = sizeDeltaEnd - sizeDeltaStart;

            var sizeDelta = tweenedObject.SizeDelta;
            sizeDelta.y = sizeDeltaStart + sizeDeltaDiff * tweenProgress;
            tweenedObject.SizeDelta = sizeDelta;
            break;
          }
        case gtTweener.TweenType.Dims:
          {
            float startX = initialDims.x;
            float endX = finalDims.x;
            float diffX = endX - startX;

            float startY = initialDims.y;
            float endY = finalDims.y;
            float diffY = endY - startY;

            var dims = new Vector2(startX + diffX * tweenProgress, startY + diffY * tweenProgress);

            tweenedObject.Dimensions = dims;
            break;
          }
        case gtTweener.TweenType.Custom:
          {
            break;
          }
        case gtTweener.TweenType.Colour:
          {
            // The clamp writes back into tweenProgress. Tween types that come after Colour in the
            // list, and the cap check below, see the clamped value.
            tweenProgress = Mathf.Clamp(tweenProgress, 0f, 1f);

            Color col;

            col = Color.Lerp(initialColour, finalColour, tweenProgress);
            tweenedObject.Colour = col;

            break;
          }
        } // END SWITCH
      } // END FOR

      // Call into the progress events if progress has increased past their level
      Call(TweenEventType.Progress);

      // Handle progress capping
      if (tweenProgress >= ProgressCap)
      {
        // Call into the early termination callback
        Call(TweenEventType.EarlyTermination);
        return true; // Terminate
      }

      return false;
    }

    // Finishes off this tween based on the relevant data
    public void Finish()
    {
      // Apply FINAL LOCKED values as a safeguard which either:
      // Finish off the tween if 'endImmediate' code was activated,
      // or applies locked values during the tween stages in-progress
      if (tweenedObject == null)
      {
        // Returns without firing Complete, so the completion callback is skipped for a missing
        // object.
        gtLogger.LogError("pellaNo", "ERROR / TODO: " +
          "This would have crashed. Put a breakpoint here and find out why.");

        return;
      }

      // Fix for some tweeners ending in the wrong state, but not all of them.
      if (effect == gtTweener.EffectType.Sine ||
        effect == gtTweener.EffectType.HalfSine ||
        effect == gtTweener.EffectType.UpDown)
      {
        finalAlpha = initialAlpha;
        finalColour = initialColour;
        finalDims = initialDims;
        finalFade = initialFade;
        finalScaleX = initialScaleX;
        finalScaleY = initialScaleY;
        finalSizeDeltaX = initialSizeDeltaX;
        finalSizeDeltaY = initialSizeDeltaY;
        finalX = initialX;
        finalY = initialY;
        finalXLocal = initialXLocal;
        finalYLocal = initialYLocal;
      }



      // Fix for tweeners that ends at wrong positions.
      // This fix applies on top of tweeners will have finalAlpha set to the initialAlpha. 
      // If a tweens ends on the wrong pos, implement an initial position as tweening parameter.
      for (int i = 0; i < tweenTypeList.Count; i++)
      {
        // Cache the position data
        Vector3 localPos = tweenedObject.LocalPosition;
        Vector3 worldPos = tweenedObject.Position;
        Vector3 anchoredPos = tweenedObject.AnchoredPosition;

        // do changes to the current tween object providing the progress percentage (0.0f - 1.0f)
        switch (GetTypeAt(i))
        {
        case gtTweener.TweenType.X:
          {
            tweenedObject.Position = new Vector3(finalX, worldPos.y, worldPos.z);
            break;
          }
        case gtTweener.TweenType.Y:
          {
            tweenedObject.Position = new Vector3(worldPos.x, finalY, worldPos.z);
            break;
          }
        case gtTweener.TweenType.localX:
          {
            tweenedObject.LocalPosition = new Vector3(finalXLocal, localPos.y, localPos.z);
            break;
          }
        case gtTweener.TweenType.localY:
          {
            tweenedObject.LocalPosition = new Vector3(localPos.x, finalYLocal, localPos.z);
            break;
          }
        case gtTweener.TweenType.AnchoredX:
          {
            tweenedObject.AnchoredPosition = new Vector3(finalX, anchoredPos.y, anchoredPos.z);
            break;
          }
        case gtTweener.TweenType.AnchoredY:
          {
            tweenedObject.AnchoredPosition = new Vector3(anchoredPos.x, finalY, anchoredPos.z);
            break;
          }
        case gtTweener.TweenType.Fade:
          {
            tweenedObject.OnFadeTween(finalFade);
            break;
          }
        case gtTweener.TweenType.Alpha:
          {
            tweenedObject.Alpha = finalAlpha;
            break;
          }
        case gtTweener.TweenType.ScaleX:
          {
            // Only the relevant axis is replaced; the other axes are re-read from the object.
            tweenedObject.LocalScale = new Vector3(finalScaleX, tweenedObject.LocalScale.y, tweenedObject.LocalScale.z);
            break;
          }
        case gtTweener.TweenType.ScaleY:
          {
            tweenedObject.LocalScale = new Vector3(tweenedObject.LocalScale.x, finalScaleY, tweenedObject.LocalScale.z);
            break;
          }
        case gtTweener.TweenType.SizeDeltaX:
          {
            tweenedObject.SizeDelta = new Vector2(finalSizeDeltaX, tweenedObject.SizeDelta.y);
            break;
          }
        case gtTweener.TweenType.SizeDeltaY:
          {
            tweenedObject.SizeDelta = new Vector2(tweenedObject.SizeDelta.x, finalSizeDeltaY);
            break;
          }
        case gtTweener.TweenType.Dims:
          {
            var dims = new Vector2(finalDims.x, finalDims.y);
            tweenedObject.Dimensions = dims;
            break;
          }
        case gtTweener.TweenType.Custom:
          {
            break;
          }
        case gtTweener.TweenType.Colour:
          {
            tweenedObject.Colour = finalColour;
            break;
          }
        } // END SWITCH
      } // END FOR

      // Handle the callback of this tween after all the actions have been performed
      Call(TweenEventType.Complete);
      // Now, the private data should be destroyed externally
    }

    // Sets up this tween object
    private void Setup(double durationMS, bool useFixedTime)
    {
      // Set the LOCKED time data
      useFixedUpdateTime = useFixedTime;
      // The start time comes from the game clock, or the fixed-step clock when fixed time is used,
      // and durationMS is added to it. The caller of HandleTween must pass the time from the
      // matching clock.
      tweenStartTime = gtTimer.CurrentGameTime;
      if (useFixedTime)
      {
        tweenStartTime = gtTimer.CurrentFixedGameTime;
      }
      tweenEndTime = tweenStartTime + durationMS;

      // Lock the tweener instance
      tweenTypeList = new List<gtTweener.TweenType>();
      // Disable the effect type
      effect = gtTweener.EffectType.None;
      // Set the default progress cap
      progressCap = 2;
      // Set base progress internally
      progress = 0;
      // LOCK any values which are needed by the tween object
      // (color, position, scale, etc)

      initialColour = tweenedObject.Colour;
      initialAlpha = tweenedObject.Alpha;
      initialX = tweenedObject.Position.x;
      initialY = tweenedObject.Position.y;
      initialScaleX = tweenedObject.LocalScale.x;
      initialScaleY = tweenedObject.LocalScale.y;
      initialSizeDeltaX = tweenedObject.SizeDelta.x;
      initialSizeDeltaY = tweenedObject.SizeDelta.y;
      // z is kept at 0 because only x and y of the dimensions are tweened.
      initialDims = new Vector3(tweenedObject.Dimensions.x, tweenedObject.Dimensions.y, 0);
    }

    // Invokes progress events (that depend on the current progress) and
    // the overall progress callback (if it exists)
    private void Call(TweenEventType eventType)
    {
      // Switch on the event type, parsing it for the corresponding event
      switch (eventType)
      {
      case TweenEventType.Progress:
        if (progressEventList != null && progressEventList.Count > 0)
        {
          // Cycle through all progress events, looking for
          // events to execute
          for (int i = progressEventList.Count - 1; i >= 0; i--)
          {
            // Is the event progress less than or equal to the current progress?
            if (progress >= progressEventList[i].progressAmount)
            {
              // Execute this event and update its data
              var evt = new gtTweenEvent(eventType, tweenedObject.gameObject, progress);
              // UserData carries the user data given when registering.
              evt.UserData = progressEventList[i].pUserData;
              // The callback's return value is stored in wasCalled.
              progressEventList[i].wasCalled = progressEventList[i].progressCustomCb(evt);
            }
          }
        }

        break;
      default:
        {
          // With no completion callback, these events are silently dropped.
          if (tweenCallback != null)
          {
            // EarlyTermination and Complete both go through the completion callback and receive
            // the user data from WithCallback.
            var evt = new gtTweenEvent(eventType, tweenedObject.gameObject, progress);
            evt.UserData = callbackData;
            tweenCallback(evt);
          }
        }
        break;
      }
    }

    // A container for the progress based events found in this object
    public class ProgressTweenEvent
    {
      public ProgressCallback progressCustomCb;
      public object pUserData;
      public float progressAmount;
      public bool wasCalled;
    }
    #endregion
  }
}
