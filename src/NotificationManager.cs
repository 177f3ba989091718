/*
 * Loads notification definitions from a CSV asset and turns them into local notifications when the
 * app loses focus, clearing them again when focus returns and after post-load init. Each CSV row
 * becomes a NotificationData. ProcessNotification filters a row by player level and an optional
 * variable range, then branches on its type to work out a delay from project, NPC, energy, promo,
 * feed, giftbox or subscription timing before calling the inherited ScheduleNotification.
 * notificationList is the shared state and stays null until LoadNotificationData runs.
 */
using pellaNo;
using pellaNo.Utilities;
using System.Collections.Generic;
using pellaNo.Manager;
using UnityEngine;
using System;
using pellaNo.Web;

// This is a 'partial' Manager used to hold all notification related code.
public class NotificationManager : gtLocalNotification
{
	/// <summary>
	/// LoadNotificationData first tries an asset-bundle file with this asset's name and falls back
	/// to this reference only if that load fails; if this is unset, nothing loads at all.
	/// </summary>
	public TextAsset notificationsCSV;
    
	/// <summary>
	/// Parsed rows in CSV order, without the header and any rejected row.
	/// </summary>
	private List<NotificationData> notificationList;

	// Schedule a notification outside of the full loop. Needs to be manually called with the right notification ID.
	public void ScheduleManualNotification(string notificationId, int secondsTilNotify = -1, string message = "")
	{
		// Looks up the definition by exact id; an unknown id is only logged and nothing is
		// scheduled. Level, variable and type rules are not applied on this path.
		NotificationData data = notificationList.Find(obj => obj.id == notificationId);
		gtLogger.Log("NOTIFICATION", notificationId);
		if(data != null)
		{
			// -1 selects the CSV delay, which is already converted to seconds; any other value,
			// including 0, is used as given.
			if(secondsTilNotify == -1)
			{
				secondsTilNotify = data.secondsTilNotify;
			}
			if(string.IsNullOrEmpty(message))
			{
				message = data.message;
			}
			gtLogger.Log("NOTIFICATION", string.Format("scheduling {0} notification for {1} seconds from now", data.id, secondsTilNotify));
			ScheduleNotification(data.id, secondsTilNotify, message);
		}
	}

	/// <summary>
	/// Loads the CSV, then calls RemoveNotification for every loaded id, so nothing pending under a
	/// known id is left queued after init.
	/// </summary>
	public override void OnPostLoadInit()
	{
		base.OnPostLoadInit();
		
		if (ANM_Wrapper.Instance != null)
		{
			ANM_Wrapper.Instance.Enable = true;
		}
		
		LoadNotificationData();
		if(notificationList != null)
		{
			for(int i = 0; i < notificationList.Count; ++i)
			{
				RemoveNotification(notificationList[i].id);
			}
		}
	}

	/// <summary>
	/// Schedules on focus loss and removes on focus gain; scheduling runs before the base handler
	/// and removal runs after it.
	/// </summary>
	protected override void OnApplicationFocus(bool gainFocus)
	{
		bool loseFocus = !gainFocus;
		if (loseFocus)
		{
			// PlayerPrefs.GetInt returns 0 for a missing key, so notifications stay on unless
			// notifs_are_off holds a nonzero value.
			if (PlayerPrefs.GetInt("notifs_are_off") == 0 && notificationList != null)
			{
				for(int i = 0; i < notificationList.Count; ++i)
				{
					ProcessNotification(notificationList[i]);
				}
			}
		}
		
		base.OnApplicationFocus(gainFocus);
		
		if (!loseFocus)
		{
			if(notificationList != null)
			{
				for(int i = 0; i < notificationList.Count; ++i)
				{
					RemoveNotification(notificationList[i].id);
				}
			}
		}
	}

	/// <summary>
	/// Rejects the definition unless a player with data exists and its level lies in
	/// minLevel..maxLevel inclusive, then checks the optional variable range and schedules zero or
	/// more notifications according to type.
	/// </summary>
	private void ProcessNotification(NotificationData notif)
	{
		Player player = GameManager.Instance.GetGtComponent<Player>();
		PlayerData playerData = player == null ? null : player.Data;

		if(playerData == null || playerData.CurrentLevel < notif.minLevel || playerData.CurrentLevel > notif.maxLevel)
		{
			return;
		}

		// check the value of the variable operator on the notification data. 
		if (!string.IsNullOrEmpty( notif.varName ))
		{
			VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
			// If no VariableTable component is found, the variable range check is skipped rather
			// than rejecting the notification.
			if(varTable)
			{
				int varValue = varTable.GetValue( notif.varName );
				
				// Both bounds are inclusive: with varMin 2 and varMax 5, values 2 through 5 pass.
				// Blank bounds parse as 0, so a blank varMax lets through only a value of 0.
				if(varValue < notif.varMin || varValue > notif.varMax)
				{
					return;
				}
			}
		}

		switch(notif.type)
		{
		// Schedules one notification per date project whose NPC id resolves to an NPC, with
		// %insert% replaced by that NPC's first name.
		case "project_date":
		{
			foreach (pellaNo.Manager.gtProjectManager.ProjectInstance projInstance in gtProjectManager.Instance.ProjectInstances)
			{
				if(projInstance.IsDate)
				{
					NPCManager npcManager = GameManager.Instance.GetGtComponent<NPCManager>();
					string npcId = projInstance.DateNpcId;
				
					if(!string.IsNullOrEmpty(npcId))
					{
						NPC npc = npcManager.GetNPCByUniqueId(npcId);
						int secondsTilNotify = GetSecTilNotifyFromProject(notif.secondsTilNotify, projInstance);
						
						if(npc != null && secondsTilNotify > 0)
						{
							ScheduleNotification(notif.id, secondsTilNotify, notif.message.Replace("%insert%", npc.FirstName));
						}	
					}
				}
			}
			break;
		}
		case "project_party":
		{
			foreach (pellaNo.Manager.gtProjectManager.ProjectInstance projInstance in gtProjectManager.Instance.ProjectInstances)
			{
				IProjectDefinition projDef = projInstance.ProjectDefinition;
				if(projDef.IsParty)
				{
					int secondsTilNotify = GetSecTilNotifyFromProject(notif.secondsTilNotify, projInstance);
					if(secondsTilNotify > 0)
					{
						ScheduleNotification(notif.id, secondsTilNotify, notif.message);
					}
				}
			}
			break;
		}

		case "project_salon":
		{
			foreach (pellaNo.Manager.gtProjectManager.ProjectInstance projInstance in gtProjectManager.Instance.ProjectInstances)
			{
				IProjectDefinition projDef = projInstance.ProjectDefinition;
				// Salon projects are matched by exact, case-sensitive Type text.
				if(string.Compare(projDef.Type, "salon") == 0)
				{
					int secondsTilNotify = GetSecTilNotifyFromProject(notif.secondsTilNotify, projInstance);
					if(secondsTilNotify > 0)
					{
						ScheduleNotification(notif.id, secondsTilNotify, notif.message);
					}
				}
			}
			break;
		}

		case "project_pro":
		{
			foreach (pellaNo.Manager.gtProjectManager.ProjectInstance projInstance in gtProjectManager.Instance.ProjectInstances)
			{
				IProjectDefinition projDef = projInstance.ProjectDefinition;
				// Covers each project that is not a date, a party or a salon, and only when it has
				// a genre, which fills %insert%.
				if(!projInstance.IsDate && !projDef.IsParty && 
				   string.Compare(projDef.Type, "salon") != 0)
				{
					string name = projDef.Genre;
					if(!string.IsNullOrEmpty(name))
					{
						int secondsTilNotify = GetSecTilNotifyFromProject(notif.secondsTilNotify, projInstance);
						if(secondsTilNotify > 0)
						{
							ScheduleNotification(notif.id, secondsTilNotify, notif.message.Replace("%insert%", name));
						}
					}
				}
			}
			break;
		}

			// player left game, schedule a notif to come back
		case "comeback_nag":
		{
			pellaNo.gtVariableTable varTable = GameManager.Instance.GetGtComponent<pellaNo.gtVariableTable>();
			// Without a stored player name, no comeback notification is scheduled.
			string playerName = varTable.GetString("player_name");
			if(!string.IsNullOrEmpty(playerName))
			{
				ScheduleNotification(notif.id, notif.secondsTilNotify, notif.message.Replace("%insert%", playerName));
			}				
			break;
		}

			// player's energy is full
		case "energy":
		{
			// The CSV value acts as a lead time before energy is full: 3600 seconds to full with a
			// 600-second lead gives 3000. If the lead is longer than the time left, nothing is
			// scheduled.
			int secondsTilNotify = playerData.SecondsToMaxEnergy - notif.secondsTilNotify;
			if(secondsTilNotify > 0)
			{
				ScheduleNotification(notif.id, secondsTilNotify, notif.message);
			}
			break;
		}

			// dating opportunities
		case "dating_nag":
		{
			NPCManager npcMng = GameManager.Instance.GetGtComponent<NPCManager>();
			if(npcMng != null)
			{
				foreach(NPC npc in npcMng.Contacts)
				{
					// Only contacts with status 1 and level 2 or higher qualify.
					if( npc.RelationshipStatus == 1 && npc.RelationshipLevel >= 2 )
					{
						// NextBreakup is treated as an absolute Unix time. Subtracting the lead
						// and then the current time gives the delay: a breakup at 10000 with lead
						// 600 and now 9000 gives 400.
						int nextBreakup = npc.NextBreakup - notif.secondsTilNotify;
						int secondsTilNotify = (int)(nextBreakup - gtTime.SecondsSince1970());
						if(secondsTilNotify > 0)
						{
							ScheduleNotification(notif.id, secondsTilNotify, notif.message.Replace("%insert%", npc.FirstName));
						}
					}
				}
			}
			break;
		}

			// have a gift waiting
		case "gifting_nag":
		{
			break;
		}

			// special event is ending
		case "promo_nag":
		{
			PromoManager.PromoEvent currentEvent = GameManager.Instance.GetGtComponent<PromoManager>().CurrentEvent;
			if(currentEvent != null)
			{
				// All three offsets are measured from the same current UTC moment. Each of the
				// day-left, one-hour-before-end and end notifications is scheduled under the same
				// id, and only if it is still in the future.
				DateTime currentTimeUTC = gtTime.UnixEpoch.AddSeconds(gtTime.SecondsSince1970());
				TimeSpan dayLeftTimeSpan = gtTime.UnixEpoch.AddSeconds(currentEvent.DayLeftTime) - currentTimeUTC;
				// EndTime minus 3600 is one hour before the event ends.
				TimeSpan hourLeftTimeSign = gtTime.UnixEpoch.AddSeconds(currentEvent.EndTime - 3600) - currentTimeUTC;
				TimeSpan endNotificationTimeSpan = gtTime.UnixEpoch.AddSeconds(currentEvent.EndTime) - currentTimeUTC;

				if(dayLeftTimeSpan.TotalSeconds > 0)
				{
					ScheduleNotification(notif.id, (int)dayLeftTimeSpan.TotalSeconds, currentEvent.DayLeftNotification);
				}
				
				if(hourLeftTimeSign.TotalSeconds > 0)
				{
					ScheduleNotification(notif.id, (int)hourLeftTimeSign.TotalSeconds, currentEvent.HourLeftNotification);
				}
				
				if(endNotificationTimeSpan.TotalSeconds > 0)
				{
					ScheduleNotification(notif.id, (int)endNotificationTimeSpan.TotalSeconds, currentEvent.EventEndNotification);
				}
			}
			break;
		}
		
		case "npc_likes":
		{
			ScheduleFeedPostNPCLikesNotifs(notif.id);
			break;
		}

		case "giftbox":
		{
			GachaManager gm = GameManager.Instance.GetGtComponent<GachaManager>();
			GachaGifter gifter = null;
			if (gm != null)
			{
				gifter = gm.Gifter;
			}
			// Requires a gifter, a giftbox keyed by this notification id, and a recorded previous
			// gift time for that id.
			if (gifter != null && gm.Data.Giftboxes.ContainsKey(notif.id) && gifter.PreviousGiftTimes.ContainsKey(notif.id))
			{
				GachaDataManager.Giftbox giftbox = gm.Data.Giftboxes[notif.id];
				// A recorded time of uint.MaxValue skips scheduling.
				if (giftbox != null && gifter.PreviousGiftTimes[notif.id] != uint.MaxValue)
				{
					//The gifter should already be functioning in such a way that it can unlock giftboxes based on the time.
					ScheduleNotification(notif.id, gifter.GetSecondsRemaining(notif.id), notif.message);
				}
			}
			break;
		}
		case "premium_travel":
		{
			if(player.TravelSubscriptionActive())
			{
				// The int cast truncates the remaining subscription time to whole seconds.
				ScheduleNotification(notif.id, (int)player.SubscriptionTimeRemaining(), notif.message);
			}
			break;
		}				

		default:
		{
			// Any other type, including unrecognised ones, uses the CSV delay and message
			// unchanged.
			ScheduleNotification(notif.id, notif.secondsTilNotify, notif.message);
			break;
		}
		}
	}
	
	/// <summary>
	/// Schedules one notification per future NPC-like interval across all of the player's posts,
	/// all under the given id.
	/// </summary>
	private void ScheduleFeedPostNPCLikesNotifs(string notifId)
	{
		FameManager fameManager = GameManager.Instance.GetGtComponent<FameManager>();
		SocialNetwork socialMng = GameManager.Instance.GetGtComponent<SocialNetwork>();
		List<LocalPostData> posts = socialMng.PlayerPosts;
		DateTime timeNowUTC = gtTime.UnixEpoch.AddSeconds(gtTime.SecondsSince1970());
		
		for(int i = 0; i < posts.Count; i++)
		{
			DateTime postTimeUTC = gtTime.UnixEpoch.AddSeconds(posts[i].PostTime);
			Dictionary<uint, List<string>> npcLikes = posts[i].PostFameInfo.npcLikes; // (seconds-since-post-intervals, like-messages)
			
			foreach(KeyValuePair<uint, List<string>> npcLike in npcLikes)
			{
				// Keys count 300-second steps after posting. Key 3 on a post made at 1000 lands at
				// 1900, so with the current time at 1500 the delay is 400.
				DateTime npcLikeTimeUTC = postTimeUTC.AddSeconds(npcLike.Key * 300u);
				TimeSpan delta = npcLikeTimeUTC - timeNowUTC;
				int secsToNotif = (int)delta.TotalSeconds;
				// Intervals that have already passed, with a zero or negative delay, are skipped.
				if(secsToNotif <= 0)
				{
					continue;
				}
				
				string notifMessage = fameManager.GetNPCLikeNotifText(npcLike.Value);
				ScheduleNotification(notifId, secsToNotif, notifMessage);
			}
		}
	}
	
	// Checks the notification notifSeconds against a duration like the dates and project durations
	// returning the time before the end of the duration when it would fire off
	// notifSeconds is the seconds after project has launched
    private int GetSecTilNotifyFromProject(int notifSeconds, pellaNo.Manager.gtProjectManager.ProjectInstance projInstance)
    {
        // Both branches compute end time minus lead minus now. Date projects use the date duration
        // and the others use the role's TimeSeconds. Start 1000, duration 600, lead 120 and now
        // 1200 gives 280; callers skip results of 0 or less.
        if (projInstance.IsDate)
        {
            return (int)projInstance.StartTime + projInstance.DateData.Duration - notifSeconds - (int)gtTime.SecondsSince1970();
        }
        return (int)projInstance.StartTime + projInstance.ProjectRole.TimeSeconds - notifSeconds - (int)gtTime.SecondsSince1970();
    }

    #region Data loading
	
	/// <summary>
	/// Rebuilds notificationList from scratch. If no CSV is assigned, it logs and returns and
	/// leaves the list as it was.
	/// </summary>
	private void LoadNotificationData()
	{
		if(notificationsCSV == null)
		{
			gtLogger.LogError("NotificationManager", "The notifications csv is null.");
			return;
		}
		
		TextAsset loadedCsvFile = gtAssetBundleManager.LoadFile<TextAsset>(notificationsCSV.name);
		if(!loadedCsvFile)
		{
			loadedCsvFile = notificationsCSV;
		}
		
		notificationList = new List<NotificationData>();
		List<List<string>> csv = gtCSV.GetCSVDataFromTextAsset(loadedCsvFile);
		// Row 0 is the header and is skipped. Rejected rows are logged and left out, so the list
		// can be shorter than the file.
		for(int currentLine = 1; currentLine < csv.Count; currentLine++)
		{
			NotificationData notifData = GetDataFromRow(csv[currentLine]);
			if(notifData != null)
			{
				notificationList.Add(notifData);
			}
			else
			{
				// The 1 just makes it aligned to the proper line number on the csv file.
				gtLogger.LogError("NotificationManager", "There was an issue parsing notification data on row {0} of the csv file.", currentLine+1);
			}
		}
	}
	
	/// <summary>
	/// Columns are read in order: id, type, message, delay, min level, max level, variable name,
	/// variable min and variable max. A blank id, type or message, or a min or max level of 0,
	/// rejects the row with null.
	/// </summary>
	private NotificationData GetDataFromRow(List<string> csvRow)
	{
		string id = GetCsvCell(csvRow, 0);
		if( string.IsNullOrEmpty( id ) )
		{
			gtLogger.LogError("NotificationManager", "Notification data has a blank unique_id.");
			return null;
		}

		NotificationData data = new NotificationData();
		data.id = id;

		string type = GetCsvCell(csvRow, 1);
		if( string.IsNullOrEmpty( type ) )
		{
			gtLogger.LogError("NotificationManager", "Notification data has a blank type.");
			return null;
		}
		data.type = type;

		string message = GetCsvCell(csvRow, 2);
		if( string.IsNullOrEmpty( message ) )
		{
			gtLogger.LogError("NotificationManager", "Notification data has a blank message.");
			return null;
		}
		data.message = message;	
		
		// The CSV gives minutes, so 5 becomes 300 seconds; a blank or unparsable cell leaves 0.
		int.TryParse( GetCsvCell( csvRow, 3 ), out data.secondsTilNotify );
		data.secondsTilNotify *= 60;
		
		// TryParse sets 0 on failure, so an unparsable or negative level is rejected the same way
		// as a missing one.
		uint.TryParse( GetCsvCell( csvRow, 4 ), out data.minLevel );
		if( data.minLevel == 0 )
		{
			gtLogger.LogError("NotificationManager", "Notification data has no min level.");
			return null;
		}
		
		uint.TryParse( GetCsvCell( csvRow, 5 ), out data.maxLevel );
		if( data.maxLevel == 0 )
		{
			gtLogger.LogError("NotificationManager", "Notification data has no max level.");
			return null;
		}
		
		// get the variable name string
		data.varName = GetCsvCell( csvRow, 6 );
		
		// get the variable value min
		uint.TryParse( GetCsvCell( csvRow, 7 ), out data.varMin );
		
		// get the variable value max
		uint.TryParse( GetCsvCell( csvRow, 8 ), out data.varMax );

		return data;
	}
	
	/// <summary>
	/// A row shorter than the column index reads as empty, so trailing optional columns may be left
	/// out.
	/// </summary>
	private string GetCsvCell(List<string> csvLine, int index)
	{
		return (index < csvLine.Count) ? csvLine[index] : string.Empty;
	}
    #endregion
    
	#region Data Classes

	/// <summary>
	/// Holds one CSV row: the delay in seconds, inclusive level and variable ranges, and an
	/// optional variable name that turns on the range check.
	/// </summary>
	private class NotificationData {
		public string id;
		public string type;
		public string message;
		public int secondsTilNotify;
		public uint minLevel;
		public uint maxLevel;
		public string varName;
		public uint varMin;
		public uint varMax;
	}
	
    #endregion
}
