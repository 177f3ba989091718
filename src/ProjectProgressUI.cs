/*
 * Live display for a running project or date: a remaining-time clock next to a shortened name, and
 * stars or hearts filled by progress. Initialize must run before the first Update, because Refresh
 * reads the stored instance every frame. Initialize chooses which icon and circle lists are active
 * and sets the name and type icon.
 */
using UnityEngine;
using System.Collections.Generic;
using pellaNo;
using pellaNo.Manager;
using pellaNo.UI;

public class ProjectProgressUI : MonoBehaviour {
	// Member variables 
	ProjectManager.ProjectInstance projectInstance;
	string projectName = string.Empty;
	List<gtImage> activeIcons = new List<gtImage>();
	List<gtImage> activeCircles = new List<gtImage>();

	// Serialized properties
	[SerializeField] gtUIText locationText;
	[SerializeField] gtImage projectIcon;
	[SerializeField] GameObject starsContainer;
	[SerializeField] GameObject heartsContainer;

	[SerializeField] List<gtImage> stars = new List<gtImage>();
	[SerializeField] List<gtImage> starCircles = new List<gtImage>();
	[SerializeField] List<gtImage> hearts = new List<gtImage>();
	[SerializeField] List<gtImage> heartCircles = new List<gtImage>();

	// Member functions
	void Start() {
        // Start runs before the first Update, so even when Initialize came first, the active icons
        // are cleared once here and refilled by the next Refresh.
        for (int i = 0; i < activeIcons.Count; i++)
        {
            activeIcons[i].fillAmount = 0.0f;
            if (activeCircles.Count > i)
            {
                activeCircles[i].gameObject.SetActive(false);
            }
        }
	}

	void Update () {
		Refresh();
	}

	public void Initialize(ProjectManager.ProjectInstance projectInstance) {
		this.projectInstance = projectInstance;
		if (projectInstance.IsDate) { //if the project is a date
			projectName = "On a date with " + GameManager.Instance.GetGtComponent<NPCManager>().GetNPCName(projectInstance.DateNpcId);
			starsContainer.SetActive(false);
			heartsContainer.SetActive(true);
			activeIcons = hearts;
            activeCircles = heartCircles;
		} else {
			projectName = projectInstance.ProjectTitle;
			starsContainer.SetActive(true);
			heartsContainer.SetActive(false);
			activeIcons = stars;
            activeCircles = starCircles;
		}

		// Target an arbitrary char number that could fit in 1 line before adding trailing dots
		if (projectName.Length > 13) {
			// A 20-character name becomes its first 13 characters plus "...", giving 16
			// characters.
			projectName = projectName.Remove(13) + "...";
		}

		if (projectIcon) {
			ProjectManager projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();

			ProjectManager.TypeIconDefinition iconDefinition = null;
			iconDefinition = projectManager.GetTypeIcon(projectInstance.ProjectDefinition);

			// Set sprite
			if (null != iconDefinition && null != iconDefinition.Sprite1xSmall) {
				// With 2x assets, the sprite is looked up through the icon cache under the
				// sprite's name, with the small sprite passed along.
				if (gtScreen.Use2xAssets()) {
					projectIcon.sprite = GameManager.Instance.GetGtComponent<CustIconCache>().GetIconFromCache(iconDefinition.Sprite1xSmall.name, iconDefinition.Sprite1xSmall);
				} else {
					projectIcon.sprite = iconDefinition.Sprite1xSmall;
				}
				projectIcon.SetNativeSize();
			}
		}

		Refresh();
    }

	void Refresh () {
		// Calculate remaining time in seconds and convert to a clock display in minutes and seconds
		int remainingActualSeconds = 0;
		if (projectInstance.IsDate) {
			// The remaining time is start plus duration minus now. Starting at 1000 with 600
			// seconds, at 1300 this gives 300; after the end it goes negative and is clamped to 0
			// below.
			remainingActualSeconds = (int)projectInstance.StartTime + projectInstance.DateData.Duration - (int)gtTime.SecondsSince1970(false);
		} else {
			remainingActualSeconds = (int)projectInstance.StartTime+projectInstance.ProjectRole.TimeSeconds - (int)gtTime.SecondsSince1970(false);
		}
		remainingActualSeconds = remainingActualSeconds < 0 ? 0 : remainingActualSeconds;
		string remainingClockTimeString = gtHelpers.SecondsAsClockString((uint)remainingActualSeconds);

		// Set new text
		locationText.SetText(string.Format("{0} {1}", remainingClockTimeString, projectName));

		// Update stars
		float tmpPerf = 0.0f;
		if (projectInstance.IsDate) { //if the project is a date
			tmpPerf = (float)projectInstance.Progress/(float)projectInstance.DateData.TargetPerformance;
		} else {
			tmpPerf = (float)projectInstance.Progress / (float)projectInstance.ProjectRole.TargetPerformance;
		}
		// With 5 icons and progress 0.62, the value is 3.1: three full icons and a fourth filled
		// to 0.1. Icons past the partial one are not reset here and keep their earlier fill.
		float numStarsAsFloat = activeIcons.Count * tmpPerf;
		
		int numStars = (int)numStarsAsFloat;
		for (int i = 0; i < numStars; i++) {
			if (i < activeIcons.Count) {
				activeIcons[i].fillAmount = 1.0f;
			}
            if (i < activeCircles.Count)
            {
                activeCircles[i].gameObject.SetActive(true);
            }
        }

        // At or above the target, numStars reaches the icon count, so there is no partial icon to
        // set.
        if (numStars < activeIcons.Count) {
			activeIcons[numStars].fillAmount = (numStarsAsFloat-numStars);
		}
    }
}
