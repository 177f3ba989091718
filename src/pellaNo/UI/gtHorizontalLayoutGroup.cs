using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

namespace pellaNo.UI
{
	/// <summary>
	/// Base for layout groups that can weight each child's size and step by its local scale on the
	/// layout axis, or fall back to the stock Unity calculation.
	/// </summary>
	public abstract class gtHoVLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		/// <summary>
		/// Should we use scale calculation, or default unity layoutgroup calculations.
		/// </summary>
		[SerializeField] protected bool useScaleCalculation = true;

		public bool UseScaleCalculation { get { return useScaleCalculation; } }

		/// <summary>
		/// Calculate the layout element properties for this layout element along the given axis.
		/// </summary>
		/// <param name="axis">The axis to calculate for. 0 is horizontal and 1 is vertical.</param>
		/// <param name="isVertical">Is this group a vertical group?</param>
		protected void CalcAlongAxisScaled(int axis, bool isVertical)
		{
			float combinedPadding = (axis == 0 ? padding.horizontal : padding.vertical);

			float totalMin = combinedPadding;
			float totalPreferred = combinedPadding;
			float totalFlexible = 0;

			// True when this axis is across the stacking direction: a horizontal group (isVertical
			// false) on axis 1, or a vertical group on axis 0.
			bool alongOtherAxis = (isVertical ^ (axis == 1));
			for (int i = 0; i < rectChildren.Count; i++)
			{
				RectTransform child = rectChildren[i];
				float childScale = (axis == 0 ? child.localScale.x : child.localScale.y);
				float min = LayoutUtility.GetMinSize(child, axis);
				float preferred = LayoutUtility.GetPreferredSize(child, axis);
				float flexible = LayoutUtility.GetFlexibleSize(child, axis);

				// Force-expand makes every child at least 1 flexible; the child's scale is
				// applied when the totals are summed.
				if ((axis == 0 ? childForceExpandWidth : childForceExpandHeight))
					flexible = Mathf.Max(flexible, 1);

				//Our layout should be along the other axis
				if (alongOtherAxis)
				{
					// Across the stacking axis each child's size is scaled before it is compared
					// with the running maximum, so the scale applies only to that child.
					totalMin = Mathf.Max(min * childScale + combinedPadding, totalMin);
					totalPreferred = Mathf.Max(preferred * childScale + combinedPadding, totalPreferred);
					totalFlexible = Mathf.Max(flexible * childScale, totalFlexible);
				}
				else //We are stacking along the current axis
				{
					// Along the stacking axis each child adds its scaled size plus one unscaled
					// spacing: min 100, spacing 10, scale 0.5 adds 60.
					totalMin += min * childScale + spacing;
					totalPreferred += preferred * childScale + spacing;

					// Increment flexible size with element's flexible size.
					totalFlexible += flexible * childScale;
				}
			}

			//Deal with overlap (all the extra padding added). Remove it for vertical and revert back to the 'alongOtherAxis' (prob. largest value)
			if (!alongOtherAxis && rectChildren.Count > 0)
			{
				// One spacing too many was added for the last child; it is removed here.
				totalMin -= spacing;
				totalPreferred -= spacing;
			}
			// Preferred must never be smaller than min for the layout system.
			totalPreferred = Mathf.Max(totalMin, totalPreferred);
			SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
		}

		/// <summary>
		/// Set the positions and sizes of the child layout elements for the given axis.
		/// </summary>
		/// <param name="axis">The axis to handle. 0 is horizontal and 1 is vertical.</param>
		/// <param name="isVertical">Is this group a vertical group?</param>
		protected void SetChildrenAlongAxisScaled(int axis, bool isVertical)
		{
			float size = (axis == 0 ? rectTransform.rect.size.x : rectTransform.rect.size.y);

			//we are doing along the other axis 
			bool alongOtherAxis = isVertical ^ (axis == 1);

			if (alongOtherAxis)
			{
				float innerSize = size - (axis == 0 ? padding.horizontal : padding.vertical);
				for (int i = 0; i < rectChildren.Count; i++)
				{
					RectTransform child = rectChildren[i];
					float childScale = (axis == 0 ? child.localScale.x : child.localScale.y);
					float min = LayoutUtility.GetMinSize(child, axis);
					float preferred = LayoutUtility.GetPreferredSize(child, axis);
					float flexible = LayoutUtility.GetFlexibleSize(child, axis);

                    if ((axis == 0 ? childForceExpandWidth : childForceExpandHeight))
						flexible = Mathf.Max(flexible, 1);

					// Fit the inner size between min and either the full rect size (flexible) or
					// preferred, then divide by scale so the scaled result fills that space; a
					// scale of 0 keeps the unscaled space.
					float requiredSpace = Mathf.Clamp(innerSize, min, flexible > 0 ? size : preferred);
                	float scalar = childScale != 0 ? requiredSpace / childScale : requiredSpace;

                    float startOffset = GetStartOffset(axis, scalar);
                    SetChildAlongAxis(child, axis, startOffset, scalar);
				}
			}
			else
			{
				float pos = (axis == 0 ? padding.left : padding.top);
				// With nothing flexible and spare room, the start is shifted by the child
				// alignment instead of beginning at the padding edge.
				if (GetTotalFlexibleSize(axis) == 0 && GetTotalPreferredSize(axis) < size)
					pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? padding.horizontal : padding.vertical));

				float minMaxLerp = 0;
				// Fraction between min and preferred that fits the rect; skipped when both totals
				// are equal to avoid dividing by zero.
				if (GetTotalMinSize(axis) != GetTotalPreferredSize(axis))
					minMaxLerp = Mathf.Clamp01((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)));

				float scaleFactor = 0;
				if (size > GetTotalPreferredSize(axis))
				{
					if (GetTotalFlexibleSize(axis) > 0)
					{
						//this is our difference from base calls
						//so we can alter how the space is used...
						scaleFactor = ((size - GetTotalPreferredSize(axis))) / GetTotalFlexibleSize(axis);
					}
				}

				for (int i = 0; i < rectChildren.Count; i++)
				{
					RectTransform child = rectChildren[i];
					float childScale = (axis == 0 ? child.localScale.x : child.localScale.y);
					float pivot = (axis == 0 ? child.pivot.x : child.pivot.y);
					float min = LayoutUtility.GetMinSize(child, axis);
					float preferred = LayoutUtility.GetPreferredSize(child, axis);
					float flexible = LayoutUtility.GetFlexibleSize(child, axis);

					if ((axis == 0 ? childForceExpandWidth : childForceExpandHeight))
						flexible = Mathf.Max(flexible, 1);

					float scalarValue = Mathf.Lerp(min, preferred, minMaxLerp);
					scalarValue += flexible * scaleFactor;

					//Set the child scaled..

					SetChildAlongAxis(child, axis, pos, scalarValue);


					//Correct the anchored position..  
					
					if (axis == 0)  //horizontal Alignment?
					{
						// Both branches of the inner test read width, since axis is already 0
						// here; shifts left by the pivot part of the width that scaling removes, so
						// an unscaled child (scale 1) is not moved.
						float sizeDelta = (axis == 0 ? child.rect.width : child.rect.width) * pivot * (1 - childScale);
						child.anchoredPosition = new Vector2(child.anchoredPosition.x - sizeDelta, child.anchoredPosition.y);
					}
                  	else
                   	{
						// Vertical correction uses (1 - scale), so an unscaled child (scale 1) is
						// not moved.
						float sizeDelta = child.rect.height * (1 - pivot) * (1-childScale);
						child.anchoredPosition = new Vector2(child.anchoredPosition.x, child.anchoredPosition.y + sizeDelta);
					}

					// Advance by the child's scaled size so the next child sits against its
					// visible edge.
					pos += scalarValue * childScale + spacing;  //exchanging x for x * childscale...
				}

			}
		}
	}


	[AddComponentMenu("Layout/Horizontal Layout Group", 150)]
	public class gtHorizontalLayoutGroup : gtHoVLayoutGroup
	{
		/// <summary>
		/// Called by the layout system. Also see ILayoutElement
		/// </summary>
		/// <remarks>
		/// Also see ILayoutElement
		/// </remarks>
		public override void CalculateLayoutInputHorizontal()
		{
			// Only the horizontal pass calls the base, which gathers rectChildren for both passes;
			// the vertical pass relies on that having run first.
			base.CalculateLayoutInputHorizontal();
			if (useScaleCalculation)
			{
				// Both axes pass isVertical false because this group stacks horizontally.
				CalcAlongAxisScaled(0, false);
			}
			else
			{
				CalcAlongAxis(0, false);
			}
		}

		/// <summary>
		/// Called by the layout system. Also see ILayoutElement
		/// </summary>
		/// <remarks>
		/// Also see ILayoutElement
		/// </remarks>
		public override void CalculateLayoutInputVertical()
		{
			if (useScaleCalculation)
			{
				CalcAlongAxisScaled(1, false);
			}
			else
			{
				CalcAlongAxis(1, false);
			}
		}

		/// <summary>
		/// Called by the layout system. Also see ILayoutElement
		/// </summary>
		/// <remarks>
		/// Also see ILayoutElement
		/// </remarks>
		public override void SetLayoutHorizontal()
		{
			if (useScaleCalculation)
			{
				SetChildrenAlongAxisScaled(0, false);
			}
			else
			{
				SetChildrenAlongAxis(0, false);
			}
		}

		/// <summary>
		/// Called by the layout system. Also see ILayoutElement
		/// </summary>
		/// <remarks>
		/// Also see ILayoutElement
		/// </remarks>
		public override void SetLayoutVertical()
		{
			if (useScaleCalculation)
			{
				SetChildrenAlongAxisScaled(1, false);
			}
			else
			{
				SetChildrenAlongAxis(1, false);
			}
		}
	}
}
