/*
 * Fades a text element and its background together through one Alpha value, and starts hidden and
 * inactive when a background is assigned.
 */
using UnityEngine;

namespace pellaNo.UI
{
  public class gtTextTransitionObject : gtUIObject
  {
    public gtUIText displayText;
    public gtImage background;
    public override float Alpha
    {
      get
      {
        // The background is read first, then the text; the base value is used only when neither is
        // assigned, whereas the setter never writes it.
        if (background)
        {
          return background.Alpha;
        }
        else if (displayText)
        {
          return displayText.Alpha;
        }
        else
        {
          return base.Alpha;
        }
      }
      set
      {
        if (background != null)
        {
          background.Alpha = value;
        }
        if (displayText != null)
        {
          displayText.Alpha = value;
        }
      }
    }

#region MonoBehaviour calls
    protected override void Awake()
    {
      base.Awake();
      if (background)
      {
        this.background.Alpha = 0.0f;
        this.displayText.Alpha = 0.0f;
        this.gameObject.SetActive (false);
      }
    }
#endregion
  }
}
