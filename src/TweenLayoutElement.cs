/*
 * Tweens a LayoutElement's minimum width and height between fromMinSize and toMinSize, with the
 * base tweener passing each axis its curve value.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tween the LayoutElement's width and height size. 
/// <b>Dependencies: UnityEngine.UI.LayoutElement component</b> 
/// </summary>
public class TweenLayoutElement : TweenerAnimationCurve
{
    public Vector2 fromMinSize = Vector2.zero;

    public Vector2 toMinSize = Vector2.zero;

    private LayoutElement layoutElement;

    private void Awake()
    {
        // This looks only on the same GameObject; without a LayoutElement the field stays null
        // when the Apply methods run.
        layoutElement = GetComponent<LayoutElement>();
    }

    protected override void ApplyXAnim(float lerpValue)
    {
        layoutElement.minWidth = gtHelpers.UnboundedLerp(fromMinSize.x, toMinSize.x, lerpValue);
    }

    protected override void ApplyYAnim(float lerpValue)
    {
        layoutElement.minHeight = gtHelpers.UnboundedLerp(fromMinSize.y, toMinSize.y, lerpValue);
    }
}
