// A plain stand-in for the game's own server: krews (groups) and their members, house parties, group vs group (GvG)
// queues and points, and community event contributions, kept in memory and answered from what was sent. Paths and forms
// as gtGroupManager/GroupManager, PartyNetworkLayer, GvgNetworkLayer and CommunityEventNetwork send them (a request
// sent with a time stamp carries it as its last path part). Errors carry the codes those callers map: 13000+ krews,
// 14000+ parties, 15000+ GvG. The settings' "groups" object holds the krew size, the GvG matchmaking wait and the
// community events' goals.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public sealed partial class Server
    {
        /// <summary>The krews by id, each as the dictionary gtGroupManager.ParseGroup reads.</summary>
        Dictionary<string, Dictionary<string, object>> krews;
        /// <summary>The parties by id, as PartyNetworkLayer reads them.</summary>
        Dictionary<string, Dictionary<string, object>> parties;
        /// <summary>GvG: per event, the krews queued (krew id → time queued) and their points and the players' points.</summary>
        Dictionary<string, Dictionary<string, long>> gvgQueued;
        Dictionary<string, Dictionary<string, int>> gvgKrewPoints;
        Dictionary<string, Dictionary<string, int>> gvgPlayerPoints;
        /// <summary>Community events: the contributions' sum per event.</summary>
        Dictionary<string, int> communityCounts;

        partial void RegisterGroups()
        {
            krews = new Dictionary<string, Dictionary<string, object>>();
            parties = new Dictionary<string, Dictionary<string, object>>();
            gvgQueued = new Dictionary<string, Dictionary<string, long>>();
            gvgKrewPoints = new Dictionary<string, Dictionary<string, int>>();
            gvgPlayerPoints = new Dictionary<string, Dictionary<string, int>>();
            communityCounts = new Dictionary<string, int>();

            // Krews: /<action>/<player>/<krew>/<other player or amount>/<time stamp>.
            Route("/group_by_player/", call => Krew(KrewOf(call.Part(0))));
            Route("/group_create/", call =>
            {
                Dictionary<string, object> body = call.Json();
                string name = Convert.ToString(body["name"]).Trim();
                if (name.Length == 0) return Fail(13011, "The krew needs a name");
                if (KrewOf(call.Part(0)) != null) return Fail(13004, "Already in a krew");
                if (krews.Values.Any(k => string.Equals((string)k["name"], name, StringComparison.OrdinalIgnoreCase))) return Fail(13006, "Name taken");
                string id = "krew-" + Guid.NewGuid().ToString("N").Substring(0, 12);
                var krew = new Dictionary<string, object>
                {
                    { "group_id", id }, { "name", name }, { "slogan", Convert.ToString(body["slogan"]) }, { "leader_id", call.Part(0) },
                    { "private", Convert.ToBoolean(body["private"]) }, { "max_members", GroupSetting("max_members", 20) },
                    { "members", new List<object>() }, { "requests", new List<object>() }, { "invitations", new List<object>() },
                    { "banned", new List<object>() }, { "kicked", new List<object>() },
                };
                krews[id] = krew;
                AddMember(krew, call.Part(0));
                return Krew(krew);
            });
            Route("/group_join/", call => Join(call.Part(0), FindKrew(call.Part(1))));
            Route("/group_join_random/", call => Join(call.Part(0), krews.Values.FirstOrDefault(k => !(bool)k["private"] && Members(k).Count < Convert.ToInt32(k["max_members"]))));
            Route("/group_leave/", call => Member(call, (krew, player, other) =>
            {
                Members(krew).RemoveAll(m => Id(m) == player);
                // The next member leads; an empty krew stays, without a leader, for the next to join.
                if ((string)krew["leader_id"] == player) krew["leader_id"] = Members(krew).Count > 0 ? Id(Members(krew)[0]) : string.Empty;
                return Answer.Json(new Dictionary<string, object> { { "result", new Dictionary<string, object>() } });
            }));
            Route("/group_settings/", call => Leader(call, (krew, player, other) =>
            {
                foreach (KeyValuePair<string, object> setting in call.Json())
                    if (setting.Key == "name" || setting.Key == "slogan" || setting.Key == "private") krew[setting.Key] = setting.Value;
                return Krew(krew);
            }));
            Route("/group_kick/", call => Leader(call, (krew, player, other) =>
            {
                if (Members(krew).RemoveAll(m => Id(m) == other) == 0) return Fail(13005, "Not in the krew");
                List(krew, "kicked").Add(new Dictionary<string, object> { { "id", other }, { "time", Now() } });
                return Krew(krew);
            }));
            Route("/group_ban/", call => Leader(call, (krew, player, other) =>
            {
                Members(krew).RemoveAll(m => Id(m) == other);
                List(krew, "banned").Add(other);
                return Krew(krew);
            }));
            Route("/group_unban/", call => Leader(call, (krew, player, other) => { List(krew, "banned").Remove(other); return Krew(krew); }));
            Route("/group_set_leader/", call => Leader(call, (krew, player, other) =>
            {
                if (MemberEntry(krew, other) == null) return Fail(13005, "Not in the krew");
                krew["leader_id"] = other;
                return Krew(krew);
            }));
            Route("/group_invite/", call => Member(call, (krew, player, other) =>
            {
                List(krew, "invitations").Add(new Dictionary<string, object> { { "id", other }, { "time", Now() } });
                return Krew(krew);
            }));
            Route("/group_cancel_invite/", call => Member(call, (krew, player, other) =>
            {
                if (List(krew, "invitations").RemoveAll(i => Id(i) == other) == 0) return Fail(13008, "No such invitation");
                return Krew(krew);
            }));
            Route("/group_decline_request/", call => Leader(call, (krew, player, other) =>
            {
                if (!List(krew, "requests").Remove(other)) return Fail(13008, "No such request");
                return Krew(krew);
            }));
            Route("/group_request_invite/", call =>
            {
                Dictionary<string, object> krew = FindKrew(call.Part(1));
                if (krew == null) return Fail(13001, "No such krew");
                if (List(krew, "banned").Contains(call.Part(0))) return Fail(13007, "Banned");
                if (!List(krew, "requests").Contains(call.Part(0))) List(krew, "requests").Add(call.Part(0));
                return Answer.Json(new Dictionary<string, object> { { "result", true } });
            });
            Route("/group_send_xp/", call => Member(call, (krew, player, other) =>
            {
                Dictionary<string, object> to = MemberEntry(krew, other);
                if (to == null) return Fail(13005, "Not in the krew");
                List(to, "senders").Add(new Dictionary<string, object> { { "id", player }, { "amount", Convert.ToInt32(call.Part(3)) }, { "time", Now() } });
                return Krew(krew);
            }));
            Route("/group_accept_xp/", call => Member(call, (krew, player, other) =>
            {
                Dictionary<string, object> self = MemberEntry(krew, player);
                Dictionary<string, object> sent = List(self, "senders").Cast<Dictionary<string, object>>().FirstOrDefault(s => Id(s) == other);
                if (sent == null) return Fail(13008, "Nothing sent");
                List(self, "senders").Remove(sent);
                self["xp"] = Convert.ToInt32(self["xp"]) + Convert.ToInt32(sent["amount"]);
                return Krew(krew);
            }));
            Route("/group_inc_xp/", call => Member(call, (krew, player, other) =>
            {
                Dictionary<string, object> self = MemberEntry(krew, player);
                self["xp"] = Convert.ToInt32(self["xp"]) + Convert.ToInt32(other);
                return Krew(krew);
            }));
            Route("/group_giftbox/", call => Member(call, (krew, player, other) => Krew(krew)));
            Route("/group_search/", call =>
            {
                string text = call.Query.ContainsKey("name") ? call.Query["name"] : string.Empty;
                return KrewList(krews.Values.Where(k => ((string)k["name"]).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0));
            });
            Route("/group_random/", call => KrewList(krews.Values.Where(k => !(bool)k["private"]).Take(call.Query.ContainsKey("count") ? Convert.ToInt32(call.Query["count"]) : 10)));
            Route("/group_friends/", call =>
            {
                var friends = new HashSet<string>(((List<object>)call.Json()["friends"]).Select(Convert.ToString));
                return KrewList(krews.Values.Where(k => Members(k).Any(m => friends.Contains(Id(m)))));
            });

            // Parties: /start_party/<player>, /party_rsvp/<player>/<party>, /party_by_player/<host>, /finish_party/<player>/<party>,
            // /inc_party_prog/<player>/<party>/<amount>, /party/<party>.
            Route("/start_party/", call =>
            {
                Dictionary<string, object> body = call.Json();
                string host = call.Part(0), house = Convert.ToString(body["house"]);
                if (parties.Values.Any(p => Running(p) && (string)p["host_id"] == host && (string)p["house"] == house)) return Fail(14006, "That house has a party");
                string id = "party-" + Guid.NewGuid().ToString("N").Substring(0, 12);
                long now = Now();
                var party = new Dictionary<string, object>
                {
                    { "party_id", id }, { "host_id", host }, { "house", house }, { "start_time", now },
                    { "expiry", now + Convert.ToInt64(body["duration"]) }, { "furniture", body["furniture_list"] }, { "attendee_list", new List<object>() },
                    { "progress", 0 }, { "max_progress", Convert.ToInt32(body["max_progress"]) }, { "max_guests", Convert.ToInt32(body["max_guests"]) },
                    { "guest_points", Convert.ToInt32(body["guest_points"]) }, { "state", "active" },
                };
                if (body.ContainsKey("gvg_event_id"))
                {
                    party["gvg_event_id"] = body["gvg_event_id"];
                    AddGvgPoints(Convert.ToString(body["gvg_event_id"]), host, Convert.ToInt32(body["host_points"]));
                }
                parties[id] = party;
                return Answer.Json(new Dictionary<string, object> { { "result", party } });
            });
            Route("/party_rsvp/", call =>
            {
                Dictionary<string, object> party;
                if (!parties.TryGetValue(call.Part(1), out party)) return Fail(14001, "No such party");
                if (!Running(party)) return Fail(14004, "The party is over");
                var guests = (List<object>)party["attendee_list"];
                if (!guests.Contains(call.Part(0)))
                {
                    if (guests.Count >= Convert.ToInt32(party["max_guests"])) return Fail(14002, "The party is full");
                    guests.Add(call.Part(0));
                    if (party.ContainsKey("gvg_event_id")) AddGvgPoints((string)party["gvg_event_id"], call.Part(0), Convert.ToInt32(party["guest_points"]));
                }
                return Answer.Json(new Dictionary<string, object> { { "result", party } });
            });
            Route("/party_by_player/", call => Answer.Json(new Dictionary<string, object>
            {
                { "result", parties.Values.Where(p => (string)p["host_id"] == call.Part(0) && Running(p)).Cast<object>().ToList() }
            }));
            Route("/finish_party/", call =>
            {
                Dictionary<string, object> party;
                if (!parties.TryGetValue(call.Part(1), out party)) return Fail(14001, "No such party");
                if ((string)party["host_id"] != call.Part(0)) return Fail(14003, "Only the host ends the party");
                party["state"] = "finished";
                return Answer.Json(new Dictionary<string, object> { { "result", party } });
            });
            Route("/inc_party_prog/", call =>
            {
                Dictionary<string, object> party;
                if (!parties.TryGetValue(call.Part(1), out party)) return Fail(14001, "No such party");
                if (!Running(party)) return Fail(14004, "The party is over");
                if ((string)party["host_id"] != call.Part(0) && !((List<object>)party["attendee_list"]).Contains(call.Part(0))) return Fail(14007, "Not a guest");
                int amount = Convert.ToInt32(call.Part(2));
                if (amount <= 0) return Fail(14005, "Bad progress");
                party["progress"] = Math.Min(Convert.ToInt32(party["max_progress"]), Convert.ToInt32(party["progress"]) + amount);
                return Answer.Json(new Dictionary<string, object> { { "result", party } });
            });
            Route("/party/", call =>
            {
                Dictionary<string, object> party;
                if (!parties.TryGetValue(call.Part(0), out party)) return Fail(14001, "No such party");
                return Answer.Json(new Dictionary<string, object> { { "result", party } });
            });

            // GvG: a krew queues for an event; once the matchmaking wait is over it is matched with the krews queued by then.
            Route("/gvg_event_queue_group", call =>
            {
                Dictionary<string, object> body = call.Json();
                string eventId = Convert.ToString(body["event_id"]), krewId = Convert.ToString(body["group_id"]);
                if (FindKrew(krewId) == null) return Fail(15002, "No such krew");
                Dictionary<string, long> queued = Entry(gvgQueued, eventId);
                if (queued.ContainsKey(krewId)) return Fail(15010, "Already queued");
                queued[krewId] = Now();
                Entry(gvgKrewPoints, eventId)[krewId] = Entry(gvgKrewPoints, eventId).TryGetValue(krewId, out int points) ? points : 0;
                return GvgStatus(eventId, krewId);
            });
            Route("/gvg_event_group_status/", call =>
            {
                Dictionary<string, long> queued = Entry(gvgQueued, call.Part(0));
                if (!queued.ContainsKey(call.Part(1))) return Fail(15014, "The krew is not in the event");
                return GvgStatus(call.Part(0), call.Part(1));
            });
            Route("/gvg_event_match_leaderboard/", call =>
            {
                string eventId = call.Part(0), krewId = call.Part(1);
                if (!Entry(gvgQueued, eventId).ContainsKey(krewId) || !Matched(eventId, krewId)) return Fail(15002, "The krew is not in a match");
                Dictionary<string, int> points = Entry(gvgKrewPoints, eventId);
                var groupPoints = new Dictionary<string, object>();
                // Ranked: the most points first.
                foreach (string id in Match(eventId, krewId).OrderByDescending(id => points.TryGetValue(id, out int p) ? p : 0))
                {
                    Dictionary<string, object> krew = FindKrew(id);
                    groupPoints[id] = new Dictionary<string, object> { { "name", krew != null ? krew["name"] : id }, { "points", points.TryGetValue(id, out int p) ? p : 0 } };
                }
                Dictionary<string, object> own = FindKrew(krewId);
                var playerPoints = new Dictionary<string, object>();
                foreach (KeyValuePair<string, int> player in Entry(gvgPlayerPoints, eventId))
                    if (own != null && MemberEntry(own, player.Key) != null) playerPoints[player.Key] = player.Value;
                return Answer.Json(new Dictionary<string, object> { { "result", new Dictionary<string, object> { { "group_points", groupPoints }, { "player_points", playerPoints } } } });
            });

            // Community events: /green_lantern/<event> reads the progress, /green_lanternv2 adds the players' contributions.
            Route("/green_lanternv2", call =>
            {
                string eventId = null;
                foreach (Dictionary<string, object> contribution in ((List<object>)call.Json()["event"]).Cast<Dictionary<string, object>>())
                {
                    eventId = Convert.ToString(contribution["name"]);
                    if (CommunityGoals(eventId) == null) return Fail(404, "No such event");
                    communityCounts[eventId] = (communityCounts.TryGetValue(eventId, out int count) ? count : 0) + Convert.ToInt32(contribution["val"]);
                }
                return Community(eventId);
            });
            Route("/green_lantern/", call => CommunityGoals(call.Part(0)) == null ? Fail(404, "No such event") : Community(call.Part(0)));
        }

        /// <summary>An error answer with the code the caller maps.</summary>
        static Answer Fail(int code, string reason)
        {
            Answer answer = Answer.Error(400, reason);
            answer.Body = System.Text.Encoding.UTF8.GetBytes(MiniJSON.Json.Serialize(new Dictionary<string, object>
            {
                { "error", new Dictionary<string, object> { { "error_code", code }, { "http_code_msg", "Bad Request" }, { "reason", reason } } }
            }));
            return answer;
        }

        static int GroupSetting(string name, int otherwise)
        {
            Dictionary<string, object> groups = Settings("groups");
            return groups != null && groups.ContainsKey(name) ? Convert.ToInt32(groups[name]) : otherwise;
        }

        static string Id(object entry) { return Convert.ToString(((Dictionary<string, object>)entry)["id"]); }
        static List<object> List(Dictionary<string, object> owner, string key) { return (List<object>)owner[key]; }
        static List<object> Members(Dictionary<string, object> krew) { return List(krew, "members"); }
        static Dictionary<string, T> Entry<T>(Dictionary<string, Dictionary<string, T>> table, string key)
        {
            if (!table.ContainsKey(key)) table[key] = new Dictionary<string, T>();
            return table[key];
        }

        Dictionary<string, object> FindKrew(string id) { return id != null && krews.ContainsKey(id) ? krews[id] : null; }
        Dictionary<string, object> KrewOf(string player) { return krews.Values.FirstOrDefault(k => MemberEntry(k, player) != null); }
        static Dictionary<string, object> MemberEntry(Dictionary<string, object> krew, string player)
        {
            return (Dictionary<string, object>)Members(krew).FirstOrDefault(m => Id(m) == player);
        }

        static void AddMember(Dictionary<string, object> krew, string player)
        {
            Members(krew).Add(new Dictionary<string, object> { { "id", player }, { "joined", Now() }, { "xp", 0 }, { "senders", new List<object>() } });
            if ((string)krew["leader_id"] == string.Empty) krew["leader_id"] = player;
            List(krew, "requests").Remove(player);
            List(krew, "invitations").RemoveAll(i => Id(i) == player);
        }

        /// <summary>The krew as the answer's result; no krew is an empty result.</summary>
        static Answer Krew(Dictionary<string, object> krew)
        {
            return Answer.Json(new Dictionary<string, object> { { "result", krew ?? new Dictionary<string, object>() } });
        }

        static Answer KrewList(IEnumerable<Dictionary<string, object>> found)
        {
            return Answer.Json(new Dictionary<string, object> { { "result", found.Cast<object>().ToList() } });
        }

        Answer Join(string player, Dictionary<string, object> krew)
        {
            if (krew == null) return Fail(13001, "No such krew");
            if (KrewOf(player) != null) return Fail(13004, "Already in a krew");
            if (List(krew, "banned").Contains(player)) return Fail(13007, "Banned");
            if ((bool)krew["private"] && !List(krew, "invitations").Any(i => Id(i) == player)) return Fail(13010, "The krew is private");
            if (Members(krew).Count >= Convert.ToInt32(krew["max_members"])) return Fail(13002, "The krew is full");
            AddMember(krew, player);
            return Krew(krew);
        }

        /// <summary>A krew change by one of its members: /action/player/krew/other.</summary>
        Answer Member(Call call, Func<Dictionary<string, object>, string, string, Answer> change)
        {
            Dictionary<string, object> krew = FindKrew(call.Part(1));
            if (krew == null) return Fail(13001, "No such krew");
            if (MemberEntry(krew, call.Part(0)) == null) return Fail(13005, "Not in the krew");
            return change(krew, call.Part(0), call.Part(2));
        }

        /// <summary>A krew change only its leader makes.</summary>
        Answer Leader(Call call, Func<Dictionary<string, object>, string, string, Answer> change)
        {
            return Member(call, (krew, player, other) => (string)krew["leader_id"] != player ? Fail(13003, "Only the leader can") : change(krew, player, other));
        }

        static bool Running(Dictionary<string, object> party)
        {
            return (string)party["state"] == "active" && Convert.ToInt64(party["expiry"]) > Now();
        }

        /// <summary>GvG points of a player's krew, and the player's own, in that event (while the krew is queued).</summary>
        void AddGvgPoints(string eventId, string player, int points)
        {
            Dictionary<string, object> krew = KrewOf(player);
            if (krew == null || !Entry(gvgQueued, eventId).ContainsKey((string)krew["group_id"])) return;
            Dictionary<string, int> krewPoints = Entry(gvgKrewPoints, eventId), playerPoints = Entry(gvgPlayerPoints, eventId);
            krewPoints[(string)krew["group_id"]] = (krewPoints.TryGetValue((string)krew["group_id"], out int k) ? k : 0) + points;
            playerPoints[player] = (playerPoints.TryGetValue(player, out int p) ? p : 0) + points;
        }

        long MatchTime(string eventId, string krewId) { return gvgQueued[eventId][krewId] + GroupSetting("gvg_matchmaking_seconds", 0); }
        bool Matched(string eventId, string krewId) { return Now() >= MatchTime(eventId, krewId); }

        /// <summary>The krews in that krew's match: those queued by its matchmaking time.</summary>
        IEnumerable<string> Match(string eventId, string krewId)
        {
            long time = MatchTime(eventId, krewId);
            return gvgQueued[eventId].Where(q => q.Value <= time).Select(q => q.Key);
        }

        Answer GvgStatus(string eventId, string krewId)
        {
            var status = new Dictionary<string, object>();
            if (Matched(eventId, krewId)) status["status"] = "matched";
            else
            {
                status["status"] = "queued";
                status["time_till_matchmaking"] = MatchTime(eventId, krewId) - Now();
            }
            return Answer.Json(new Dictionary<string, object> { { "result", status } });
        }

        static List<object> CommunityGoals(string eventId)
        {
            Dictionary<string, object> groups = Settings("groups");
            var goals = groups != null ? groups["community_goals"] as Dictionary<string, object> : null;
            return goals != null && eventId != null && goals.ContainsKey(eventId) ? (List<object>)goals[eventId] : null;
        }

        Answer Community(string eventId)
        {
            return Answer.Json(new Dictionary<string, object> { { "count", communityCounts.TryGetValue(eventId, out int count) ? count : 0 }, { "goals", CommunityGoals(eventId) } });
        }
    }
}
