/*
 * Shows a score as a row of star images, with an optional circle image per star.
 * SetProjectProgress derives the count from the project's progress ratio, while SetFilledStars
 * takes the count directly. Both fill the first N stars completely and empty the rest, and either
 * can be called any time. starCircles may be shorter than stars, so every circle access is guarded
 * by its count.
 */
using UnityEngine;
using System.Collections.Generic;
using pellaNo.Manager;
using pellaNo.UI;

public class ProjectFinalStarsUI : MonoBehaviour {
	public List<gtImage> stars = new List<gtImage>();
    public List<gtImage> starCircles = new List<gtImage>();

    public void SetProjectProgress(ProjectManager.ProjectInstance projectInstance) {
		
		float tmpPerf = 0.0f;
		if (projectInstance.IsDate) { //if the project is a date
			tmpPerf = (float)projectInstance.Progress/(float)projectInstance.DateData.TargetPerformance;
		} else {
			tmpPerf = (float)projectInstance.Progress / (float)projectInstance.ProjectRole.TargetPerformance;	
		}
		// With 5 stars and progress 0.5, 2.5 truncates to 2 full stars; this view never shows a
		// partial star. Progress over the target can make numStars exceed stars.Count, which the
		// index check guards.
		float numStarsAsFloat = stars.Count * tmpPerf;

		int numStars = (int)numStarsAsFloat;
		for (int i = 0; i < numStars; i++) {
			if (i < stars.Count) {
				stars[i].fillAmount = 1.0f;
				if (numStars <= 2)//Make project fame red for projects rated 2 or less  
                {
                    stars[i].Colour = gtHelpers.Colour_FromHexString("ff0000ff");
                }
            }
            if (starCircles.Count > i)
            {
                starCircles[i].gameObject.SetActive(true);
            }
        }
		// When every star is full, or more stars were earned than exist, nothing is emptied.
		int numEmptyStars = stars.Count - numStars;
		if (numEmptyStars > 0) {
			for (int i = numStars; i < stars.Count; i++) {
				stars[i].fillAmount = 0.0f;
                if (starCircles.Count > i)
                {
                    starCircles[i].gameObject.SetActive(false);
                }
            }
		}
	}
	
	public void SetFilledStars(int numStars) {
		// Unlike SetProjectProgress, this method never changes the star colour.
		for (int i = 0; i < numStars; i++) {
			if (i < stars.Count) {
				stars[i].fillAmount = 1.0f;
			}
            if (starCircles.Count > i)
            {
                starCircles[i].gameObject.SetActive(true);
            }
        }

		for (int i = numStars; i < stars.Count; i++) {
			stars[i].fillAmount = 0.0f;
            if (starCircles.Count > i)
            {
                starCircles[i].gameObject.SetActive(false);
            }
        }
	}
		
}
