// The shell's scenes and prefabs: the notification tray's items, the HUDs, the Options screen and the travel buttons.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static partial class Program
{
    /// <summary>
    /// The notification tray's items, as its prefab lists them (name, script, queue): every item the game queues. HUD
    /// items (the goal preview, the running project's progress) stay until removed; notifications close after their time.
    /// </summary>
    static readonly (string Name, Type Script, NotificationTray.QueueType Queue)[] TrayItems =
    {
        ("LocationNotif", typeof(LocationUI), NotificationTray.QueueType.Notification),
        ("goal", typeof(GoalNotification), NotificationTray.QueueType.Hud),
        ("goal_complete", typeof(GoalNotification), NotificationTray.QueueType.Notification),
        ("project_5star", typeof(ProjectProgressUI), NotificationTray.QueueType.Hud),
        ("MasteryProgress", typeof(MasteryNotification), NotificationTray.QueueType.Notification),
        ("EventProgress", typeof(EventPopIn), NotificationTray.QueueType.Notification),
        (FameManager.NotifTypeOther, typeof(SocialPostNotification), NotificationTray.QueueType.Notification),
        (FameManager.NotifTypePlayer, typeof(SocialPostNotification), NotificationTray.QueueType.Notification),
        // Plain notices (a text and art, no script): a new contact, a new selfie item, a new customization item.
        ("new_contact", null, NotificationTray.QueueType.Notification),
        ("new_selfie", null, NotificationTray.QueueType.Notification),
        ("new_customization", null, NotificationTray.QueueType.Notification)
    };

    static partial void RegisterShell()
    {
        PrefabSetups.Add(component =>
        {
            if (!(component is NotificationTray)) return;
            var items = (List<NotificationTray.TrayItem>)typeof(NotificationTray).GetField("trayItems", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(component);
            foreach (var item in TrayItems)
                items.Add(new NotificationTray.TrayItem { Name = item.Name, Prefab = TrayItemPrefab(item.Name, item.Script), QueueType = item.Queue, Priority = item.Name == "LocationNotif" ? 0 : 1 });
        });
    }

    /// <summary>A tray item's prefab: drawn on the tray's canvas, its script with its texts, images and parts.</summary>
    static GameObject TrayItemPrefab(string name, Type script)
    {
        GameObject prefab = FrameDriver.NewPrefab(name);
        prefab.AddComponent<Canvas>();
        if (script != null) WireParts(prefab.AddComponent(script), 1);
        return prefab;
    }
}

/// <summary>An animator's clips as the engine plays them: a clip's state, once played a frame, ends in the state that follows it.</summary>
public class ClipEnds : MonoBehaviour
{
    public Dictionary<string, string> Next = new Dictionary<string, string>();

    void LateUpdate()
    {
        Animator animator = GetComponent<Animator>();
        foreach (KeyValuePair<string, string> clip in Next)
            if (animator.GetCurrentAnimatorStateInfo(0).IsName(clip.Key))
            {
                animator.Play(clip.Value);
                return;
            }
    }
}
