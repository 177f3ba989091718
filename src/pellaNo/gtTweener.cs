/*
 * Keeps a static list of gtTweenObject entries, each tied to one IGtTweenable scene object, and
 * advances them once per Update call. Create must run first: AddTween throws without it, and the
 * lookup and removal methods read the list without checking. Update steps each tween on game time
 * or fixed game time, then removes tweens that have passed their end time or are dead and calls
 * Finish on them. A destroy listener on each scene object removes its tweens when the object is
 * destroyed.
 */
using System.Collections.Generic;

using pellaNo;
using pellaNo.Objects;

namespace pellaNo {

	public static class gtTweener
	{
		public enum ProgressStyle
		{
			Linear,
			Cubic,
			EaseIn,
			EaseOut,
			EaseInOut
		}
		public enum SpaceType
		{
			Local,
			Global
		}
		public enum EffectType
		{
			Sine,
			HalfSine,
			Bounce,
			UpDown,
			None
		}
		public enum TweenType
		{
			X,
			Y,
			localX,
			localY,
			AnchoredX,
			AnchoredY,
			Alpha,
			Fade,
			ScaleX,
			ScaleY,
			SizeDeltaX,
			SizeDeltaY,
			Dims,
			Custom,
			Colour,
			Curved,
			Count,
		};

		/// <summary>
		/// Read only by AddTween, so changing it affects later additions, not tweens already in the
		/// list.
		/// </summary>
		private static bool allowDuplicateTweens = false;
		
		public static bool AllowDuplicateTweens {
			get { return allowDuplicateTweens; }
			set { allowDuplicateTweens = value; }
		}

		
		private static List<gtTweenObject> tweenObjectList = null;
		
		public static void Create()
		{
			tweenObjectList = new List<gtTweenObject>();
		}
		
		/// <summary>
		/// When duplicates are off and the object already has a tween, that tween is returned
		/// unchanged: the durationMS, progressStyle and useFixedTime of this call are ignored.
		/// </summary>
		public static gtTweenObject AddTween (IGtTweenable sceneObject, double durationMS, ProgressStyle progressStyle = ProgressStyle.Linear, bool useFixedTime = false)
		{
			if (tweenObjectList == null)
			{
				throw new gtTweenException("gtTweener wasn't created.", gtErrorCode.BadOperation);
			}
		
			// Check for duplicates.  If one already exists then return that one.
			if (!allowDuplicateTweens)
			{
				for (int i = 0; i < tweenObjectList.Count; i++)
				{
					if (tweenObjectList[i].SceneObject == sceneObject)
						return tweenObjectList[i];
				}
			}
			
			gtTweenObject newTween = new gtTweenObject(sceneObject, durationMS, useFixedTime);
			tweenObjectList.Add(newTween);
			
			newTween.SetProgressStyle(progressStyle);

            // Removing before adding keeps a single OnDestroy registration per scene object even
            // when duplicate tweens share it.
            newTween.SceneObject.RemoveDestroyListener(null, OnDestroy);
			newTween.SceneObject.AddDestroyListener(null, OnDestroy);
			
			return newTween;
		}

		public static int GetTweenObjectIndex (IGtTweenable gameObject)
		{
			for (int i = 0; i < tweenObjectList.Count; i++)
			{
				if (tweenObjectList[i].SceneObject == gameObject)
					return i;
			}
			return -1;
		}

		public static gtTweenObject GetTweenObject (IGtTweenable gameObject)
		{
			for (int i = 0; i < tweenObjectList.Count; i++)
			{
				if (tweenObjectList[i].SceneObject == gameObject)
					return tweenObjectList[i];
			}
			return null;
		}
		
		/// <summary>
		/// The GameObject overloads match through each tween's GetGameObject rather than its
		/// SceneObject, returning the first match or -1 or false.
		/// </summary>
		public static int GetTweenObjectIndex (UnityEngine.GameObject gameObject)
		{
			for (int i = 0; i < tweenObjectList.Count; i++)
			{
				if (tweenObjectList[i].GetGameObject() == gameObject)
					return i;
			}
			return -1;
		}
		
		public static bool HasTween (IGtTweenable gameObject)
		{
			for (int i = 0; i < tweenObjectList.Count; i++)
			{
				if (tweenObjectList[i].SceneObject == gameObject)
					return true;
			}
			return false;
		}
		
		public static bool HasTween (UnityEngine.GameObject gameObject)
		{
			for (int i = 0; i < tweenObjectList.Count; i++)
			{
				if (tweenObjectList[i].GetGameObject() == gameObject)
					return true;
			}
			return false;
		}


		public static void RemoveTween(IGtTweenable sceneObject)
		{		
			if (sceneObject == null)
				return;
			
			// The scan restarts after every removal because List.Remove shifts later entries; it
			// removes all tweens for the object plus any null entries.
			bool removeAgain = true;
			while (removeAgain)
			{
				removeAgain = false;
				for (int i = 0; i < tweenObjectList.Count; i++)
				{
					if (tweenObjectList[i] == null || tweenObjectList[i].SceneObject == sceneObject)
					{
						removeAgain = true;
						RemoveTween(tweenObjectList[i]);
						break;
					}
				}
			}
		}
		
		public static void RemoveTween(UnityEngine.GameObject sceneObject)
		{		
			if (sceneObject == null)
				return;
			
			bool removeAgain = true;
			while (removeAgain)
			{
				removeAgain = false;
				for (int i = 0; i < tweenObjectList.Count; i++)
				{
					// Entries whose GameObject now compares equal to null are purged on any call,
					// whichever object was asked for.
					if (tweenObjectList[i] == null || tweenObjectList[i].GetGameObject() == null)
					{
						removeAgain = true;
						RemoveTween(tweenObjectList[i]);
						break;
					}
					else if (tweenObjectList[i].GetGameObject() == sceneObject)
					{
						removeAgain = true;
						RemoveTween(tweenObjectList[i]);
						break;
					}
				}
			}
		}

		/// <summary>
		/// If any tween reports completion in the first loop, the method returns at once: later
		/// tweens are not advanced and the end-time sweep below is skipped until the next call.
		/// </summary>
		public static void Update()
		{
			double currentGameTime = gtTimer.CurrentGameTime;
			gtTweenObject currentTween = null;
			for (int i = 0; i < tweenObjectList.Count; i++)
			{
				currentTween = tweenObjectList[i];

				// Each tween picks its own clock, so fixed-time and normal tweens can share the
				// list.
				currentGameTime = gtTimer.CurrentGameTime;
				if (currentTween.UseFixedUpdateTime)
					currentGameTime = gtTimer.CurrentFixedGameTime;

				// stop with the first removal, otherwise we might have the index shifted by the time we're back here
				if (currentTween.HandleTween(currentGameTime))
				{
					RemoveTween(currentTween);
					return;
				}
			}
			
			bool retry = true;
			while (retry)
			{
				retry = false;
				for (int i = 0; i < tweenObjectList.Count; i++)
				{
					currentTween = tweenObjectList[i];

					currentGameTime = gtTimer.CurrentGameTime;
					if (currentTween.UseFixedUpdateTime)
						currentGameTime = gtTimer.CurrentFixedGameTime;

					// Example: a tween whose EndTime is 1500 is removed and finished on the first
					// call where its clock reads 1500 or more.
					if (currentGameTime >= currentTween.EndTime || currentTween.IsDeadTween())
					{
						RemoveTween(currentTween);
						// Removal happens before Finish, so the tween is already out of the list
						// when Finish runs.
						currentTween.Finish();
						retry = true;
						break;
					}
				}
			}
		}

		private static void RemoveTween(gtTweenObject tweenObject)
		{
			tweenObjectList.Remove(tweenObject);
		}
		
		/// <summary>
		/// Invoked through the listener AddTween registers; it drops every tween for the event's
		/// target.
		/// </summary>
		private static void OnDestroy(gtEvent pEvent)
		{
			RemoveTween(pEvent.Target);
		}
	}
}
