using System;
using UnityEngine;

/// <summary>
/// Base class for Tweeners using Animation Curves.
/// </summary>
public abstract class TweenerAnimationCurve : MonoBehaviour
{
    /// <summary>
    /// Identifier to allow us to find this tween object at runtime.
    /// </summary>
    [SerializeField]
    private string identifier = string.Empty;

    /// <summary>
    /// Signature of a tween method.
    /// </summary>
    /// <param name="tweener">The tweener object that invokes this.</param>
    public delegate void TweenDelegate(TweenerAnimationCurve tweener);

    /// <summary>
    /// Executed after tweening is done.
    /// </summary>
    public TweenDelegate onFinished = (tweener) => { return; };

    /// <summary>
    /// Tween data container for X Position tweening using Animation Curves.
    /// </summary>
    [SerializeField]
    private TweenCurveData tweenX = new TweenCurveData();
    
    /// <summary>
    /// Tween data container for Y Position tweening using Animation Curves.
    /// </summary>
    [SerializeField] private TweenCurveData tweenY = new TweenCurveData(); 
    
    /// <summary>
    /// Duration in seconds.
    /// </summary>
    public float animDuration = 1.0f;

    /// <summary>
    /// Seconds since the tween started, clamped to animDuration. Pause keeps this value and Stop
    /// sets it back to zero.
    /// </summary>
    private float elapsedTime;

    /// <summary>
    /// Identifier that will be used to find tween components.
    /// This is to allow us to find Components even if there are multiple tweener components in a GameObject.
    /// </summary>
    public string Identifier
    {
        get
        {
            return identifier;
        }
        set
        {
            identifier = value;
        }
    }

    /// <summary>
    /// Toggle on/off the X Axis Tween.
    /// </summary>
    public bool IsXAnimEnabled
    {
        get
        {
            return tweenX.isEnabled;
        }
        set
        {
            tweenX.isEnabled = value;
        }
    }

    /// <summary>
    /// Toggle on/off the Y Axis Tween.
    /// </summary>
    public bool IsYAnimEnabled
    {
        get
        {
            return tweenY.isEnabled;
        }
        set
        {
            tweenY.isEnabled = value;
        }
    }

    public AnimationCurve XAnimCurve
    {
        get
        {
            return tweenX.curve;
        }
        set
        {
            tweenX.curve = value;
        }
    }

    public AnimationCurve YAnimCurve
    {
        get
        {
            return tweenY.curve;
        }
        set
        {
            tweenY.curve = value;
        }
    }

    /// <summary>
    /// Allow us to grab a specified tweener component on a GameObject
    /// This allows us to have multiple tweeners in a single one.
    /// </summary>
    /// <param name="id">Identifier to search between the tweener components.</param>
    /// <param name="obj">GameObject reference. If none is specified, we will use Object.FindObjects.</param>
    public static TweenerAnimationCurve FindTweenerAnimationCurveById(string id, GameObject obj = null)
    {
        TweenerAnimationCurve[] components = null;
        if (obj != null)
        {
            components = obj.GetComponents<TweenerAnimationCurve>();
        }
        else
        {
            components = FindObjectsOfType<TweenerAnimationCurve>();
        }

        for (int i = 0; i < components.Length; ++i)
        {
            // The first component with a matching Id is returned. Every tweener's identifier
            // starts empty, so searching for "" matches any unnamed one.
            if (id == components[i].Identifier)
            {
                return components[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Updates this component. This is responsible to tweening.
    /// </summary>
    private void Update()
    {
        // A tween that has reached its duration does nothing here. With animDuration of zero or
        // less, the tween completes on this frame.
        if (animDuration > 0.0f && elapsedTime >= animDuration)
        {
            return;
        }

        elapsedTime += Time.deltaTime;

        if (elapsedTime >= animDuration)
        {
            // Clamping makes the last frame evaluate the curves at exactly 1 and lets the equality
            // test below succeed. For example, with duration 1.0, 0.98 + 0.033 gives 1.013, which
            // becomes 1.0.
            elapsedTime = animDuration;
        }

        float normalizedTime = animDuration > 0.0f ? elapsedTime / animDuration : 1.0f;

        UpdateTween(tweenX, ApplyXAnim, normalizedTime);
        UpdateTween(tweenY, ApplyYAnim, normalizedTime);

        if (elapsedTime == animDuration)
        {
            // Because Stop resets elapsedTime, calling Play after the tween has finished replays
            // it from the start.
            Stop();

            if (onFinished != null)
            {
                // Stop runs before the callback, so a restart called from inside onFinished
                // stays in effect.
                onFinished(this);
            }
        }
    }

    /// <summary>
    /// Play the tweener.
    /// </summary>
    public void Play()
    {
        enabled = true;
    }

    /// <summary>
    /// Stops playing the twener.
    /// </summary>
    public void Pause()
    {
        enabled = false;
    }

    /// <summary>
    /// Stops the tweener, but this also resets the time elapsed.
    /// </summary>
    public void Stop()
    {
        enabled = false;
        elapsedTime = 0.0f;
    }

    /// <summary>
    /// Unified method to handle tweening.
    /// </summary>
    /// <param name="data">Pass the tween data.</param>
    /// <param name="callback">Assign an <see cref="System.Action"/> method that will receive the tween value based on the axis.</param>
    /// <param name="normalizedTime">Elapsed time relative to the duration.</param>
    private void UpdateTween(TweenCurveData data, Action<float> callback, float normalizedTime)
    {
        if (data.isEnabled)
        {
            // The curve's output, not the time itself, is what the subclass receives.
            float curveValueX = data.curve.Evaluate(normalizedTime);
            callback(curveValueX);
        }
    }

    /// <summary>
    /// Begin reuses the first existing component of type T, whatever its Identifier, and adds one
    /// only if there is none.
    /// </summary>
    public static T Begin<T>(GameObject tweenObj, float duration) where T: TweenerAnimationCurve
    {
        T comp = tweenObj.GetComponent<T>();
        if (comp == null)
        {
            comp = tweenObj.AddComponent<T>();
        }

        // Both axes are set back to enabled linear curves. Any curves set in the inspector are
        // discarded.
        comp.tweenX.Reset();
        comp.tweenY.Reset();
        comp.elapsedTime = 0.0f;
        comp.animDuration = duration;
        comp.Play();

        return comp;
    }
    
    /// <summary>
    /// Container class for tween data.
    /// </summary>
    [System.Serializable]
    public class TweenCurveData
    {
        /// <summary>
        /// Enables/disables tweening the GameObject.
        /// </summary>
        public bool isEnabled = true;

        /// <summary>
        /// Animation curve reference for tweening.
        /// </summary>
        public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);

        public void Reset()
        {
            isEnabled = true;
            curve = AnimationCurve.Linear(0, 0, 1, 1);
        }
    }

    /// <summary>
    /// Do the tweening for the X-Axis.
    /// </summary>
    /// <param name="lerpValue">Normalized lerp value for the animation curve's default range.</param>
    protected abstract void ApplyXAnim(float lerpValue);

    /// <summary>
    /// Do the tweening for the Y-Axis.
    /// </summary>
    /// <param name="lerpValue">Normalized lerp value for the animation curve's default range.</param>
    protected abstract void ApplyYAnim(float lerpValue);
}
