using UnityEngine;

namespace pellaNo
{
	/// <summary>
	/// The Tween event object, used by <see cref="gtTween"/>, to communicate the time line for Tweenning animations.
	/// </summary>
	public class gtTweenEvent : gtEvent {

		public float Progress;
		public Vector2 InitPosition;
		public Vector2 FinalPosition;
	
		public gtTweenEvent(TweenEventType type, GameObject target, float progress) :
			base(type, target, null)
		{
			Progress = progress;
		}
		
		public gtTweenEvent(TweenEventType type, GameObject target, float progress, Vector2 initPos, Vector2 finalPos) :
			base(type, target, null)
		{
			Progress = progress;
			InitPosition = initPos;
			FinalPosition = finalPos;
		}
	}

	/// <summary>
	/// The Timer event object, used by <see cref="gtTimer"/>, to communicate the time as elapsed since the timer was started.
	/// </summary>
	public class gtTimerEvent : gtEvent {

		public float Lap;
		public int TimerID;

		public gtTimerEvent(TimerEventType type, float lap, int timerID) :
			base(type, null, null)
		{
			Lap = lap;
			TimerID = timerID;
		}
	}
	
	/// <summary>
	/// The Touch event object, used by <see cref="gtTouch"/>, to communicate the position in the screen that was touched.
	/// </summary>
	public class gtTouchEvent : gtEvent {
	
		public Vector3 touchPos;

		public gtTouchEvent(TouchEventType type, Vector3 touchPos, GameObject target) :
			base(type, target, null)
		{
			this.touchPos = touchPos;
		}
	}

	public class SceneSpriteEvent : gtTouchEvent
	{
		public int spriteTarget;
	
		/// <summary>
		/// The base constructor needs a TouchEventType, so Off is passed and then Type is replaced
		/// with the sprite event type.
		/// </summary>
		public SceneSpriteEvent(SpriteEventType type, GameObject target, int spriteName, Vector3 touchPos) 
			: base(TouchEventType.Off, touchPos, target)
		{
			Type = type;
			spriteTarget = spriteName;
		}
	}

	public class gtLocalizationEvent : gtEvent
	{
		public pellaNo.Localization.LanguageInfo LanguageInfo;

		public gtLocalizationEvent(LocalizationEventType type, Localization.LanguageInfo selectedLanguage, object userData) :
			base(type, null, userData)
		{
			LanguageInfo = selectedLanguage;
		}
	}
}
