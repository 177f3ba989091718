using UnityEngine;

namespace pellaNo.Objects
{
	/// <summary>
	/// Base of the framework's scene and UI behaviours: the values a tween drives (alpha, colour,
	/// position, scale, size), an event handler whose Destroyed event tells listeners that the
	/// object is gone, and the SceneObjectDestroyed hook that subclasses use to clean up.
	/// </summary>
	public class gtBehaviour : MonoBehaviour, IGtTweenable
	{
		private gtEventHandler eventHandler;
		private float alpha = 1.0f;
		private Color colour = Color.white;
		private Vector2 dimensions = Vector2.zero;

		public gtEventHandler EventHandler
		{
			get
			{
				if (eventHandler == null)
					eventHandler = new gtEventHandler();
				return eventHandler;
			}
			protected set
			{
				eventHandler = value;
			}
		}

		#region IGtTweenable

		/// <summary>
		/// Plain behaviours only keep the value; subclasses that draw something apply it.
		/// </summary>
		public virtual float Alpha
		{
			get { return alpha; }
			set { alpha = value; }
		}

		/// <summary>
		/// Setting the colour also sets Alpha from the colour's alpha.
		/// </summary>
		public virtual Color Colour
		{
			get
			{
				Color c = colour;
				c.a = Alpha;
				return c;
			}
			set
			{
				colour = value;
				Alpha = value.a;
			}
		}

		public virtual Vector3 Position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public virtual Vector3 LocalPosition
		{
			get { return transform.localPosition; }
			set { transform.localPosition = value; }
		}

		/// <summary>
		/// The RectTransform's anchored position, or the local x and y for a plain transform.
		/// </summary>
		public virtual Vector2 AnchoredPosition
		{
			get
			{
				RectTransform rect = transform as RectTransform;
				if (rect != null)
					return rect.anchoredPosition;
				return new Vector2(transform.localPosition.x, transform.localPosition.y);
			}
			set
			{
				RectTransform rect = transform as RectTransform;
				if (rect != null)
					rect.anchoredPosition = value;
				else
					transform.localPosition = new Vector3(value.x, value.y, transform.localPosition.z);
			}
		}

		public virtual Vector3 LocalScale
		{
			get { return transform.localScale; }
			set { transform.localScale = value; }
		}

		/// <summary>
		/// The RectTransform's sizeDelta, or Dimensions for a plain transform.
		/// </summary>
		public virtual Vector2 SizeDelta
		{
			get
			{
				RectTransform rect = transform as RectTransform;
				if (rect != null)
					return rect.sizeDelta;
				return Dimensions;
			}
			set
			{
				RectTransform rect = transform as RectTransform;
				if (rect != null)
					rect.sizeDelta = value;
				else
					Dimensions = value;
			}
		}

		/// <summary>
		/// The size of the object; plain behaviours keep the value they are given.
		/// </summary>
		public virtual Vector2 Dimensions
		{
			get { return dimensions; }
			set { dimensions = value; }
		}

		public virtual void OnFadeTween(float fadeAmount)
		{
			Alpha = fadeAmount;
		}

		public virtual void OnChildAlphaTween(float alpha, float progress)
		{
		}

		public virtual void RemoveDestroyListener(object listener, gtEventHandler.CallbackFunction callback)
		{
			EventHandler.RemoveCallbacks(ObjectEventType.Destroyed, callback);
		}

		public virtual void AddDestroyListener(object listener, gtEventHandler.CallbackFunction callback)
		{
			EventHandler.AddCallback(ObjectEventType.Destroyed, callback, listener, true);
		}

		#endregion

		/// <summary>
		/// Called once when the object is destroyed, after the Destroyed event has been raised.
		/// </summary>
		public virtual void SceneObjectDestroyed()
		{
		}

		protected virtual void OnDestroy()
		{
			// Listeners hear of the destruction before the subclass cleans up.
			EventHandler.Raise(new gtEvent(ObjectEventType.Destroyed, gameObject, null));
			SceneObjectDestroyed();
		}
	}
}
