/*
 * Keeps a social group's basic data in a private struct behind pass-through properties, alongside
 * its limits, counters and lists of members, invitations, bans and kicks, and renders everything
 * except kickCooldown as text.
 */
using System.Collections.Generic;

public class gtSocialGroup
{
	public string Id
	{
		get
		{
			return this.data.Id;
		}
		set
		{
			this.data.Id = value;
		}
	}

	public string Name
	{
		get
		{
			return this.data.Name;
		}
		set
		{
			this.data.Name = value;
		}
	}

	public string Slogan
	{
		get
		{
			return this.data.Slogan;
		}
		set
		{
			this.data.Slogan = value;
		}
	}

	public string LeaderId
	{
		get
		{
			return this.data.LeaderId;
		}
		set
		{
			this.data.LeaderId = value;
		}
	}

	public bool isPrivate
	{
		get
		{
			return this.data.isPrivate;
		}
		set
		{
			this.data.isPrivate = value;
		}
	}

	/// <summary>
	/// Starts with the struct's own dump, then prints each count and one tab-indented id per entry
	/// under each heading; all four lists must be non-null or foreach throws.
	/// </summary>
	public override string ToString()
	{
		string text = this.data + "\n";
		text = text + "MaxMembers: " + this.MaxMembers + "\n";
		text = text + "GigsCompleted: " + this.GigsCompleted + "\n";
		text += "Members: \n";
		foreach (SocialGroupMember socialGroupMember in this.Members)
		{
			text = text + "\t" + socialGroupMember.FriendId + "\n";
		}
		text += "Invitations: \n";
		foreach (SocialGroupInvite socialGroupInvite in this.Invitations)
		{
			text = text + "\t" + socialGroupInvite.playerId + "\n";
		}
		text += "Banned: \n";
		foreach (string str in this.bannedPlayers)
		{
			text = text + "\t" + str + "\n";
		}
		text += "Kicked: \n";
		foreach (KickedGroupMember kickedGroupMember in this.kickedPlayers)
		{
			text = text + "\t" + kickedGroupMember.FriendId + "\n";
		}
		return text;
	}

	public int MaxMembers;

	public int GigsCompleted;

	public int kickCooldown;

	public List<SocialGroupMember> Members;

	public List<SocialGroupInvite> Invitations;

	public List<string> bannedPlayers;

	public List<KickedGroupMember> kickedPlayers;

	/// <summary>
	/// Because this is a field rather than a property returning a copy, the property setters above
	/// change the stored struct in place.
	/// </summary>
	private gtSocialGroupData data;
}
