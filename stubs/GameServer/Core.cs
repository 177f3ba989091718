// A plain stand-in for the game's own server: the update check (this machine's clock and the remote constants of
// settings.json), the version check (against the latest version that settings.json names) and the asset groups that
// each device joins.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public sealed partial class Server
    {
        partial void RegisterCore()
        {
            // gtNetworkManager.CheckForUpdates: /assets/check/<app version>/<time stamp>. No bundles, videos or level
            // packs to download: this server has none.
            Route("/assets/check/", call => Answer.Json(new Dictionary<string, object>
            {
                { "server_time", Now() },
                { "constants", Settings("constants") ?? new Dictionary<string, object>() },
                { "update_title", string.Empty },
                { "update_message", string.Empty },
                { "bundles", new List<object>() },
                { "videos", new List<object>() },
                { "level_packs", new List<object>() },
                { "level_videos", new List<object>() },
            }));

            // gtGameVersionCheck: /version_check/<app version>: {"version": the latest, "status": 1 up to date, 0 older,
            // -2 a version this server doesn't know (a newer one, or not a version).
            Route("/version_check/", call =>
            {
                string latest = Convert.ToString(Settings("versions")["latest"]);
                Version sent, known = Version.Parse(latest);
                int status = !Version.TryParse(call.Part(0), out sent) || sent > known ? -2 : sent == known ? 1 : 0;
                return Answer.Json(new Dictionary<string, object> { { "version", latest }, { "status", status } });
            });

            // gtAssetGroupManager, its host this server's /asset_groups: /asset_groups?deviceid=, /asset_groups_join/<group>
            // and /asset_groups_leave/<group> answer {"groups": {each group ever joined: whether this device is in it}}.
            var members = new Dictionary<string, HashSet<string>>();
            Func<Call, Answer> groups = call =>
            {
                string device = call.Query["deviceid"];
                return Answer.Json(new Dictionary<string, object> { { "groups", members.ToDictionary(g => g.Key, g => (object)g.Value.Contains(device)) } });
            };
            Route("/asset_groups", groups);
            Route("/asset_groups_join/", call =>
            {
                if (!members.ContainsKey(call.Part(0))) members[call.Part(0)] = new HashSet<string>();
                members[call.Part(0)].Add(call.Query["deviceid"]);
                return groups(call);
            });
            Route("/asset_groups_leave/", call =>
            {
                if (!members.ContainsKey(call.Part(0))) return Answer.Error(404, "No such asset group");
                members[call.Part(0)].Remove(call.Query["deviceid"]);
                return groups(call);
            });
        }
    }
}
