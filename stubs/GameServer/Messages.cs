// A plain stand-in for the game's own server: the message queues (gtMessagingManager). A message sent to a known
// player is kept in that player's queue until the player acknowledges it; so is the server's own message of a like to
// the post's author (Social.cs).
using System.Collections.Generic;

namespace GameServer
{
    public sealed partial class Server
    {
        /// <summary>Each player's queue of messages.</summary>
        Dictionary<string, List<Dictionary<string, object>>> queues;
        uint nextMessageId;

        partial void RegisterMessages()
        {
            queues = new Dictionary<string, List<Dictionary<string, object>>>();
            nextMessageId = 1;

            // POST /msg/<recipient>: {"msg_data": {...}, "msg_type", "sender_ver", "recip_uuid", "from_uuid"}.
            // GET /msg/<player>: {"msgs": [the message's fields with its id, hash and ts]}.
            Route("/msg/", call =>
            {
                string id = call.Part(0);
                if (call.Method == "GET")
                {
                    List<Dictionary<string, object>> queue;
                    return Answer.Json(new Dictionary<string, object> { { "msgs", queues.TryGetValue(id, out queue) ? queue : new List<Dictionary<string, object>>() } });
                }
                if (!players.Contains(id)) return Answer.Error(404, "No such player");
                Queue(id, (Dictionary<string, object>)call.Json()["msg_data"]);
                return Answer.Json(new Dictionary<string, object>());
            });

            // {"accepted_ids": [...]}: those leave the player's queue.
            Route("/ack_messages/", call =>
            {
                List<Dictionary<string, object>> queue;
                if (!queues.TryGetValue(call.Part(0), out queue)) return Answer.Error(404, "No messages for that player");
                var accepted = new HashSet<string>();
                foreach (object id in (List<object>)call.Json()["accepted_ids"]) accepted.Add(id.ToString());
                queue.RemoveAll(m => accepted.Contains(m["id"].ToString()));
                return Answer.Json(new Dictionary<string, object>());
            });
        }

        /// <summary>Puts a message (its msg_data: "msg_type", "sender_ver", "from_uuid" and its own fields) in the player's queue.</summary>
        void Queue(string recipient, Dictionary<string, object> msgData)
        {
            var message = new Dictionary<string, object>(msgData);
            message["msg_data"] = msgData;
            message["id"] = nextMessageId;
            message["hash"] = (nextMessageId++).ToString("x8");
            message["ts"] = Now();
            if (!queues.ContainsKey(recipient)) queues[recipient] = new List<Dictionary<string, object>>();
            queues[recipient].Add(message);
        }
    }
}
