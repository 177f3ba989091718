/*
 * Fills a leaderboard promo screen with krew standings and member points, and keeps it current
 * while it is shown. Init sets the header, fills the plates once from the given data, then
 * subscribes UpdateText to the promo server's leaderboard responses. Deactivate removes that
 * subscription, so calls should pair Init with Deactivate. UpdateText maps entries onto the
 * serialized plate arrays by position and highlights the local player's group and row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.UI;

public class LeaderboardPromoScreen : MonoBehaviour
{
	[Serializable]
	public struct KrewPlate
	{
		public gtUIText placement;

		public gtUIText name;

		public gtUIText pointsBehind;

		public GameObject blueBacking;
	}

	[Serializable]
	public struct MemberPlate
	{
		public GameObject container;

		public gtUIText placement;

		public gtUIText name;

		public gtUIText points;
	}

	[SerializeField]
	private gtUIText headerText;

	[SerializeField]
	private Color memberTextColor;

	[SerializeField]
	private Color playerTextColor;

	[SerializeField]
	private KrewPlate[] krewPlates;

	[SerializeField]
	private MemberPlate[] memberPlates;

	public void Init(string header, GvgLeaderboardData leaderboardData)
	{
		this.headerText.SetText(header);
		this.UpdateText(leaderboardData);
		PromoManager promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
		if (promoManager.GvgServer != null)
		{
			// Unsubscribing before subscribing keeps repeated Init calls from adding UpdateText to
			// the event more than once.
			promoManager.GvgServer.OnLeaderboardResponse -= new Action<GvgLeaderboardData>(this.UpdateText);
			promoManager.GvgServer.OnLeaderboardResponse += new Action<GvgLeaderboardData>(this.UpdateText);
		}
	}

	public void Deactivate()
	{
		PromoManager promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
		if (promoManager.GvgServer != null)
		{
			promoManager.GvgServer.OnLeaderboardResponse -= new Action<GvgLeaderboardData>(this.UpdateText);
		}
	}

	private void UpdateText(GvgLeaderboardData leaderboardData)
	{
		GroupManager groupManager = GameManager.Instance.GetGtComponent<GroupManager>();
		// Stays empty when no group is joined, so the highlight check below cannot match the id of
		// a real joined group.
		string joinedGroupId = string.Empty;
		if (groupManager.JoinedGroup != null)
		{
			joinedGroupId = groupManager.JoinedGroup.Id;
		}
		int index = 0;
		// Plates are filled in the dictionary's enumeration order; groups beyond the plate count
		// are skipped, but index still advances.
		foreach (KeyValuePair<string, MatchedGroup> group in leaderboardData.MatchedGroups)
		{
			if (this.krewPlates.Length > index)
			{
				if (group.Key == joinedGroupId)
				{
					this.krewPlates[index].placement.Colour = this.playerTextColor;
					this.krewPlates[index].blueBacking.SetActive(true);
				}
				else
				{
					this.krewPlates[index].placement.Colour = this.memberTextColor;
					this.krewPlates[index].blueBacking.SetActive(false);
				}
				this.krewPlates[index].name.SetText(group.Value.Name);
				// For example, 1200 points shows as "1200 points".
				this.krewPlates[index].pointsBehind.SetText(group.Value.Points + " points");
			}
			index++;
		}
		// All member rows are hidden first, so only the rows filled below end up visible and rows
		// beyond the entry count stay hidden.
		for (int i = 0; i < this.memberPlates.Length; i++)
		{
			this.memberPlates[i].container.SetActive(false);
		}
		NPCManager npcManager = GameManager.Instance.GetGtComponent<NPCManager>();
		string playerId = GameManager.Instance.GetGtComponent<Player>().PlayerId;
		index = 0;
		foreach (KeyValuePair<string, int> member in leaderboardData.KrewPoints)
		{
			if (this.memberPlates.Length > index)
			{
				this.memberPlates[index].container.SetActive(true);
				this.memberPlates[index].points.SetText(member.Value.ToString());
				// The local player's row takes its display name from the variable table; every
				// other key is resolved as an NPC id.
				if (member.Key == playerId)
				{
					this.memberPlates[index].name.SetText(GameManager.Instance.GetGtComponent<VariableTable>().GetString("player_name"));
					this.memberPlates[index].name.Colour = this.playerTextColor;
					this.memberPlates[index].points.Colour = this.playerTextColor;
					this.memberPlates[index].placement.Colour = this.playerTextColor;
				}
				else
				{
					this.memberPlates[index].name.SetText(npcManager.GetNPCName(member.Key));
					this.memberPlates[index].name.Colour = this.memberTextColor;
					this.memberPlates[index].points.Colour = this.memberTextColor;
					this.memberPlates[index].placement.Colour = this.memberTextColor;
				}
			}
			index++;
		}
	}
}
