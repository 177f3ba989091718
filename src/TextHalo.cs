/*
 * Shows a floating text, with an optional icon, at a given position and animates it away: icon and
 * text each rise by yOffset and fade to zero alpha over timeToFinish, and the object destroys
 * itself when the text fade ends.
 */
using UnityEngine;
using pellaNo.UI;
using pellaNo;

public class TextHalo : MonoBehaviour
{
    public GameObject iconContainer;
    public gtImage icon;
    public gtUIText text;
    public double timeToFinish = 1000;
    public float yOffset = 100f;

    public void Initialize(Vector3 pos, string textString, Color textColor, Sprite spr)
    {
        transform.position = pos;
        text.SetText(textString);
        text.color = textColor;

        if (spr == null)
        {
            iconContainer.SetActive(false);
        }
        else
        {
            // On screens using 2x assets the icon comes from CustIconCache, looked up by the
            // sprite's name with the original sprite passed along.
            if (gtScreen.Use2xAssets())
            {
                icon.sprite = GameManager.Instance.GetGtComponent<CustIconCache>().GetIconFromCache(spr.name, spr);
            }
            else
            {
                icon.sprite = spr;
            }
            icon.SetNativeSize();
        }

        gtTweener.AddTween(icon, timeToFinish, gtTweener.ProgressStyle.Linear).TweenY(transform.position.y + yOffset);
        gtTweener.AddTween(icon, timeToFinish, gtTweener.ProgressStyle.Linear).TweenAlpha(0);
        gtTweener.AddTween(text, timeToFinish, gtTweener.ProgressStyle.Linear).TweenY(transform.position.y + yOffset);
        // Only this last tween carries the callback, so RemoveSelf runs once, when the text fade
        // finishes.
        gtTweener.AddTween(text, timeToFinish, gtTweener.ProgressStyle.Linear).TweenAlpha(0).WithCallback(RemoveSelf);
    }

    public void RemoveSelf(gtTweenEvent pEvent)
    {
        Destroy(this.gameObject);
    }
}
