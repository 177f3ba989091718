// A plain stand-in for the game's own server: group gigs, as GigManager sends them (/gig_create, /gig_join/<gig>,
// /gig/<gig>, /gig_claim_task/<gig>/<task>/<option>, /gig_complete_task/<gig>/<task>/<option>, each with ?id=<player>).
// A gig is kept in memory as its starter defined it (its krew's, its tasks with their options' project rewards, its
// target, duration, active task count and capacity); each answer is the gig's state as GigManager reads it:
// {"result": {<gig id>: {"id", "project_name", "start_time", "progress", "members", "state", "active_tasks"}}}.
// The active tasks are the first ones (in the order sent) with an option not yet complete; an option's reward counts
// toward the progress when its owner completes it; the gig is complete once its progress reaches the target or its
// duration has passed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public sealed partial class Server
    {
        sealed class Gig
        {
            public string Id, ProjectName;
            public long StartTime;
            public int Target, Duration, MaxActiveTasks, Capacity, Progress;
            public List<string> Members = new List<string>();
            /// <summary>Each task's options (in the order sent): their reward, state ("unclaimed", "claimed", "complete") and owner.</summary>
            public Dictionary<string, List<GigOption>> Tasks = new Dictionary<string, List<GigOption>>();

            public bool Complete { get { return Progress >= Target || Now() >= StartTime + Duration; } }

            public IEnumerable<string> ActiveTasks
            {
                get { return Tasks.Where(t => t.Value.Any(o => o.State != "complete")).Select(t => t.Key).Take(MaxActiveTasks); }
            }
        }

        sealed class GigOption
        {
            public int Reward;
            public string State = "unclaimed", Owner = string.Empty;
        }

        partial void RegisterGigs()
        {
            var gigs = new Dictionary<string, Gig>();

            // {"gig_def": {"group_id", "project_name", "target", "duration", "max_active_tasks", "capacity",
            // "tasks": {<task id>: {"option_rewards": [...], "cooldown"}}}}: the starter is its first member.
            Route("/gig_create", call =>
            {
                var def = (Dictionary<string, object>)call.Json()["gig_def"];
                if (!krews.ContainsKey(Convert.ToString(def["group_id"]))) return Answer.Error(404, "No such krew");
                var gig = new Gig
                {
                    Id = "gig-" + Guid.NewGuid().ToString("N").Substring(0, 12), ProjectName = (string)def["project_name"], StartTime = Now(),
                    Target = Convert.ToInt32(def["target"]), Duration = Convert.ToInt32(def["duration"]),
                    MaxActiveTasks = Convert.ToInt32(def["max_active_tasks"]), Capacity = Convert.ToInt32(def["capacity"]),
                };
                foreach (KeyValuePair<string, object> task in (Dictionary<string, object>)def["tasks"])
                    gig.Tasks[task.Key] = ((List<object>)((Dictionary<string, object>)task.Value)["option_rewards"]).Select(r => new GigOption { Reward = Convert.ToInt32(r) }).ToList();
                gig.Members.Add(call.Query["id"]);
                gigs[gig.Id] = gig;
                return GigInfo(gig);
            });

            Route("/gig_join/", call => OnGig(gigs, call, gig =>
            {
                if (!gig.Members.Contains(call.Query["id"]))
                {
                    if (gig.Complete || gig.Members.Count >= gig.Capacity) return Answer.Error(400, "The gig is full or over");
                    gig.Members.Add(call.Query["id"]);
                }
                return GigInfo(gig);
            }));

            Route("/gig/", call => OnGig(gigs, call, GigInfo));

            // An active task's unclaimed option, to a member who holds no other option of that task.
            Route("/gig_claim_task/", call => OnOption(gigs, call, (gig, options, option, player) =>
            {
                if (option.State != "unclaimed" || options.Any(o => o.Owner == player)) return Answer.Error(400, "Already claimed");
                option.State = "claimed";
                option.Owner = player;
                return GigInfo(gig);
            }));

            // The option its owner claimed: its reward counts toward the gig's progress.
            Route("/gig_complete_task/", call => OnOption(gigs, call, (gig, options, option, player) =>
            {
                if (option.State != "claimed" || option.Owner != player) return Answer.Error(400, "Not claimed by this player");
                option.State = "complete";
                gig.Progress += option.Reward;
                return GigInfo(gig);
            }));
        }

        /// <summary>Answers for a kept gig (the path's first part), or an error.</summary>
        static Answer OnGig(Dictionary<string, Gig> gigs, Call call, Func<Gig, Answer> answer)
        {
            Gig gig;
            return gigs.TryGetValue(call.Part(0), out gig) ? answer(gig) : Answer.Error(404, "No such gig");
        }

        /// <summary>Answers for an option (gig, task, index in the path) of an active task of a running gig that the player is a member of.</summary>
        static Answer OnOption(Dictionary<string, Gig> gigs, Call call, Func<Gig, List<GigOption>, GigOption, string, Answer> answer)
        {
            return OnGig(gigs, call, gig =>
            {
                string player = call.Query["id"];
                int index = Convert.ToInt32(call.Part(2));
                if (!gig.Members.Contains(player)) return Answer.Error(403, "Not a member of the gig");
                if (gig.Complete || !gig.ActiveTasks.Contains(call.Part(1)) || index < 0 || index >= gig.Tasks[call.Part(1)].Count) return Answer.Error(400, "No such active task option");
                List<GigOption> options = gig.Tasks[call.Part(1)];
                return answer(gig, options, options[index], player);
            });
        }

        static Answer GigInfo(Gig gig)
        {
            var active = new Dictionary<string, object>();
            foreach (string task in gig.ActiveTasks)
                active[task] = new Dictionary<string, object>
                {
                    { "options", gig.Tasks[task].Select(o => (object)new Dictionary<string, object> { { "state", o.State }, { "owner", o.Owner } }).ToList() }
                };
            var info = new Dictionary<string, object>
            {
                { "id", gig.Id }, { "project_name", gig.ProjectName }, { "start_time", gig.StartTime }, { "progress", gig.Progress },
                { "members", gig.Members.Cast<object>().ToList() }, { "state", gig.Complete ? "complete" : "active" }, { "active_tasks", active },
            };
            return Answer.Json(new Dictionary<string, object> { { "result", new Dictionary<string, object> { { gig.Id, info } } } });
        }
    }
}
