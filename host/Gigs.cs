// The gigs' scene parts and popup: a gig task object at each marker that the task file of a running group gig's project
// (a collaborative project) names in this location; the timer popup of the wait until the krew's next gig.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Program
{
    static partial void RegisterGigs()
    {
        SceneReferences[(typeof(PopupManager), "simpleTimerPopupPrefab")] = owner => PopupPrefab(typeof(SimpleTimerPopup));
        SceneParts.Add((location, data, sceneName) =>
        {
            var projects = GameManager.Instance ? GameManager.Instance.GetGtComponent<ProjectManager>() : null;
            if (data == null || data.isUIScreen || projects == null || projects.ProjectInstances == null) return;
            foreach (var scene in projects.ProjectInstances.Where(p => ((ProjectManager.ProjectDefinition)p.ProjectDefinition).IsCollab())
                .SelectMany(p => p.ProjectDefinition.ProjectScenes).Where(s => s.SceneName == data.UniqueId))
            {
                var taskFile = Resources.Load<TextAsset>("GameContent/Tasks/" + scene.TaskCategory.CategoryId);
                var tasks = taskFile != null ? MiniJSON.Json.Deserialize(taskFile.text) as Dictionary<string, object> : null;
                if (tasks == null) continue;
                foreach (Dictionary<string, object> task in tasks.Values.OfType<Dictionary<string, object>>())
                {
                    var marker = new GameObject((string)task["marker_name"]);
                    marker.AddComponent<pellaNo.Objects.gtMarker>();
                    marker.AddComponent<GigTask>();
                }
            }
        });
    }
}
