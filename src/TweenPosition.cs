using UnityEngine;

/// <summary>
/// Tweens GameObject using its Position.
/// Do not use this directly. Please use child classes for this instead.
/// </summary>
public abstract class TweenPosition : TweenerAnimationCurve
{
    /// <summary>
    /// Reference position for when we are starting the tween.
    /// </summary>
    protected abstract Vector3 FromPosition { get; }

    /// <summary>
    /// Reference position for when we are ending the tween.
    /// </summary>
    protected abstract Vector3 ToPosition { get; }

    protected override void ApplyXAnim(float lerpValue)
    {
        // Only one axis of the world position is overwritten. Z and the other axis keep their
        // current values, so each axis can be disabled or given its own curve.
        Vector3 pos = transform.position;
        pos.x = gtHelpers.UnboundedLerp(FromPosition.x, ToPosition.x, lerpValue);
        transform.position = pos;
    }

    protected override void ApplyYAnim(float lerpValue)
    {
        Vector3 pos = transform.position;
        pos.y = gtHelpers.UnboundedLerp(FromPosition.y, ToPosition.y, lerpValue);
        transform.position = pos; 
    }
}
