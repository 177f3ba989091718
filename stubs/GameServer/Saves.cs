// A plain stand-in for the game's own server: the saves (gtSaveGameManager). A posted save (its summary and its
// highest bucket's bytes) is kept in memory per account id; the lookup answers the kept ones, each with the address of
// its bucket file on this server; a wipe forgets one.
using System;
using System.Collections.Generic;
using System.Text;

namespace GameServer
{
    public sealed partial class Server
    {
        /// <summary>A kept save: its summary (meta), the highest bucket's bytes and the device that sent it.</summary>
        sealed class Save
        {
            public Dictionary<string, object> Meta;
            public byte[] Highest;
            public string DeviceId, DeviceType;
        }

        partial void RegisterSaves()
        {
            var saves = new Dictionary<string, Save>();

            // /save_post_nb64/<player id>/<base64 of {"meta": {...}, "data": {...}}>, the body the highest bucket.
            Route("/save_post_nb64/", call =>
            {
                string rest = call.Rest;
                int slash = rest.IndexOf('/');
                string playerId = rest.Substring(0, slash);
                var body = MiniJSON.Json.Deserialize(Encoding.UTF8.GetString(Convert.FromBase64String(rest.Substring(slash + 1)))) as Dictionary<string, object>;
                var meta = body["meta"] as Dictionary<string, object>;
                if (meta == null || call.Body.Length == 0) return Answer.Error(400, "No save summary or data");
                string deviceId, os;
                call.Headers.TryGetValue("x-blammoapp-deviceid", out deviceId);
                call.Headers.TryGetValue("x-blammoapp-os", out os);
                saves[playerId] = new Save { Meta = meta, Highest = call.Body, DeviceId = deviceId ?? string.Empty, DeviceType = os ?? string.Empty };
                return Answer.Json(new Dictionary<string, object>());
            });

            // {"account_ids": [...]}: the kept saves of those ids, by id (none kept: {}).
            Route("/save_get_multiple/", call =>
            {
                var found = new Dictionary<string, object>();
                foreach (object id in (List<object>)call.Json()["account_ids"])
                {
                    Save save;
                    if (id == null || !saves.TryGetValue(id.ToString(), out save)) continue;
                    found[id.ToString()] = new Dictionary<string, object>
                    {
                        { "account_id", id.ToString() },
                        { "device_id", save.DeviceId },
                        { "device_type", save.DeviceType },
                        { "meta", save.Meta },
                        { "files", new Dictionary<string, object> { { "highest", Address + "/save_file/" + Uri.EscapeDataString(id.ToString()) + "/highest" } } },
                        { "last_save", new Dictionary<string, object> { { "highest", save.Meta.ContainsKey("save_time") ? save.Meta["save_time"] : 0 } } },
                        { "char_summary", new Dictionary<string, object> { { "level", save.Meta.ContainsKey("level") ? save.Meta["level"] : "1" }, { "hard", save.Meta.ContainsKey("hard") ? save.Meta["hard"] : "0" }, { "soft", save.Meta.ContainsKey("soft") ? save.Meta["soft"] : "0" } } },
                    };
                }
                return Answer.Json(found);
            });

            // A kept save's bucket file, as the lookup's "files" name it.
            Route("/save_file/", call =>
            {
                Save save;
                return saves.TryGetValue(call.Part(0), out save) && call.Part(1) == "highest" ? Answer.Bytes(save.Highest, "application/octet-stream") : Answer.Error(404, "No such save file");
            });

            Route("/wipe_data/", call => saves.Remove(call.Part(0)) ? Answer.Json(new Dictionary<string, object>()) : Answer.Error(404, "No save of that account"));
        }
    }
}
