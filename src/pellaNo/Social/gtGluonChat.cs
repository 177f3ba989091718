using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using pellaNo;
using zenmetor.Gluon;

namespace pellaNo.Social
{
	/******************************************************************************
	 * gtGluonChat is the facade used to communicate with Gluon for both chat and
	 * chat rooms.
	 ******************************************************************************/
	public class gtGluonChat : MonoBehaviour
	{
		public delegate void ChatRoomCallback(gtGluonChatRoom room); 
		public delegate void ChatLeftCallback(string roomId); 
		[SerializeField]
		private string gluonGameId;
		
		[SerializeField]
		private string debugUrl;
	
		[SerializeField]
		private string prodUrl;

		[SerializeField]
		private bool verbose = true;
	
		/// <summary>
		/// Mute state is kept only in memory and is shared across all rooms.
		/// </summary>
		private HashSet<string> mutedPlayerIds = new HashSet<string>();

		// A running list of all rooms for which messages will be handled
		private readonly Dictionary<string, gtGluonChatRoom> activeRooms = new Dictionary<string, gtGluonChatRoom>();

		public event Action OnLoggedInEvent = delegate { }; 
		public event Action OnDisconnectedEvent = delegate { }; 
		public event Action OnLogInFailedEvent = delegate { }; 

		/* Holds a list of errors that will be displayed in the main thread
		 * This is needed because when gluon encounters a network failure
		 * it will trigger the event on its thread, not ours. Building this list
		 * and showing it in the manager is the simplest route for now.
		 */
		private List<string> ErrorsToShow = new List<string>();

		public enum MessageTypes
		{
			Chat,		//regular chat message
			Sticker,	//a sticker was sent in chat
			Emotion,	//emote was sent in chat
			Selfie,		//a photo was sent through chat
			Handshake,	//Has this person been using the new chat
			ConfirmHandshake,	//I have seen your message
			LeaveChat,	//turn off the ability tol get chat info about me for me
			Heartbeat	//sent when I'm connected and watching chat
		};

		private const string playerIdKey = "playerId";
        private const string messageTypeKey = "type";
        private const string messageKey = "message";
		
		/***********************************************************************
		 * GluonWrapper properties
		 ***********************************************************************/
		private zenmetor.Gluon.FacebookWrapper FacebookWrapper
		{
			get;
			set;
		}
		
		/***********************************************************************
		 * gtGluonChat properties
		 ***********************************************************************/
		public bool ShouldFilterProfanity
		{
			get;
			set;
		}
		public HashSet<string> MutedPlayers
		{
			get { return mutedPlayerIds; }
		}

		/***********************************************************************
		 * gtGluonChat methods
		 ***********************************************************************/
		public void Init()
		{
			string gluonEndpoint = null;
			if (gtApplication.IsDebugBuild())
			{
				gluonEndpoint = debugUrl;
			}
			else
			{
				gluonEndpoint = prodUrl;
			}

			// We are only creating a new list for the housekeeping component that will display errors.
			// We don't actually need to clear out the ActiveRooms/_ActiveRooms object here since this
			// will not be called more than once in the app lifecycle.
			ErrorsToShow = new List<string>();
			
			// The endpoint comes from debugUrl in debug builds and prodUrl otherwise; an unset
			// field passes null or empty to InitGluon.
			Gluon.Instance.InitGluon(gluonGameId,
				this.FacebookWrapper,
				HandleGluonLogs, 
				HandleGluonDisconnected,
				HandleGluonUnhandledExceptions,
				gluonEndpoint);

			// This is necessary to have in instances, where the app had to recreate the chat manager
			// because the user wasn't in Gluon. If the user ends up in Gluon, we need to set the callbacks.
			Gluon.Instance.RemoveReceiveRoomMessageCallback(HandleReceivedRoomMessages);
			// Removing before adding keeps the callbacks registered once even when Init is called
			// again.
			Gluon.Instance.RemoveRoomChangeCallback(HandleRoomChanged);
			Gluon.Instance.AddReceiveRoomMessageCallback(HandleReceivedRoomMessages);
			Gluon.Instance.AddRoomChangeCallback(HandleRoomChanged);
		}
	
		public void LogIn(string gluonPlayerId = "")
		{
			// Only ALREADY_LOGGED_IN and ERROR are handled here; any other state relies on Gluon
			// calling HandleGluonLogInCallback later.
			LoginState loginState = Gluon.Instance.LogInToGluon(gluonPlayerId, HandleGluonLogInCallback);
			if (loginState == LoginState.ALREADY_LOGGED_IN)
			{
				HandleGluonLogInCallback(true);
			}
			else if(loginState == LoginState.ERROR)
			{
				HandleGluonLogInCallback(false);
			}
		}
		
		/// <summary>
		/// Wire format is a JSON object of strings with "playerId", "type" (enum name) and
		/// "message", which TryParseMessage reads back, e.g.
		/// {"playerId":"p1","type":"Chat","message":"hi"}.
		/// </summary>
		public void SendRoomMessage(string roomName, string playerId, MessageTypes msgType, string message)
		{
            Dictionary<string, string> messageDictionary = new Dictionary<string, string>();
            messageDictionary.Add(playerIdKey, playerId);
            messageDictionary.Add(messageTypeKey, msgType.ToString());
            messageDictionary.Add(messageKey, message);
            string serializedMessage = Json.Serialize(messageDictionary);

			 Gluon.Instance.SendRoomMessage(roomName, serializedMessage, new SendRoomMessageMessage.OnResponse(
				delegate(SendRoomMessageMessage sendRoomMessageMessage) 
				{
					// Failures are only reported to Crittercism; the caller gets no callback
					// either way.
					if (sendRoomMessageMessage.response.status == GluonResponseStatus.FAILURE)
					{
						gtCrittercism.LogHandledException(new System.Exception("Gluon failed to send message with error: "
                            + sendRoomMessageMessage.response.errorType.ToString()));
					}
				}
			));
		}
		
		/* Gets a list of chat rooms and returns a formatted list of
		 * the chat rooms.
		 */
		public void GetRoomInfo(ChatLeftCallback joinedRoomsCallback)
		{
			// The callback receives the whole formatted list as a single string, not a room id; it
			// is never invoked on failure.
			Gluon.Instance.GetJoinedRooms(new GetJoinedRoomsMessage.OnResponse(
				delegate(GetJoinedRoomsMessage joinedRoomsMessage)
				{
					if (joinedRoomsMessage.response.status == GluonResponseStatus.SUCCESS)
					{
						string joinedRooms = "Joined rooms: \n";
						foreach (string item in joinedRoomsMessage.response.rooms)
						{
							joinedRooms += item + "\n";
						}
						gtLogger.Log("Gluon", joinedRooms);
						if (joinedRoomsCallback != null)
						{
							joinedRoomsCallback(joinedRooms);
						}
					}
					else
					{
						gtLogger.LogError("Gluon", "Failed to get room status with error: " 
							+ joinedRoomsMessage.response.errorType.ToString());
					}

				}
			));
		}

		public void JoinRoom(string roomId, ChatRoomCallback joinRoomCallback)
		{
			// Joining an already active room answers at once with the existing instance and sends
			// no request.
			if (activeRooms.ContainsKey(roomId))
			{
				if (joinRoomCallback != null)
				{
					joinRoomCallback(activeRooms[roomId]);
				}
				return;
			}
			Gluon.Instance.JoinRoom(roomId, new JoinRoomMessage.OnResponse(
				delegate(JoinRoomMessage joinRoomMessage) 
				{
					gtGluonChatRoom chatRoom = null;
					// On failure the callback is never invoked, so callers must not wait on it.
					if (joinRoomMessage.response.status == GluonResponseStatus.SUCCESS)
					{
						chatRoom = new gtGluonChatRoom(roomId);
						// The room is registered before the callback runs, so messages arriving
						// afterwards are routed to it.
						activeRooms[roomId] = chatRoom;
						if (joinRoomCallback != null)
						{
							joinRoomCallback(chatRoom);
						}
					}
					else
					{
						gtLogger.LogError("Gluon", "Failed to join room with error: " 
                            + joinRoomMessage.response.errorType.ToString());
					}
				}
			));
		}
		
		// Once the leave room callback is triggered, the app knows it is safe to release
		// this chat manager since all network messages have been processed.
		public void LeaveRoom(string roomId, ChatLeftCallback leaveRoomCallback)
		{
			// Leaving a room that is not active still invokes the callback, so callers always get
			// an answer.
			if (!activeRooms.ContainsKey(roomId))
			{
				if(leaveRoomCallback != null )
				{
					leaveRoomCallback(roomId);
				}
				return;
			}
			Gluon.Instance.LeaveRoom(roomId, new LeaveRoomMessage.OnResponse(
				delegate(LeaveRoomMessage leaveRoomMessage)
				{
					// On failure the room stays active, but the callback still fires.
					if (leaveRoomMessage.succeeded)
					{
						if (activeRooms.ContainsKey(roomId))
						{
							activeRooms.Remove(roomId);
						}
					}
					if (leaveRoomCallback != null)
					{
						leaveRoomCallback(roomId);
					}
				}
			));
		}
		
		public void MutePlayer(string playerId, bool shouldMute)
		{
			// Unmuting leaves already discarded messages deleted; only new messages reappear.
			if (!shouldMute)
			{
				mutedPlayerIds.Remove(playerId);
			}
			else if (!IsPlayerMuted(playerId))
			{
				mutedPlayerIds.Add(playerId);

				foreach (var chatRoom in activeRooms.Values)
				{
					// Muting also deletes stored messages from that sender in every active room;
					// SystemMessages are left untouched.
					chatRoom.UserMessages.RemoveAll(msg => msg.SenderId == playerId);
				}
			}
		}
		
		public bool IsPlayerMuted(string playerId)
		{
			return mutedPlayerIds.Contains(playerId);
		}
		
		/// <summary>
		/// Never leaves gluonMessage null: on failure it still holds whatever fields parsed, with
		/// defaults "" and Chat for the rest.
		/// </summary>
		public static bool TryParseMessage(string message, DateTime timestamp, out gtGluonMessage gluonMessage)
		{
			bool success = true;
			string playerId = String.Empty;
			string messageText = String.Empty;
			MessageTypes msgType = MessageTypes.Chat;
			
			if (String.IsNullOrEmpty(message))
			{
				gluonMessage = new gtGluonMessage(playerId, msgType, messageText, timestamp);	
				gtCrittercism.LogHandledException("Tried to parse a blank chat message!");
				
				return false;
			}
			
			CrittercismIOS.LeaveBreadcrumb("Parsing chat message");
			Dictionary<string, object> messageDictionary = Json.Deserialize(message) as Dictionary<string, object>;
			
			if (messageDictionary != null)
			{
				// Each field is checked independently and all problems are logged before returning
				// false.
				if( messageDictionary.ContainsKey(playerIdKey) && messageDictionary[playerIdKey] is string )
				{
					playerId = messageDictionary[playerIdKey] as string;
				}
				else
				{
					var errorMessage = "Unable to parse playerId";
					gtLogger.LogError("ChatManager", errorMessage);
					CrittercismIOS.LogHandledException(new Exception(errorMessage));
					success = false;
				}

				if( messageDictionary.ContainsKey(messageTypeKey) && messageDictionary[messageTypeKey] is string)
				{
					try
					{
						// Enum.Parse is case sensitive here and also accepts numeric strings, e.g.
						// "1" parses to Sticker.
						msgType = (MessageTypes)Enum.Parse(typeof(MessageTypes), messageDictionary[messageTypeKey] as string);
					}
					catch(Exception ex)
					{
						gtLogger.LogError("ChatManager", ex.ToString());
						CrittercismIOS.LogHandledException(ex);
						success = false;
					}
				}
				else
				{
					var errorMessage = "Unable to parse messageType";
					gtLogger.LogError("ChatManager", errorMessage);
					CrittercismIOS.LogHandledException(new Exception(errorMessage));
					success = false;
				}

				if( messageDictionary.ContainsKey(messageKey) && messageDictionary[messageKey] is string )
				{
					messageText = messageDictionary[messageKey] as string;
				}
				else
				{
					var errorMessage = "Unable to parse chat message";
					gtLogger.LogError("ChatManager", errorMessage);
					CrittercismIOS.LogHandledException(new Exception(errorMessage));
					success = false;
				}
	
				gluonMessage = new gtGluonMessage(playerId, msgType, messageText, timestamp);
				return success;
			}
			else
			{
				// Input that is not a JSON object, such as an array or malformed text, returns
				// false without logging anything.
				gluonMessage = new gtGluonMessage(playerId, msgType, messageText, timestamp);
				return false;
			}
		}
		
		/***********************************************************************
		 * MonoBehavior methods
		 ***********************************************************************/
		void Start()
		{
		}
	
		void Update()
		{
        	// Gluon is pumped from the main thread every frame, which is what delivers its
        	// callbacks here.
        	Gluon.Instance.Think();
        	if (ErrorsToShow != null)
        	{
        		// At most one queued error is written per frame, so a burst is drained gradually.
        		if (ErrorsToShow.Count > 0)
        		{
		            gtLogger.LogError("gtGluonChat", ErrorsToShow[0]);
		            ErrorsToShow.RemoveAt(0);
		        }
			}
		}
	
		void OnDestroy()
		{
            // Unregisters so Gluon does not call into a destroyed component.
            Gluon.Instance.RemoveReceiveRoomMessageCallback(HandleReceivedRoomMessages);
            Gluon.Instance.RemoveRoomChangeCallback(HandleRoomChanged);
		}
		
		/***********************************************************************
		 * Handlers
		 ***********************************************************************/
		private void HandleGluonLogInCallback(bool success)
		{
			if (success)
			{
				OnLoggedInEvent();
			}
			else
			{
				gtGluonLog("HandleGluonLogInCallback - failed to log in.");
				OnLogInFailedEvent();
			}
		}
		

		/* Ideally, this should be something that the app can use to log crashes.
		 * This exception is being delegated back to the app at the onset of instantiating
		 * the Gluon object.
		 */
		private void HandleGluonLogs(string messageText, zenmetor.Gluon.LogLevel logLevel, int systemId)
		{
		}
		
		private void HandleGluonUnhandledExceptions (Exception ex, List<System.Diagnostics.StackFrame> stackFrames)
		{
	        CrittercismIOS.LogHandledException(ex);
		}

		private void HandleGluonDisconnected(DisconnectReason reason, string description) {
			// After a disconnect every room must be joined again; later messages for old rooms are
			// rejected as unmanaged.
			activeRooms.Clear();
			OnDisconnectedEvent();
		}
		
		/***********************************************************************
		 * Room notification handlers
		 ***********************************************************************/
		private void HandleRoomChanged(RoomChangeNotification roomChangeNotification)
		{
			gtGluonChatRoom chatRoom = null;
			// Room changes for rooms no longer tracked are ignored.
			if (!activeRooms.TryGetValue(roomChangeNotification.roomName, out chatRoom))
			{
				// This is not an error because we may still be receiving messages after
				// our chat manager is expecting to get them. We are just going to ignore it.
				return;
			}
			chatRoom.UpdatePlayersInRoom(roomChangeNotification.eventName, roomChangeNotification.players);
		}
		
		private void HandleReceivedRoomMessages(ReceiveRoomMessageNotification receiveRoomMessageNotification)
		{
			string roomName = receiveRoomMessageNotification.room;
			
			gtGluonChatRoom chatRoom = null;
			// Messages for unmanaged rooms go onto the error queue and are shown in Update rather
			// than logged here.
			if (!activeRooms.TryGetValue(roomName, out chatRoom) || chatRoom == null)
			{
				gtGluonLogError("Something went wrong when receiving room messages for a room that isn't actively managed!");
				return;
			}

			gtGluonMessage chatMessage;
			if (TryParseMessage(receiveRoomMessageNotification.message, receiveRoomMessageNotification.timestamp, out chatMessage))
			{
				// Protocol messages and features disabled by kill switches go to SystemMessages,
				// bypassing the mute filter.
				if (chatMessage.MessageType == MessageTypes.Handshake ||
					chatMessage.MessageType == MessageTypes.ConfirmHandshake ||
					chatMessage.MessageType == MessageTypes.LeaveChat ||
					chatMessage.MessageType == MessageTypes.Heartbeat ||
					(chatMessage.MessageType == MessageTypes.Selfie && KillSwitchManager.IsKilled("group_chat_selfies")) ||
					(chatMessage.MessageType == MessageTypes.Emotion && KillSwitchManager.IsKilled("group_chat_reactions")) ||
					(chatMessage.MessageType == MessageTypes.Sticker && KillSwitchManager.IsKilled("group_chat_stickers")))
				{
					chatRoom.AddSystemMessage(chatMessage, receiveRoomMessageNotification.fromPlayerInfo);
				}
				else
				{
					// Muted senders' user messages are dropped, not stored.
					if (!IsPlayerMuted(chatMessage.SenderId))
					{
						chatRoom.AddUserMessage(chatMessage, receiveRoomMessageNotification.fromPlayerInfo);
					}
				}
			}
			else
			{
				var errorMessage = string.Format("Could not parse chat message: {0}", receiveRoomMessageNotification.message);
				gtLogger.LogError("Chat", errorMessage);
				gtCrittercism.LogHandledException(new System.Exception(errorMessage));
			}
		}
		
		/***********************************************************************
		 * Logging methods
		 ***********************************************************************/
		private void gtGluonLog(string message)
		{
		}
		
		private void gtGluonLogWarning(string message)
		{
		}
		
		private void gtGluonLogError(string message)
		{
			if(string.IsNullOrEmpty(message))
			{
				return;
			}
			// Queued only, because this may be called on Gluon's thread; Update writes it on the
			// main thread.
			ErrorsToShow.Add(message);
		}
		
	}
	
}
