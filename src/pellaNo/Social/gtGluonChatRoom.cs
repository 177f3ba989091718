using System;
using System.Collections.Generic;

using zenmetor.Gluon;

namespace pellaNo.Social
{
	/******************************************************************************
	 * gtGluonChatRoom represents a chat room that the app is actively managing.
	 * A list of values are relayed to the app and used to determine what players are
	 * in the room, what users have said/done, and messages from the game.
	 * This is the point where the app will decide what messages are parsed and sent
	 * to the UI.
	 ******************************************************************************/
	public class gtGluonChatRoom
	{
		public gtGluonChatRoom(string identifier)
		{
			Identifier = identifier;
			PlayersInRoom = new List<PlayerInfo>();
			UserMessages = new List<gtGluonMessage>();
			SystemMessages = new List<gtGluonMessage>();
		}

		public string Identifier { get; private set; } 
		public List<PlayerInfo> PlayersInRoom { get; private set; } 
		public List<gtGluonMessage> SystemMessages { get; private set; } 
		public List<gtGluonMessage> UserMessages { get; private set; } 

		/// <summary>
		/// Appends first, then raises the event, so handlers already see the message in
		/// UserMessages.
		/// </summary>
		public void AddUserMessage(gtGluonMessage message, PlayerInfo playerInfo)
		{
			UserMessages.Add(message);
			OnUserMessageEvent(this, message, playerInfo);
		}

		public void AddSystemMessage(gtGluonMessage message, PlayerInfo playerInfo)
		{
			SystemMessages.Add(message);
			OnSystemMessageEvent(this, message, playerInfo);
		}

		/// <summary>
		/// Only "JOIN_ROOM" and "LEAVE_ROOM" change the roster; any other event name is ignored.
		/// </summary>
		public void UpdatePlayersInRoom(string eventName, List<PlayerInfo> newListing)
		{
			if(eventName == "JOIN_ROOM")
			{
				// Players already present are skipped, so duplicates in the listing or repeated
				// join events raise OnPlayerJoined only once.
				for(int i = 0; i < newListing.Count; i++)
				{
					PlayerInfo player = newListing[i];
					if(!PlayersInRoom.Contains(player))
					{
						PlayersInRoom.Add(player);
						OnPlayerJoined(this, player);
					}
				}
			}
			else if(eventName == "LEAVE_ROOM")
			{
				for(int i = 0; i < newListing.Count; i++)
				{
					PlayerInfo player = newListing[i];
					// Leaving players who are not listed are ignored, so OnPlayerLeft fires at
					// most once per removal.
					if(PlayersInRoom.Contains(player))
					{
						PlayersInRoom.Remove(player);
						OnPlayerLeft(this, player);
					}
				}
			}
		}
		
		public delegate void NewMessageDelegate(gtGluonChatRoom room, gtGluonMessage message, PlayerInfo playerInfo);
		public delegate void PlayerInRoomUpdateDelegate(gtGluonChatRoom room, PlayerInfo player);

		/// <summary>
		/// Initialised with empty delegates, so raising them needs no null check.
		/// </summary>
		public event NewMessageDelegate OnSystemMessageEvent = delegate { };
		public event NewMessageDelegate OnUserMessageEvent = delegate { };
		public event PlayerInRoomUpdateDelegate OnPlayerJoined = delegate { };
		public event PlayerInRoomUpdateDelegate OnPlayerLeft = delegate { };
	}
	
}
