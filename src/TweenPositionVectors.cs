using UnityEngine;

/// <summary>
/// Tweens UI element's Position using Vector3 values.
/// </summary>
public class TweenPositionVectors : TweenPosition
{
    /// <summary>
    /// Source Position.
    /// </summary>
    public Vector3 fromPosition = Vector3.zero;

    /// <summary>
    /// Target Position.
    /// </summary>
    public Vector3 toPosition = Vector3.zero;

    /// <summary>
    /// Start position for the <see cref="TweenPosition"/>.
    /// </summary>
    protected override Vector3 FromPosition
    {
        get
        {
            return fromPosition;
        }
    }

    /// <summary>
    /// End position for the <see cref="TweenPosition"/>.
    /// </summary>
    protected override Vector3 ToPosition
    {
        get 
        { 
            return toPosition; 
        }
    }

    /// <summary>
    /// The endpoints are fixed values and do not follow any object. The fields are public, so
    /// changing them mid-tween takes effect on the next frame.
    /// </summary>
    public static TweenPositionVectors Begin(GameObject tweenObj, float duration, Vector3 from, Vector3 to)
    {
        TweenPositionVectors comp = Begin<TweenPositionVectors>(tweenObj, duration);
        // These values are assigned after Begin enables the component. The first Update still sees
        // them, because it runs later.
        comp.fromPosition = from;
        comp.toPosition = to;
        return comp;
    }
}
