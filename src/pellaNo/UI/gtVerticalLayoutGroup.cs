/*
 * Vertical layout group that passes axis 0 for the horizontal methods and axis 1 for the vertical
 * ones, with true, to the base calculation and placement methods. It picks the scaled variants
 * when useScaleCalculation is set.
 */
using UnityEngine;

namespace pellaNo.UI
{
  [AddComponentMenu("Layout/Vertical Layout Group", 151)]
  public class gtVerticalLayoutGroup : gtHoVLayoutGroup
  {
      public gtVerticalLayoutGroup() : base() {}

    public override void CalculateLayoutInputHorizontal()
    {
      // Unity runs this before CalculateLayoutInputVertical, so base work done here is already in
      // place for the vertical pass.
      base.CalculateLayoutInputHorizontal();

      if (useScaleCalculation)
        CalcAlongAxisScaled(0, true);
      else
        CalcAlongAxis(0, true);
    }

    public override void CalculateLayoutInputVertical()
    {
      if (useScaleCalculation)
        CalcAlongAxisScaled(1, true);
      else
        CalcAlongAxis(1, true);
    }

    public override void SetLayoutHorizontal()
    {
      if (useScaleCalculation)
        SetChildrenAlongAxisScaled(0, true);
      else
        SetChildrenAlongAxis(0, true);
    }

    public override void SetLayoutVertical()
    {
      if (useScaleCalculation)
        SetChildrenAlongAxisScaled(1, true);
      else
        SetChildrenAlongAxis(1, true);
    }
  }
}
