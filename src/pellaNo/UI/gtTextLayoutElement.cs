using UnityEngine;
using UnityEngine.UI;

namespace pellaNo.UI
{
  /// <summary>
  /// Used to control the minimum width of text UIObjects. This will allow content to properly size based on text measurments.
  /// 
  /// \note This may not work properly with other components that effect the gtUIText \a elementRect.
  /// </summary>
  [RequireComponent(typeof(gtUIText))]
  [RequireComponent(typeof(LayoutElement))]
  [ExecuteInEditMode]
  public class gtTextLayoutElement : MonoBehaviour
  {
    /// <summary>
    /// The gtUIText component.
    /// </summary>
    gtUIText text;

    /// <summary>
    /// The UnityEngine.UI.LayoutElement to manipulate for dynamically by this pellaNo object.
    /// </summary>
    LayoutElement layoutElement;

    [SerializeField] float padding;


    // Use this for initialization
    void Start()
    {
      SetWidth();
    }

    /// <summary>
    /// Sets the layout min width to the text's preferred single-line width plus padding, so layouts
    /// size to the measured text.
    /// </summary>
    void SetWidth()
    {
      if (text == null)
      {
        text = GetComponent<gtUIText>();
      }

      if (layoutElement == null)
      {
        layoutElement = GetComponent<LayoutElement>();
      }

      if (text != null && layoutElement != null)
      {
        // A width of zero with the current height gives the generator no width limit, so it
        // measures the natural line width.
        TextGenerationSettings currentSettings = text.GetGenerationSettings(new Vector2(0.0f, text.GetComponent<RectTransform>().sizeDelta.y));

        // Padding is added before scaling, so it scales with the object. For example, 120 text, 10
        // padding and scale 2 give 260.
        float adjWidth = (text.cachedTextGenerator.GetPreferredWidth(text.text, currentSettings) + padding) * transform.localScale.x;

        // Adjust minWidth based on screen scaling.
        // This is arguably a hack, since it will break if you set a specific scale on a non-worldspace canvas.
        if (text.canvas && gtScreen.GetScreenScale() != gtScreen.ScreenScales.OneX)
        {
          // In the case of worldspace canvases, we assume our minHeight is correct and scale
          // the width according to our height. This allows us to maintain constant pixels per unit
          // for the text element
          if (text.canvas.renderMode == RenderMode.WorldSpace)
          {
            // This undoes the scale applied above. Min height is then taken from preferred height
            // over scale, keeping pixels per unit constant.
            adjWidth /= transform.localScale.x;
            layoutElement.minHeight = layoutElement.preferredHeight / transform.localScale.x;
          }
          // Non world-space elements are assumed to be dependant on the canvas
          // scale factor, so we just apply that simple scaling factor to the width.
          else
          {
            // On screen-space canvases the width is divided by the canvas scale factor, so the
            // layout works in unscaled units.
            adjWidth /= text.canvas.scaleFactor;
          }
        }

        layoutElement.minWidth = adjWidth;
      }
    }
  }
}
