/*
 * Tweens a RectTransform's sizeDelta between fromSize and toSize, with the base tweener writing
 * each axis separately.
 */
using UnityEngine;

/// <summary>
/// Tween the RectTransform's width and height size.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class TweenRectTransformSize : TweenerAnimationCurve
{
    public Vector2 fromSize = Vector2.zero;

    public Vector2 toSize = Vector2.zero;

    private RectTransform cachedRectTrans;

    private void Awake()
    {
        // RequireComponent ensures this cast succeeds.
        cachedRectTrans = transform as RectTransform;
    }

    protected override void ApplyXAnim(float lerpValue)
    {
        // Reads the current sizeDelta and changes only x, so the Y tween or other code keeps
        // control of the other component.
        Vector2 size = cachedRectTrans.sizeDelta;
        size.x = gtHelpers.UnboundedLerp (fromSize.x, toSize.x, lerpValue);
        cachedRectTrans.sizeDelta = size;
    }

    protected override void ApplyYAnim(float lerpValue)
    {
        Vector2 size = cachedRectTrans.sizeDelta;
        size.y = gtHelpers.UnboundedLerp(fromSize.y, toSize.y, lerpValue);
        cachedRectTrans.sizeDelta = size;
    }
}
