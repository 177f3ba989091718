// A plain stand-in for the game's own server: the update check (this machine's clock and the remote constants of
// settings.json), the version check and the asset groups.
using System.Collections.Generic;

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
        }
    }
}
