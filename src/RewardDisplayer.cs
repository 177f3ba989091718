using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays out a set of rewards (or costs) as RewardUIItem rows under a container, one row per entry:
/// the icon of the currency and its amount. The row is copied from a RewardUIItem already placed in
/// the container (kept hidden as the template); a container without one uses the "RewardUIItem"
/// prefab from Resources.
/// </summary>
public class RewardDisplayer
{
	public const string TemplateResourcePath = "RewardUIItem";

	private const string GiftboxPrefix = "giftbox_";

	/// <summary>
	/// Rewards show as "+amount", costs (showAsReward false) as the plain amount. With clearExisting
	/// the rows left in the container by an earlier call are removed first. A giftbox reward named
	/// "giftbox_[id]" shows the giftbox icon.
	/// </summary>
	public void DisplayRewards(Dictionary<string, int> rewards, Transform container, bool showAsReward, bool clearExisting)
	{
		if (rewards == null || container == null)
		{
			return;
		}

		RewardUIItem template = FindTemplate(container);

		if (clearExisting)
		{
			RewardUIItem[] existing = container.GetComponentsInChildren<RewardUIItem>(true);
			for (int i = 0; i < existing.Length; i++)
			{
				if (existing[i] != template && existing[i].transform.parent == container)
				{
					existing[i].gameObject.SetActive(false);
					Object.Destroy(existing[i].gameObject);
				}
			}
		}

		if (template == null)
		{
			GameObject prefab = Resources.Load<GameObject>(TemplateResourcePath);
			if (prefab != null)
			{
				template = prefab.GetComponent<RewardUIItem>();
			}
		}

		if (template == null)
		{
			gtLogger.LogWarning("game", "RewardDisplayer: no reward item to copy under " + container.name);
			return;
		}

		foreach (KeyValuePair<string, int> reward in rewards)
		{
			if (string.IsNullOrEmpty(reward.Key))
			{
				continue;
			}

			RewardUIItem item = Object.Instantiate<RewardUIItem>(template);
			item.gameObject.SetActive(true);
			item.transform.SetParent(container);
			item.transform.localScale = Vector3.one;

			string iconId = reward.Key.StartsWith(GiftboxPrefix) ? "giftbox" : reward.Key;
			item.SetRewardIcon(iconId);
			item.RewardText = showAsReward ? string.Format("+{0}", reward.Value) : reward.Value.ToString();
		}
	}

	/// <summary>
	/// The first RewardUIItem placed inside the container; it is hidden, as it only serves as the
	/// pattern for the rows.
	/// </summary>
	private static RewardUIItem FindTemplate(Transform container)
	{
		for (int i = 0; i < container.childCount; i++)
		{
			RewardUIItem item = container.GetChild(i).GetComponent<RewardUIItem>();
			if (item != null && !item.gameObject.activeSelf)
			{
				return item;
			}
		}

		for (int i = 0; i < container.childCount; i++)
		{
			RewardUIItem item = container.GetChild(i).GetComponent<RewardUIItem>();
			if (item != null)
			{
				item.gameObject.SetActive(false);
				return item;
			}
		}

		return null;
	}
}
