/*
 * Runs a single on-screen tray that shows one queued item at a time from two priority queues, with
 * notification items taking precedence over HUD items. QueueItem instantiates an item's prefab and
 * queues it, then either opens the tray or closes the current item when the queue head outranks
 * it. Open and Close only forward to the canvas; the handlers for its events drive the animator,
 * and coroutines poll the animator until OnTrayOpened or OnTrayClosed finish the step.
 * Notification items leave the queue once shown and close after their DisplayTime, while HUD items
 * stay queued until removed. Scene-change callbacks disable and re-enable the tray.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using pellaNo.Objects;
using pellaNo.UI;
using pellaNo.Manager;
using pellaNo;

public class NotificationTray : gtComponent
{
	public enum OpenState
	{
		Open,
		Opening,
		Close,
		Closing
	}
	
	public enum QueueType
	{
		Notification,
		Hud
	}
	
	/// <summary>
	/// Inspector entry that QueueItem matches by Name. DisplayTime is in seconds, and a lower
	/// Priority value sits nearer the front of its queue.
	/// </summary>
	[System.Serializable]
	public class TrayItem
	{
		public string Name = string.Empty;
		public GameObject Prefab;
		public int DisplayTime = 3;
		public QueueType QueueType;
		public float Priority;
	}
	
	/// <summary>
	/// Pairs the instantiated object with its config. HUD entries are reused by name instead of
	/// being instantiated again.
	/// </summary>
	private class QueuedItem
	{
		public GameObject Obj;
		public TrayItem TrayItem;
	}
	
	public static NotificationTray Instance
	{
		get
		{
			// Looked up through GameManager on every access rather than stored.
			return GameManager.Instance.GetGtComponent<NotificationTray>();
		}
	}
	
	[SerializeField] private gtCanvas canvas;
	[SerializeField] private Animator animator;
	[SerializeField] private GameObject itemContainer;
	/// <summary>
	/// Scene asset names in which the fade-in callbacks do not re-enable the tray.
	/// </summary>
	[SerializeField] private List<string> hiddenInScenes;
	[SerializeField] private List<TrayItem> trayItems;
	
	/// <summary>
	/// Absolute time in seconds since 1970 at which Update closes the active notification; -1 means
	/// no timed close is pending.
	/// </summary>
	private int activeCloseTime = -1;
	private OpenState currentState = OpenState.Close;
	
	/// <summary>
	/// Canvas callback stored by OnStartClose and invoked by OnTrayClosed once the close animation
	/// finishes.
	/// </summary>
	private gtCanvas.OnFinishCloseCallback finishedClose = null;
	private QueuedItem activeQueueItem = null;
	/// <summary>
	/// Set when a close is requested mid-open; OnTrayOpened then starts the close.
	/// </summary>
	private bool closeOnOpen = false;
	/// <summary>
	/// While true, Open does nothing; Disable and Enable toggle it.
	/// </summary>
	private bool disabled = false;
	
	/// <summary>
	/// AddToQueue keeps each queue ordered by Priority, and index 0 is the next item to show.
	/// </summary>
	private List<QueuedItem> notificationQueue;
	private List<QueuedItem> hudQueue;
	
	private SceneManager sceneManager;
	
	public void Awake()
	{
		notificationQueue = new List<QueuedItem>();
		hudQueue = new List<QueuedItem>();
		
		canvas.OnStartOpen += OnStartOpen;
		canvas.OnStartClose += OnStartClose;
	}
	
	public void Start()
	{
		sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();
	}
	
	public void Update()
	{
		// The check is in whole seconds, so an item with DisplayTime 3 opened at second 100 closes
		// on the first frame at or after 103.
		if (activeCloseTime != -1 && activeCloseTime <= gtTime.SecondsSince1970())
		{
			Close();
		}
	}
	
	public GameObject QueueItem(string name)
	{
		// Queuing outside InScene disables the tray; the item is still queued and waits for
		// Enable.
		if (sceneManager.TransitionStage != gtSceneManager.TransitionType.InScene)
		{
			Disable();
		}
		
		for (int i = 0; i < trayItems.Count; ++i)
		{
			if (name == trayItems[i].Name)
			{
				QueuedItem queuedItem = null;
				
				// HUD items of the same name are deduplicated: the existing entry is returned and
				// nothing new is queued.
				if (trayItems[i].QueueType == QueueType.Hud)
				{
					queuedItem = GetQueuedHudItem(name);
				}
				
				if (queuedItem == null)
				{
					// Instances start hidden under itemContainer, and QueueNextItem activates them
					// when their turn comes.
					GameObject obj = Instantiate(trayItems[i].Prefab) as GameObject;
					obj.SetActive(false);
					obj.transform.SetParent(itemContainer.transform, false);	
					
					queuedItem = new QueuedItem();
					queuedItem.Obj = obj;
					queuedItem.TrayItem = trayItems[i];
				
					switch(trayItems[i].QueueType)
					{
						case QueueType.Notification:
							AddToQueue(queuedItem, notificationQueue);
							break;
						case QueueType.Hud:
							AddToQueue(queuedItem, hudQueue);
							break;
					}
				}
				
				// The notification head outranks any HUD item, so it is the candidate even when a
				// HUD item has a lower Priority.
				QueuedItem queuedHighestPriority = null;
				if (notificationQueue.Count > 0)
				{
					queuedHighestPriority = notificationQueue[0];
				}
				
				if (queuedHighestPriority == null && hudQueue.Count > 0)
				{
					queuedHighestPriority = hudQueue[0];
				}
				
				// An active item from the HUD queue, or from the same queue with a higher Priority
				// value, is closed so that the queue head can be shown. A closed tray opens instead.
				if (activeQueueItem == null || 
					(queuedHighestPriority != null && 
						 (activeQueueItem.TrayItem.QueueType > queuedHighestPriority.TrayItem.QueueType || 
						  (activeQueueItem.TrayItem.QueueType == queuedHighestPriority.TrayItem.QueueType &&
						   activeQueueItem.TrayItem.Priority > queuedHighestPriority.TrayItem.Priority))))
				{
					// When the tray is disabled or not fully closed, Close runs instead, and the
					// Open call at the end of OnTrayClosed then picks up the new head.
					if (!disabled && currentState == OpenState.Close)
					{
						Open();
					}
					else
					{
						Close();
					}
				}
				
				// Callers get the object to fill in; for a deduplicated HUD item, it is the one
				// already queued.
				return queuedItem.Obj;
			}
		}
		
		return null;  
	}
	
	public void RemoveItems(string name, System.Predicate<GameObject> predicate = null)
	{
		// A matching active item is closed rather than removed here, and OnTrayClosed destroys it
		// once it is no longer in a queue.
		if (activeQueueItem != null && activeQueueItem.TrayItem.Name == name)
		{
			if (predicate == null || predicate(activeQueueItem.Obj))
			{
				Close();
			}
		}
		
		RemoveItems(name, predicate, notificationQueue);
		RemoveItems(name, predicate, hudQueue);
	}
	
	public bool IsQueued(string name, System.Predicate<GameObject> predicate = null)
	{
		// The item currently shown counts as queued too, even after a notification has left its
		// queue.
		if (activeQueueItem != null && activeQueueItem.TrayItem.Name == name)
		{
			if (predicate == null || predicate(activeQueueItem.Obj))
			{
				return true;
			}
		}
		
		for (int i = 0; i < notificationQueue.Count; ++i)
		{
			if (notificationQueue[i].TrayItem.Name == name)
			{
				if (predicate == null || predicate(notificationQueue[i].Obj))
				{
					return true;
				}
			}		
		}
		
		for (int i = 0; i < hudQueue.Count; ++i)
		{
			if (hudQueue[i].TrayItem.Name == name)
			{
				if (predicate == null || predicate(hudQueue[i].Obj))
				{
					return true;
				}
			}		
		}
		
		return false;
	}
	
	public override void OnPreSceneChange(gtLocationData sceneData)
	{
		// Every scene change closes the tray and keeps it shut until a fade-in callback enables
		// it.
		Disable();
	}
	
	public override void OnPreFadeIn (gtLocationData sceneData)
	{
		if (notificationQueue.Count > 0)
		{
			// Only the queue head is checked, so a LocationNotif behind another notification does
			// not trigger the early enable.
			QueuedItem item = notificationQueue[0];
			
			// This is... hacky. However, until a better system is thought of, the Location notification must follow
			// these rules
			if (!hiddenInScenes.Contains(sceneData.assetFileName) && !sceneData.isUIScreen && item.TrayItem.Name == "LocationNotif")
			{
				// Trigger the open call (but no animation) since we are showing on load.
				Enable();
			}
		}
	}
	
	public override void OnPostFadeIn(gtLocationData sceneData)
	{
		// Since this notification can be in the queue while this is fading in...
		// and we could have - for example - a reengagement notification, we cant have
		// anything overriding it
		if (!hiddenInScenes.Contains(sceneData.assetFileName) && !sceneData.isUIScreen)
		{
			// Skipped while LocationNotif is showing, since OnPreFadeIn already enabled the tray
			// for it.
			if (activeQueueItem == null || (activeQueueItem != null && activeQueueItem.TrayItem.Name != "LocationNotif"))
			{
				Enable();
			}
		}
	}
	
	public void Disable()
	{
		// Repeated calls do nothing, so a second Disable does not close again.
		if (disabled)
		{
			return;
		}
		
		disabled = true;
		
		Close();
	}
	
	public void Enable()
	{
		if (!disabled)
		{
			return;
		}
		
		disabled = false;
		
		Open();
	}
	
	private void Open() 
	{
		// Guards against re-entering the open sequence; the canvas event handlers do the actual
		// work.
		if (disabled || currentState == OpenState.Open || currentState == OpenState.Opening)
		{
			return;
		}
		
		canvas.Open();
	}

	private void Close() 
	{
		if (currentState == OpenState.Close || currentState == OpenState.Closing)
		{
			return;
		}
		
		// Clearing the timer stops Update from calling Close again while the close runs.
		activeCloseTime = -1;
		canvas.Close();
	}
	
	private void QueueNextItem()
	{
		// Hides the previous item's object, then shows the notification head in preference to the
		// HUD head.
		if (activeQueueItem != null)
		{
			activeQueueItem.Obj.SetActive(false);	
		}
		
		if (notificationQueue.Count > 0)
		{
			activeQueueItem = notificationQueue[0];
			activeQueueItem.Obj.SetActive(true);
		}
		else if (hudQueue.Count > 0)
		{
			activeQueueItem = hudQueue[0];
			activeQueueItem.Obj.SetActive(true);
		}
	}
	
	private void AddToQueue(QueuedItem queueItem, List<QueuedItem> queue)
	{
		for (int i = 0; i < queue.Count; ++i)
		{
			// The comparison is strict, so a new item goes after any existing items of equal
			// Priority: priorities [1, 3, 3] plus a new 3 give [1, 3, 3, new 3].
			if (queueItem.TrayItem.Priority < queue[i].TrayItem.Priority)
			{
				queue.Insert(i, queueItem);
				return;
			}
		}
		
		queue.Insert(queue.Count, queueItem);
	}
	
	private QueuedItem GetQueuedHudItem(string name)
	{
		for (int i = 0; i < hudQueue.Count; ++i)
		{
			if (name == hudQueue[i].TrayItem.Name)
			{
				return hudQueue[i];
			}
		}
		
		return null;
	}
	
	private void RemoveItems(string name, System.Predicate<GameObject> predicate, List<QueuedItem> listToRemove)
	{
		// Matches are collected first and removed afterward, so the list is not changed while it
		// is being walked.
		List<QueuedItem> itemsToRemove =  new List<QueuedItem>();
		
		for (int i = 0; i < listToRemove.Count; ++i)
		{
			QueuedItem obj = listToRemove[i];

			if (obj.TrayItem.Name == name)
			{
				if (predicate == null || predicate(obj.Obj))
				{
					itemsToRemove.Add(listToRemove[i]);
				}
			}
		}
		
		for (int i = 0; i < itemsToRemove.Count; ++i)
		{
			listToRemove.Remove(itemsToRemove[i]);
			
			// The shown item is only dequeued here; OnTrayClosed destroys it because it is no
			// longer in its queue.
			if (itemsToRemove[i] != activeQueueItem)
			{
				Destroy(itemsToRemove[i].Obj);
			}
		}
	}
	
	private void OnStartOpen()
	{
		// Ignored while already opening or open, and during any scene transition stage other than
		// InScene or Loading.
		if (currentState == OpenState.Open || currentState == OpenState.Opening || 
				(sceneManager && sceneManager.TransitionStage != gtSceneManager.TransitionType.InScene && sceneManager.TransitionStage != gtSceneManager.TransitionType.Loading))
		{
			return;
		}

		// Some automatic emmiters (World Event for instance) can cause us to open AND close one after another,
		// therefore, as soon as we open, we're not actually closing (anymore). Disable that flag as we start the open
		closeOnOpen = false;
		
		// if we stopped when closing, well, say we're done closing then :)
		if (finishedClose != null)
		{
			finishedClose = null;
		}
		
		QueueNextItem();
		
		if (activeQueueItem != null)
		{
			// LocationNotif uses the OpenIdle trigger and does not set Opening; the coroutine
			// still sets Open once the animator reports open_idle.
			if(activeQueueItem.TrayItem.Name == "LocationNotif")
			{
				animator.SetTrigger("OpenIdle");
			}
			else
			{
				animator.SetTrigger("Open");
				currentState = OpenState.Opening;
			}

			// The object must be active for StartCoroutine to run.
			if (!gameObject.activeSelf)
			{
				gameObject.SetActive(true);
			}

			StartCoroutine(WaitForOpenAnimationComplete());
		}
		
	}
	
	private void OnStartClose(gtCanvas.OnFinishCloseCallback cb)
	{
		// The callback is stored even when the close is ignored or deferred, so OnTrayClosed can
		// still call it.
		finishedClose = cb;
		
		// we are already closed or are closing
		if (currentState == OpenState.Closing || currentState == OpenState.Close)
		{
			return;
		}
		
		// if we're opening, but not yet opened, flag that we want to actually close
		// as soon as we get the callback
		if (currentState == OpenState.Opening || IsOpening())
		{
			closeOnOpen = true;
			return;
		}
		
		// From Open, the close animation starts and the coroutine waits for close_idle.
		animator.SetTrigger("Close");
		currentState = OpenState.Closing;
		StartCoroutine(WaitForCloseAnimationComplete());
	}
	
	private void OnTrayOpened()
	{
		// cancel any autoqueue's
		activeCloseTime = -1;
		
		// HUD items stay in hudQueue and get no timer, so they stay shown until something calls
		// Close.
		if (activeQueueItem == null || activeQueueItem.TrayItem == null)
		{
			gtLogger.LogError("notifTray", "Tray opened, but not displaying anything!");
		}
		else if (activeQueueItem.TrayItem.QueueType == QueueType.Notification)
		{
			notificationQueue.Remove(activeQueueItem);
			// Notification items leave the queue once fully shown, and Update closes them
			// DisplayTime seconds later.
			activeCloseTime = (int)gtTime.SecondsSince1970() + activeQueueItem.TrayItem.DisplayTime;
		}
		
		// if we're supposed to close on open, do it now
		if (closeOnOpen)
		{
			closeOnOpen = false;
			// Passes the stored callback back in, so the deferred close behaves as if it had just
			// been requested.
			OnStartClose(finishedClose);
		}
	}
	
	private void OnTrayClosed()
	{
		if (finishedClose != null)
		{
			// we're closed to no matter what, actually close
			finishedClose(false, true);
		}
		
		List<QueuedItem> queueToRemoveFrom = null;
		
		// hide previous item
		if (activeQueueItem != null)
		{
		    switch(activeQueueItem.TrayItem.QueueType)
			{
				case QueueType.Notification:
					queueToRemoveFrom = notificationQueue;
					break;
				case QueueType.Hud:
					queueToRemoveFrom = hudQueue;
					break;
			}	
			
			// An item still in its queue is only hidden, for reuse; one no longer queued is
			// destroyed.
			if (queueToRemoveFrom.Contains(activeQueueItem))
			{
				activeQueueItem.Obj.SetActive(false);
			}
			else
			{
				Destroy(activeQueueItem.Obj);
			}
			
			activeQueueItem = null;
		}
		
		// Restart the queueing process. If there are new items, it will open, otherwise it will re-close, and
		// do nothing
		Open();
	}
	
	private IEnumerator WaitForOpenAnimationComplete()
	{
		// Polls the animator's base layer at each end of frame, so these state names must match
		// the animator's open_idle and close_idle states.
		while (!IsOpened())
		{
			yield return new WaitForEndOfFrame();
		}
		
		currentState = OpenState.Open;
		OnTrayOpened();
	}
	
	private IEnumerator WaitForCloseAnimationComplete()
	{
		while (!IsClosed())
		{
			yield return new WaitForEndOfFrame();	
		}
		
		currentState = OpenState.Close;
		OnTrayClosed();
	}
	
	private bool IsOpened()
	{
		return animator.GetCurrentAnimatorStateInfo(0).IsName("open_idle");
	}
	
	private bool IsClosed()
	{
		return animator.GetCurrentAnimatorStateInfo(0).IsName("close_idle");
	}
	
	private bool IsOpening()
	{
		return animator.GetCurrentAnimatorStateInfo(0).IsName("open");
	}
	
	private bool IsClosing()
	{
		return animator.GetCurrentAnimatorStateInfo(0).IsName("close");
	}
}
