using System;
using UnityEngine;
using UnityEngine.UI;
using pellaNo.Objects;

namespace pellaNo.UI
{

	/// <summary>
	/// An Image class that implements various new things, like the new event system
	/// the ability to keep the frame when changing scenes, etc.
	/// </summary>
	[AddComponentMenu( "UI/Image", 10 )]
	public class gtImage : Image, IGtTweenable
	{
		/// <summary>
		/// Created lazily by EventHandler, so it may stay null until first read.
		/// </summary>
		private gtEventHandler eventHandler;
        /// <summary>
        /// Whether to keep the frame on a scene change
        /// </summary>
        public bool		keepOnSceneChange;
		/// <summary>
		/// Copies the sprite's width into the LayoutElement in Awake; see ApplyLayoutElementSizes.
		/// </summary>
		[HideInInspector]
		public bool		applyLayoutElementWidth;
		[HideInInspector]
		public bool		applyLayoutElementHeight;
        [HideInInspector]
        public gtMarker	imageMarker;
		/// <summary>
		/// These flags pick which marker values Update copies each frame.
		/// </summary>
		public bool		markerColour = true;
		public bool 	markerAlpha = true;
		public bool		markerScale = true;


        /// <summary>
        /// A convenience function for getting the color of the UI Image
        /// </summary>
        public virtual float Alpha
		{
			get
			{
				return color.a;
			}
			set
			{
				// Color is a struct, so it is copied, changed and assigned back for the graphic to
				// see the change.
				Color c = color;
				c.a  = value;
				color = c;
			}
		}


        /// <summary>
        /// A convenience function for getting the color of the UI Image
        /// </summary>
        public virtual Color Colour
		{
			get
			{
				return color;
			}
			set
			{
				color = value;
			}
		}


        /// <summary>
        /// A convenience function for setting dimensions of the image
        /// </summary>
        public virtual Vector2 Dimensions
		{
			get
			{
				return rectTransform.sizeDelta;
			}
			set
			{
				rectTransform.sizeDelta = value;
			}
		}


        /// <summary>
        /// A convenience function for setting the local scale of the ui image
        /// </summary>
        public virtual Vector3 LocalScale
		{
			get
			{
				return rectTransform.localScale;
			}
			set
			{
				rectTransform.localScale = value;
			}
		}


        /// <summary>
        /// A convenience function for setting the local position of the object
        /// </summary>
        public virtual Vector3 LocalPosition
		{
			get
			{
				return rectTransform.localPosition;
			}
			set
			{
				rectTransform.localPosition = value;
			}
		}


        /// <summary>
        /// A convenience function for setting the position of the object
        /// </summary>
        public virtual Vector3 Position
		{
			get
			{
				return rectTransform.position;
			}
			set
			{
				rectTransform.position = value;
			}
		}


        /// <summary>
        /// A convenience function for setting the anchored position of the object
        /// </summary>
        public virtual Vector2 AnchoredPosition
		{
			get
			{
				return rectTransform.anchoredPosition;
			}
			set
			{
				rectTransform.anchoredPosition = value;
			}
		}


        /// <summary>
        /// A convenience function for setting the size of the object. This will use the transform's sizeDelta rect,
        /// and hence it makes sense if anchors are set to 1,1
        /// </summary>
        public virtual Vector2 SizeDelta
		{
			get
			{
				return rectTransform.sizeDelta;
			}
			set
			{
				rectTransform.sizeDelta = value;
			}
		}


        /// <summary>
        /// Gets or sets the event handler.
        /// </summary>
        /// <value>
        /// The event handler.
        /// </value>
        public gtEventHandler EventHandler {
			get
			{
				if (eventHandler == null)
					eventHandler = new gtEventHandler ();
				return eventHandler;
			}
			protected set
			{
				eventHandler = value;
			}
		}

		/// <summary>
		/// Creates a UIImage object
		/// </summary>
		/// <param name="name">The name of the object to create</param>
		/// <param name="ignoreHierarchy">Should the object be added to the pool list?</param>
		/// <returns></returns>
		public static gtImage CreateUIImage(string name = "Image", bool ignoreHierarchy = true)
		{
			// RectTransform and CanvasRenderer are added with the image so the object is a
			// complete UI element.
			GameObject obj = new GameObject(name, 
				typeof(RectTransform), 
				typeof(CanvasRenderer),
				typeof(gtImage));
			gtImage image = obj.GetComponent<gtImage>();
			// ignoreHierarchy is passed through; the editor path passes false.
			gtUIObject.AttachToHierarchy(obj.transform, ignoreHierarchy);
			return image;
		}
		
		/// <summary>
		/// Replaces a Unity Image component with a gtiImage component on an object
		/// </summary>
		/// <param name="obj"></param>
		public static void AddGtImage(GameObject obj)
		{
			// Already converted: nothing to do, so calling this twice is harmless.
			gtImage gtImageComp = obj.GetComponent<gtImage>();
			if(gtImageComp != null)
				return;
			Image image = obj.GetComponent<Image>();
			if(image == null)
			{
				obj.AddComponent<gtImage>();
				return;
			}
			
			// Settings are read before the old Image is destroyed, since they cannot be read
			// afterwards.
			Sprite sprite			= image.sprite;
			Color colour			= image.color;
			bool preserveAspect		= image.preserveAspect;
			Image.Type type			= image.type;
			Image.FillMethod fill	= image.fillMethod;
			int origin				= image.fillOrigin;
			float amount			= image.fillAmount;
			bool clockwise			= image.fillClockwise;

			// Immediate destruction is needed because a GameObject can hold only one Graphic, so
			// the new gtImage could not be added while the old Image remains.
			DestroyImmediate(image);
			gtImageComp 			= obj.AddComponent<gtImage>();

			gtImageComp.sprite			= sprite;
			gtImageComp.color			= colour;
			gtImageComp.preserveAspect	= preserveAspect;
			gtImageComp.type			= type;
			gtImageComp.fillMethod		= fill;
			gtImageComp.fillOrigin		= origin;
			gtImageComp.fillAmount		= amount;
			gtImageComp.fillClockwise	= clockwise;
		}
		
		/// <summary>
		/// Fade alpha of shader's.
		/// </summary>
		/// <param name="fadeAmount">The fadeAmount of the fade.</param>
		public virtual void OnFadeTween(float fadeAmount)
		{
		}

		/// <summary>
		/// Fades a child sprite
		/// </summary>
		/// <param name="alpha">Alpha.</param>
		/// <param name="progress">Progress [0-1] of tween</param>
		public virtual void OnChildAlphaTween(float alpha, float progress)
		{
		}
		
		/// <summary>
		/// Removes a destroy listener callback
		/// </summary>
		/// <param name="listener">Listener.</param>
		/// <param name="callback">Callback.</param>
		public virtual void RemoveDestroyListener(object listener, gtEventHandler.CallbackFunction callback)
		{
			// listener is not passed on; callbacks are removed by callback alone.
			EventHandler.RemoveCallbacks(ObjectEventType.Destroyed, callback);
		}
		
		/// <summary>
		/// Adds a destroy listener callback
		/// </summary>
		/// <param name="listener">Listener.</param>
		/// <param name="callback">Callback.</param>
		public virtual void AddDestroyListener(object listener, gtEventHandler.CallbackFunction callback)
		{
			EventHandler.AddCallback(ObjectEventType.Destroyed, callback, listener, true);
		}


        /// <summary>
        /// Apply layout element sizes..
        /// </summary>
        protected void ApplyLayoutElementSizes()
        {
            if (sprite == null)
                return;

            LayoutElement layoutElement = GetComponent<LayoutElement>();
            if (layoutElement == null)
                return;

            Rect r = sprite.rect;

            if (applyLayoutElementWidth)
            {
                // A negative value means the LayoutElement field is unused, and it is left that
                // way; only fields already in use take the sprite size.
                layoutElement.minWidth = (layoutElement.minWidth >= 0) ? r.width : layoutElement.minWidth;
                layoutElement.preferredWidth = layoutElement.preferredWidth >= 0 ? r.width : layoutElement.preferredWidth;
            }
            if (applyLayoutElementHeight)
            {
                layoutElement.minHeight = (layoutElement.minHeight >= 0) ? r.height : layoutElement.minHeight;
                layoutElement.preferredHeight = layoutElement.preferredHeight >= 0 ? r.height : layoutElement.preferredHeight;
            }
        }


        /// <summary>
        /// Loads any assets pertaining to this gtImage object
        /// </summary>
        protected virtual void LoadAssets()
        {
			// The 2x swap happens only when 2x assets are in use and a GameManager exists;
			// otherwise the sprite is left unchanged.
			if (gtScreen.Use2xAssets() && GameManager.Instance != null)
            {
                CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
                if (iconCache != null && sprite != null)
                {
                    // A miss leaves the current sprite and only logs a warning with the object's
                    // hierarchy path.
                    Sprite cachedSprite = iconCache.GetIconFromCache(sprite.name, true);
                    if (cachedSprite != null)
                    {
                        sprite = cachedSprite;
                    }
                    else
                    {
                        string fullName = gtHelpers.GetHierarchyDirectory(gameObject);
                        gtLogger.LogWarning("gui", "Missing 2x sprite for gtImage object " + fullName + ".");
                    }
                }
            }
        }

        #region MonoBehaviours

        /// <summary>
        /// This method is called when the object is destroyed.
        /// </summary>
        protected override void OnDestroy()
		{
			// Listeners hear of the destruction before the base teardown runs.
			gtEvent evt = new gtEvent(ObjectEventType.Destroyed, gameObject, null);
			EventHandler.Raise(evt);
			base.OnDestroy();
		}
        
        /// <summary>
        /// Use this for initialization
        /// </summary>
        protected override void Awake()
        {
            // Sizes come from the sprite set before any 2x swap, so they keep the 1x dimensions.
            ApplyLayoutElementSizes();

            // Asset swapping runs only in play mode, so editing in the editor never replaces the
            // serialized sprite.
            if (Application.isPlaying)
            {
                LoadAssets();
            }

            base.Awake();
        }
		
		/// <summary>
		/// Start this instance.
		/// </summary>
		protected override void Start()
		{
			// Takes effect only if set by Start; setting it later has no effect.
			if(keepOnSceneChange)
				DontDestroyOnLoad(gameObject);
			base.Start();
		}
		
		/// <summary>
		/// This method is called when the object is enabled.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable ();
		}

		/// <summary>
		/// Updates every frame
		/// </summary>
		private void Update()
		{
			//if we have a marker object, attempt to set various properties from it
			if(imageMarker != null && imageMarker.GetParentFlashScene() != null && imageMarker.GetParentFlashScene().doneLoadingSprites)
			{
				if(markerColour)
				{
					// Colour keeps the current alpha so that markerAlpha alone decides
					// transparency.
					Color newColour = new Color(imageMarker.markerColour.r, imageMarker.markerColour.g, imageMarker.markerColour.b, color.a);
					color = newColour;
				}
				if(markerAlpha)
					Alpha = imageMarker.markerColour.a;
				if(markerScale)
					transform.localScale = (gtScreen.Use2xAssets()) ? imageMarker.MarkerScale*2 : imageMarker.MarkerScale;
			}
		}
		#endregion
		
		#region Editor Functions
		
		/// <summary>
		/// Called by the MenuItems script
		/// </summary>
		/// <returns></returns>
		private static gtImage CreateUIImage_Editor()
		{
			return CreateUIImage("Image", false);
		}

        #endregion

        /// <summary>
        /// Explicit interface member so IGtTweenable callers reach the component's GameObject.
        /// </summary>
        UnityEngine.GameObject IGtTweenable.gameObject {
            get {
                return base.gameObject;
            }
        }
    }

 }
