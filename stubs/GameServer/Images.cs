// A plain stand-in for the game's own server: the images. Headshots and emoji (HeadshotStudio, PlayerEmoji), chat
// selfies (ChatNetworkLayer) and the posts' selfies (SelfieCache, kept with the post) are kept in memory as sent; a
// "noredirect" lookup answers the address of the kept image's bytes on this server, as plain text. Reports of players
// (ChatNetworkLayer) are kept too.
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public sealed partial class Server
    {
        partial void RegisterImages()
        {
            // "headshot/<id>/<1x|2x>" or "image/<player>/<image id>" → the bytes.
            var images = new Dictionary<string, byte[]>();
            var reports = new List<Dictionary<string, object>>();

            // The address of a kept image's bytes, or the error answer when none is kept.
            System.Func<string, Answer> address = key => images.ContainsKey(key) ? Answer.Text(Address + "/image_file/" + string.Join("/", key.Split('/').Select(System.Uri.EscapeDataString))) : Answer.Error(404, "No such image");

            // /headshot_nb64/<headshot id>/<1x|2x>, the body the image.
            Route("/headshot_nb64/", call =>
            {
                if (call.Body.Length == 0) return Answer.Error(400, "No image");
                images["headshot/" + call.Part(0) + "/" + call.Part(1)] = call.Body;
                return Answer.Json(new Dictionary<string, object>());
            });
            Route("/headshot_noredirect/", call => address("headshot/" + call.Part(0) + "/" + call.Part(1)));

            // /image/<player>?id=<image id>, the body the image: {"result": {"image_id"}}.
            Route("/image/", call =>
            {
                if (call.Body.Length == 0) return Answer.Error(400, "No image");
                images["image/" + call.Part(0) + "/" + call.Query["id"]] = call.Body;
                return Answer.Json(new Dictionary<string, object> { { "result", new Dictionary<string, object> { { "image_id", call.Query["id"] } } } });
            });
            Route("/image_noredirect/", call => address("image/" + call.Part(0) + "/" + call.Part(1)));

            // /selfie_url_noredirect/<poster>/<post>: the post's image, kept with the post.
            Route("/selfie_url_noredirect/", call =>
            {
                Post post;
                if (!posts.TryGetValue(call.Part(1), out post) || post.PosterId != call.Part(0) || post.Image == null) return Answer.Error(404, "No such selfie");
                images["post/" + post.Id] = post.Image;
                return address("post/" + post.Id);
            });

            Route("/image_file/", call =>
            {
                byte[] bytes;
                return images.TryGetValue(string.Join("/", call.Parts), out bytes) ? Answer.Bytes(bytes, "image/png") : Answer.Error(404, "No such image");
            });

            // /report_user/<player>: {"reported_player", "reason"}.
            Route("/report_user/", call =>
            {
                Dictionary<string, object> report = call.Json();
                if (!players.Contains(System.Convert.ToString(report["reported_player"]))) return Answer.Error(404, "No such player");
                report["reporter"] = call.Part(0);
                reports.Add(report);
                return Answer.Json(new Dictionary<string, object>());
            });
        }
    }
}
