// Stand-in for the Gluon client of the game's own server (zenmetor.Gluon): log-in and chat rooms.
// The "server" is kept in memory on this machine: a log-in succeeds, a joined room keeps its
// members and every message sent to it, joining a room replays the messages it holds, and a
// request for the joined rooms or a room's members answers from that store. As with the real
// client, answers and notifications are queued and delivered by Think(), which the game calls
// every frame. This folder is compiled into the game's assembly because it uses the Gluon enums
// and the FacebookWrapper interface declared in src/Zenmetor/Gluon.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace zenmetor.Gluon
{
    /// <summary>
    /// Each request method of the single Gluon.Instance checks loginType, changes the in-memory
    /// rooms at once, and only queues its answer through Post, so the store is already updated by
    /// the time the callback runs. Think() runs only the actions that were queued when it started,
    /// so anything a callback queues during delivery waits for the next Think(). JoinRoom and
    /// SendRoomMessage queue their answer before their notifications, so a caller gets the answer
    /// first, then the room change, then the replayed or new messages. Membership is matched by
    /// playerId, and the logged-in PlayerInfo object is shared with the member lists and stored
    /// messages, so ChangeNickName also renames the sender of messages already stored. Disconnect
    /// drops the queued actions and removes the player from every room, but keeps the rooms and
    /// their messages.
    /// </summary>
    public enum ResponseStatus
    {
        OK,
        ERROR
    }

    public class PlayerInfo
    {
        public string playerId;

        public string nickName;
    }

    public class ReceiveRoomMessageNotification
    {
        public string room;

        public string message;

        public DateTime timestamp;

        public PlayerInfo fromPlayerInfo;
    }

    public class RoomChangeNotification
    {
        public string roomName;

        public string eventName;

        public List<PlayerInfo> players;
    }

    public class GluonResponse
    {
        public GluonResponseStatus status;

        public ErrorType errorType = ErrorType.NO_ERROR;

        internal static T Failure<T>(T response, ErrorType error) where T : GluonResponse
        {
            response.status = GluonResponseStatus.FAILURE;
            response.errorType = error;
            return response;
        }
    }

    public class JoinedRoomsResponse : GluonResponse
    {
        public List<string> rooms = new List<string>();
    }

    public class ChatRoomMembersResponse
    {
        public ResponseStatus status;

        public ErrorType errorType = ErrorType.NO_ERROR;

        public List<PlayerInfo> players = new List<PlayerInfo>();
    }

    public class SendRoomMessageMessage
    {
        public delegate void OnResponse(SendRoomMessageMessage message);

        public GluonResponse response = new GluonResponse();
    }

    public class GetJoinedRoomsMessage
    {
        public delegate void OnResponse(GetJoinedRoomsMessage message);

        public JoinedRoomsResponse response = new JoinedRoomsResponse();
    }

    public class JoinRoomMessage
    {
        public delegate void OnResponse(JoinRoomMessage message);

        public GluonResponse response = new GluonResponse();
    }

    public class LeaveRoomMessage
    {
        public delegate void OnResponse(LeaveRoomMessage message);

        public bool succeeded;
    }

    public class GetChatRoomMembersMessage
    {
        public delegate void OnResponse(GetChatRoomMembersMessage message);

        public ChatRoomMembersResponse response = new ChatRoomMembersResponse();
    }

    public class GluonClient
    {
        public static readonly GluonClient Instance = new GluonClient();

        public bool IsConnected()
        {
            return Gluon.Instance.loginType != LoginType.NONE;
        }
    }

    public class Gluon
    {
        public static readonly Gluon Instance = new Gluon();

        private class Room
        {
            public readonly List<PlayerInfo> members = new List<PlayerInfo>();

            public readonly List<ReceiveRoomMessageNotification> messages = new List<ReceiveRoomMessageNotification>();
        }

        private readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        private readonly Queue<Action> pending = new Queue<Action>();
        private readonly List<Action<ReceiveRoomMessageNotification>> messageCallbacks = new List<Action<ReceiveRoomMessageNotification>>();
        private readonly List<Action<RoomChangeNotification>> roomChangeCallbacks = new List<Action<RoomChangeNotification>>();

        private bool initialized;
        private PlayerInfo player;
        private Action<DisconnectReason, string> disconnectCallback;

        public LoginType loginType = LoginType.NONE;

        /// <summary>
        /// The logged-in player, or null.
        /// </summary>
        public PlayerInfo playerInfo
        {
            get { return player; }
        }

        public void InitGluon(string gameId, FacebookWrapper facebookWrapper,
            Action<string, LogLevel, int> logCallback,
            Action<DisconnectReason, string> disconnectCallback,
            Action<Exception, List<StackFrame>> exceptionCallback,
            string endpoint)
        {
            this.disconnectCallback = disconnectCallback;
            initialized = true;
        }

        /// <summary>
        /// Logs in as the given player, whose nickname is the player id. The callback answers on
        /// the next Think().
        /// </summary>
        public LoginState LogInToGluon(string playerId, Action<bool> callback)
        {
            if (loginType != LoginType.NONE)
            {
                return LoginState.ALREADY_LOGGED_IN;
            }
            if (!initialized || string.IsNullOrEmpty(playerId))
            {
                return LoginState.ERROR;
            }
            player = new PlayerInfo { playerId = playerId, nickName = playerId };
            loginType = LoginType.DEVICE;
            Post(() => { if (callback != null) callback(true); });
            return LoginState.LOGIN_IN_PROGRESS;
        }

        /// <summary>
        /// Renames the logged-in player if currentName is still its name. The callback answers on
        /// the next Think(), with no suggested names.
        /// </summary>
        public void ChangeNickName(string currentName, string newName, Action<bool, List<string>> callback)
        {
            bool success = player != null && player.nickName == currentName && !string.IsNullOrEmpty(newName);
            if (success)
            {
                player.nickName = newName;
            }
            Post(() => { if (callback != null) callback(success, new List<string>()); });
        }

        public void Disconnect()
        {
            if (loginType == LoginType.NONE)
            {
                return;
            }
            foreach (KeyValuePair<string, Room> room in rooms)
            {
                room.Value.members.RemoveAll(member => member.playerId == player.playerId);
            }
            loginType = LoginType.NONE;
            player = null;
            // The client closed the connection itself: answers still queued for it never arrive, and no disconnect is
            // reported back to it (the callback tells of a connection lost, which the game answers by logging in again).
            pending.Clear();
        }

        /// <summary>
        /// Delivers the queued answers and notifications, in the order they were queued.
        /// </summary>
        public void Think()
        {
            int count = pending.Count;
            for (int i = 0; i < count; i++)
            {
                pending.Dequeue()();
            }
        }

        public void AddReceiveRoomMessageCallback(Action<ReceiveRoomMessageNotification> callback)
        {
            messageCallbacks.Add(callback);
        }

        public void RemoveReceiveRoomMessageCallback(Action<ReceiveRoomMessageNotification> callback)
        {
            messageCallbacks.Remove(callback);
        }

        public void AddRoomChangeCallback(Action<RoomChangeNotification> callback)
        {
            roomChangeCallbacks.Add(callback);
        }

        public void RemoveRoomChangeCallback(Action<RoomChangeNotification> callback)
        {
            roomChangeCallbacks.Remove(callback);
        }

        /// <summary>
        /// Joins (creating it if new) and replays the room's stored messages after the answer.
        /// </summary>
        public void JoinRoom(string roomName, JoinRoomMessage.OnResponse callback)
        {
            JoinRoomMessage message = new JoinRoomMessage();
            if (loginType == LoginType.NONE)
            {
                GluonResponse.Failure(message.response, ErrorType.NOT_LOGGED_IN);
                Post(() => { if (callback != null) callback(message); });
                return;
            }
            Room room = GetRoom(roomName);
            bool joined = IsMember(room);
            if (!joined)
            {
                room.members.Add(player);
            }
            message.response.status = GluonResponseStatus.SUCCESS;
            Post(() => { if (callback != null) callback(message); });
            if (!joined)
            {
                NotifyRoomChange(roomName, "JOIN_ROOM", player);
            }
            foreach (ReceiveRoomMessageNotification stored in room.messages)
            {
                NotifyMessage(stored);
            }
        }

        public void LeaveRoom(string roomName, LeaveRoomMessage.OnResponse callback)
        {
            LeaveRoomMessage message = new LeaveRoomMessage();
            Room room;
            if (loginType != LoginType.NONE && rooms.TryGetValue(roomName, out room) && IsMember(room))
            {
                PlayerInfo leaving = player;
                room.members.RemoveAll(member => member.playerId == leaving.playerId);
                message.succeeded = true;
                Post(() => { if (callback != null) callback(message); });
                NotifyRoomChange(roomName, "LEAVE_ROOM", leaving);
                return;
            }
            Post(() => { if (callback != null) callback(message); });
        }

        public void GetJoinedRooms(GetJoinedRoomsMessage.OnResponse callback)
        {
            GetJoinedRoomsMessage message = new GetJoinedRoomsMessage();
            if (loginType == LoginType.NONE)
            {
                GluonResponse.Failure(message.response, ErrorType.NOT_LOGGED_IN);
            }
            else
            {
                message.response.status = GluonResponseStatus.SUCCESS;
                foreach (KeyValuePair<string, Room> room in rooms)
                {
                    if (IsMember(room.Value))
                    {
                        message.response.rooms.Add(room.Key);
                    }
                }
            }
            Post(() => { if (callback != null) callback(message); });
        }

        public void GetChatRoomMembers(string roomName, string filter, GetChatRoomMembersMessage.OnResponse callback)
        {
            GetChatRoomMembersMessage message = new GetChatRoomMembersMessage();
            Room room;
            if (loginType == LoginType.NONE)
            {
                message.response.status = ResponseStatus.ERROR;
                message.response.errorType = ErrorType.NOT_LOGGED_IN;
            }
            else if (!rooms.TryGetValue(roomName, out room) || !IsMember(room))
            {
                message.response.status = ResponseStatus.ERROR;
                message.response.errorType = ErrorType.PLAYER_NOT_JOINED_ROOM;
            }
            else
            {
                message.response.status = ResponseStatus.OK;
                message.response.players.AddRange(room.members);
            }
            Post(() => { if (callback != null) callback(message); });
        }

        /// <summary>
        /// Stores the message in the room and sends it to the room's members, the sender included.
        /// </summary>
        public void SendRoomMessage(string roomName, string text, SendRoomMessageMessage.OnResponse callback)
        {
            SendRoomMessageMessage message = new SendRoomMessageMessage();
            Room room;
            if (loginType == LoginType.NONE)
            {
                GluonResponse.Failure(message.response, ErrorType.NOT_LOGGED_IN);
            }
            else if (!rooms.TryGetValue(roomName, out room) || !IsMember(room))
            {
                GluonResponse.Failure(message.response, ErrorType.PLAYER_NOT_JOINED_ROOM);
            }
            else
            {
                ReceiveRoomMessageNotification stored = new ReceiveRoomMessageNotification
                {
                    room = roomName,
                    message = text,
                    timestamp = DateTime.Now,
                    fromPlayerInfo = player
                };
                room.messages.Add(stored);
                message.response.status = GluonResponseStatus.SUCCESS;
                Post(() => { if (callback != null) callback(message); });
                NotifyMessage(stored);
                return;
            }
            Post(() => { if (callback != null) callback(message); });
        }

        private Room GetRoom(string roomName)
        {
            Room room;
            if (!rooms.TryGetValue(roomName, out room))
            {
                room = new Room();
                rooms[roomName] = room;
            }
            return room;
        }

        private bool IsMember(Room room)
        {
            return player != null && room.members.Exists(member => member.playerId == player.playerId);
        }

        private void NotifyMessage(ReceiveRoomMessageNotification notification)
        {
            Post(() =>
            {
                foreach (Action<ReceiveRoomMessageNotification> callback in messageCallbacks.ToArray())
                {
                    callback(notification);
                }
            });
        }

        private void NotifyRoomChange(string roomName, string eventName, PlayerInfo who)
        {
            RoomChangeNotification notification = new RoomChangeNotification
            {
                roomName = roomName,
                eventName = eventName,
                players = new List<PlayerInfo> { who }
            };
            Post(() =>
            {
                foreach (Action<RoomChangeNotification> callback in roomChangeCallbacks.ToArray())
                {
                    callback(notification);
                }
            });
        }

        private void Post(Action action)
        {
            pending.Enqueue(action);
        }
    }
}
