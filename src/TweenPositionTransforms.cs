/*
 * Tweens world position between two Transforms whose positions are read anew every frame, so
 * moving either endpoint during the tween changes the path. Begin adds or reuses the component
 * through the base Begin, then assigns both endpoints through the null-checking properties.
 */
using UnityEngine;

/// <summary>
/// Tweens UI Element's Position using Transforms.
/// </summary>
public class TweenPositionTransforms : TweenPosition
{
    [SerializeField]
    private Transform fromTrans = null;

    [SerializeField]
    private Transform toTrans = null;

    public Transform FromTrans
    {
        get
        {
            return fromTrans;
        }
        set
        {
            // Null is logged and rejected and the previous transform is kept, so a null passed to
            // Begin leaves whatever was already assigned.
            if (value == null)
            {
                gtLogger.LogError("tween", "Attempted to set FromTrans to null.");
                return;
            }
            fromTrans = value;
        }
    }

    public Transform ToTrans
    {
        get
        {
            return toTrans;
        }
        set
        {
            if (value == null)
            {
                gtLogger.LogError("tween", "Attempted to set ToTrans to null.");
                return;
            }
            toTrans = value;
        }
    }

    /// <summary>
    /// Get the position of the source transform.
    /// </summary>
    protected override Vector3 FromPosition
    {
        get
        {
            return fromTrans.position;
        }
    }

    /// <summary>
    /// Get the position of the target transform.
    /// </summary>
    protected override Vector3 ToPosition
    {
        get 
        { 
            return toTrans.position; 
        }
    }

    public static TweenPositionTransforms Begin(GameObject tweenObj, float duration, Transform fromTrans, Transform toTrans)
    {
        TweenPositionTransforms comp = Begin<TweenPositionTransforms>(tweenObj, duration);
        // Endpoints are set after the base Begin has reset the curves, duration and elapsed time.
        comp.FromTrans = fromTrans;
        comp.ToTrans = toTrans;
        return comp;
    }
}
