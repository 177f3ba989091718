// A plain stand-in for the game's own server: the message queues (gtMessagingManager). A message sent to a known
// player is kept in that player's queue until the player acknowledges it.
using System.Collections.Generic;

namespace GameServer
{
    public sealed partial class Server
    {
        partial void RegisterMessages()
        {
            var queues = new Dictionary<string, List<Dictionary<string, object>>>();
            uint nextId = 1;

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
                Dictionary<string, object> sent = call.Json();
                var message = new Dictionary<string, object>((Dictionary<string, object>)sent["msg_data"]);
                message["msg_data"] = sent["msg_data"];
                message["id"] = nextId;
                message["hash"] = (nextId++).ToString("x8");
                message["ts"] = Now();
                if (!queues.ContainsKey(id)) queues[id] = new List<Dictionary<string, object>>();
                queues[id].Add(message);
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
    }
}
