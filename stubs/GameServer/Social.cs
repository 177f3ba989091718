// A plain stand-in for the game's own server: the feed (SocialNetworkLayer, SocialNetwork) and the players' profiles,
// linked accounts and friends (SocialManager). A post is kept with its image and the players who liked it; the global
// feed answers a player the posts of the other players that haven't run out, newest first, each as the asker sees it
// (another player's own post is a friend's post to the asker); a like is kept once per player and counted, and puts a
// "post liked" message in the author's queue (Messages.cs). Friends are the players whose linked accounts the asker
// names. Requests that SocialManager sends with a time stamp carry it as their last path part.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GameServer
{
    public sealed partial class Server
    {
        /// <summary>A kept post: what its poster sent, its image and who liked it.</summary>
        sealed class Post
        {
            public string Id, PosterId;
            public long Time, Ttl;
            public int Type;
            public Dictionary<string, object> Data;
            public byte[] Image;
            public readonly HashSet<string> Likers = new HashSet<string>();
            /// <summary>The likes (fans) its poster last reported for it (/mass_like/).</summary>
            public long Likes;
        }

        /// <summary>The message type of a "post liked" message, as the game handles it (MessagingManager.FriendLikeMsgType).</summary>
        const uint PostLikedMessageType = 301;

        /// <summary>The posts by id.</summary>
        Dictionary<string, Post> posts;

        partial void RegisterSocial()
        {
            posts = new Dictionary<string, Post>();
            var profiles = new Dictionary<string, Dictionary<string, object>>();
            // "service:account id" → player id; player id → friends' ids.
            var links = new Dictionary<string, string>();
            var friends = new Dictionary<string, HashSet<string>>();
            int nextPost = 1;

            // /feed_post_nb64/<recipient>/<base64 of {"post_type", "poster_id", "category", "ttl", "feedData"}>, the
            // body the post's image (none for a post without one). The answer: {"result": {"posts": [its data and id]}}.
            Route("/feed_post_nb64/", call =>
            {
                string rest = call.Rest;
                var sent = (Dictionary<string, object>)MiniJSON.Json.Deserialize(Encoding.UTF8.GetString(Convert.FromBase64String(rest.Substring(rest.IndexOf('/') + 1))));
                var post = new Post
                {
                    Id = "post-" + nextPost++, PosterId = Convert.ToString(sent["poster_id"]), Time = Now(), Ttl = Convert.ToInt64(sent["ttl"]),
                    Type = Convert.ToInt32(sent["post_type"]), Data = new Dictionary<string, object>((Dictionary<string, object>)sent["feedData"]),
                    Image = call.Body.Length > 0 ? call.Body : null,
                };
                if (post.Image != null) post.Data["post_image"] = post.Id + ".png";
                posts[post.Id] = post;
                var answered = new Dictionary<string, object>(post.Data) { { "post_id", post.Id } };
                return Answer.Json(new Dictionary<string, object> { { "result", new Dictionary<string, object> { { "posts", new List<object> { answered } } } } });
            });

            // /feed_global/<player>?count=N[&after=T|&before=T]: {"posts": [...]}. "after" takes the posts of its own
            // second and the one before too: the game pulls after its last pull's time on its own clock (this server's
            // whole seconds plus whole seconds since), which can run a second ahead; it keeps a post once by its id.
            Route("/feed_global/", call =>
            {
                string viewer = call.Part(0);
                long after = call.Query.ContainsKey("after") ? Convert.ToInt64(call.Query["after"]) : 0;
                long before = call.Query.ContainsKey("before") ? Convert.ToInt64(call.Query["before"]) : long.MaxValue;
                IEnumerable<Post> feed = posts.Values.Where(p => p.PosterId != viewer && p.Time + p.Ttl > Now() && p.Time >= after - 1 && p.Time < before);
                return Answer.Json(new Dictionary<string, object>
                {
                    { "posts", feed.OrderByDescending(p => p.Time).Take(Convert.ToInt32(call.Query["count"])).Select(p => (object)FeedPost(p, viewer)).ToList() },
                });
            });

            // /like/<poster>/<post>?liker=&fame=&name=: the post, liked, as a feed of one.
            Route("/like/", call =>
            {
                Post post;
                if (!posts.TryGetValue(call.Part(1), out post) || post.PosterId != call.Part(0)) return Answer.Error(404, "No such post");
                string liker = call.Query["liker"];
                if (liker == post.PosterId) return Answer.Error(400, "A player can't like their own post");
                // A new like: the "post liked" message (MessagingManager.FriendLikeMsgType) to the post's author, with
                // what the like request sent.
                if (post.Likers.Add(liker))
                    Queue(post.PosterId, new Dictionary<string, object>
                    {
                        { "msg_type", PostLikedMessageType }, { "sender_ver", call.Headers["x-blammoapp-version"] }, { "recip_uuid", post.PosterId },
                        { "from_uuid", liker }, { "liker_id", liker }, { "feed_item", post.Id }, { "liker_fame", call.Query["fame"] }, { "liker_name", call.Query["name"] },
                    });
                return Answer.Json(new Dictionary<string, object> { { "result", new Dictionary<string, object> { { "posts", new List<object> { FeedPost(post, liker) } } } } });
            });

            // /mass_like/<player>: {"feed_data": [{"post_id", "like_count"}]}, the likes of the player's own posts.
            Route("/mass_like/", call =>
            {
                var reported = ((List<object>)call.Json()["feed_data"]).Cast<Dictionary<string, object>>().ToList();
                Post post;
                if (reported.Any(r => !posts.TryGetValue(Convert.ToString(r["post_id"]), out post) || post.PosterId != call.Part(0)))
                    return Answer.Error(404, "No such post of that player");
                foreach (Dictionary<string, object> r in reported) posts[Convert.ToString(r["post_id"])].Likes = Convert.ToInt64(r["like_count"]);
                return Answer.Json(new Dictionary<string, object>());
            });

            // POST /player_profile/<player>: the profile (Friend.GetDataAsDictionary and more) is kept;
            // GET /player_profile/<player>: {"result": the kept profile}.
            Route("/player_profile/", call =>
            {
                string id = call.Part(0);
                if (call.Method == "POST")
                {
                    profiles[id] = call.Json();
                    return Answer.Json(new Dictionary<string, object> { { "result", profiles[id] } });
                }
                return profiles.ContainsKey(id) ? Answer.Json(new Dictionary<string, object> { { "result", profiles[id] } }) : Answer.Error(404, "No profile of that player");
            });

            // /link_account/<player>/<service>/<account id>: that account is the player's.
            Route("/link_account/", call =>
            {
                links[call.Part(1) + ":" + call.Part(2)] = call.Part(0);
                return Answer.Json(new Dictionary<string, object>());
            });

            // /friends/<player>: {"facebook_ids": [...], "facebook_id", "platform_id", "force"}. The players linked to
            // those Facebook ids become the player's friends (both ways); the answer: {"result": [each friend's profile
            // with its "Id"]}.
            Route("/friends/", call =>
            {
                string id = call.Part(0);
                if (!friends.ContainsKey(id)) friends[id] = new HashSet<string>();
                foreach (object facebookId in (List<object>)call.Json()["facebook_ids"])
                {
                    string friend;
                    if (!links.TryGetValue("facebook:" + facebookId, out friend) || friend == id) continue;
                    friends[id].Add(friend);
                    if (!friends.ContainsKey(friend)) friends[friend] = new HashSet<string>();
                    friends[friend].Add(id);
                }
                return Answer.Json(new Dictionary<string, object>
                {
                    { "result", friends[id].Select(f => (object)new Dictionary<string, object>(profiles.ContainsKey(f) ? profiles[f] : new Dictionary<string, object>()) { ["Id"] = f }).ToList() },
                });
            });
        }

        /// <summary>A kept post in the feed's form, as that player sees it.</summary>
        static Dictionary<string, object> FeedPost(Post post, string viewer)
        {
            const int PlayerPost = 0, FriendPost = 1;
            return new Dictionary<string, object>
            {
                { "post_id", post.Id }, { "poster_id", post.PosterId }, { "raw_ts", post.Time },
                { "post_type", post.Type == PlayerPost && post.PosterId != viewer ? FriendPost : post.Type },
                { "is_project", post.Data.ContainsKey("is_project") && Convert.ToBoolean(post.Data["is_project"]) },
                { "project_stars", post.Data.ContainsKey("project_stars") ? post.Data["project_stars"] : 0 },
                { "data", post.Data },
                { "friend_like_data", new Dictionary<string, object> { { "like_count", post.Likers.Count }, { "liked", post.Likers.Contains(viewer) } } },
                { "likes", post.Likes },
            };
        }
    }
}
