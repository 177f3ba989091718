/*
 * A UI Text component that extends the standard one. Its text setter turns escaped "\n" sequences
 * into real line breaks, and its properties wrap colour, alpha and RectTransform values. Destroy
 * listeners are kept in a lazily created event handler that is raised from OnDestroy. After Awake,
 * OnEnable and kept-alive level loads, a coroutine waits some frames and then re-requests the font
 * glyphs. At Start it rescales the font for the screen scale, and each Update can copy colour,
 * alpha and scale from an attached marker.
 */
namespace pellaNo.UI
{
	using System;
	using System.Collections;

	using UnityEngine;
	using UnityEngine.UI;
	
	using pellaNo.Objects;
	
	/// <summary>
	/// Registers the component in the Add Component menu under UI/Text, at order 11.
	/// </summary>
	[AddComponentMenu("UI/Text", 11)]
	public class gtUIText : UnityEngine.UI.Text, IGtTweenable
	{
		gtEventHandler eventHandler;

		#region UnityInterface

		#region Marker Variables

		[HideInInspector]
		public gtMarker marker;
		/// <summary>
		/// When true, or when the canvas's gtCanvas is set to be kept, OnLevelWasLoaded schedules a
		/// text refresh.
		/// </summary>
		[HideInInspector]
		public bool keepOnSceneChange = false;
		/// <summary>
		/// This flag and the two below choose which marker values Update copies.
		/// </summary>
		[HideInInspector]
		public bool markerColour = true;
		[HideInInspector]
		public bool markerAlpha = true;
		[HideInInspector]
		public bool markerScale = true;

		#endregion

		#endregion

		#region Static Methods

		/// <summary>
		/// Builds the GameObject with the RectTransform, CanvasRenderer and this component, gives
		/// it default text and black colour, then attaches it to the hierarchy according to
		/// ignoreHierarchy.
		/// </summary>
		public static gtUIText CreateUIText(string name = "Text", bool ignoreHierarchy = true)
		{
			GameObject newText = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(gtUIText));
			gtUIText textComponent = newText.GetComponent<gtUIText>();

			textComponent.SetText("New Text");
			textComponent.Colour = Color.black;

			gtUIObject.AttachToHierarchy(textComponent.transform, ignoreHierarchy);

			return textComponent;
		}

		#endregion

		#region Properties

		/// <summary>
		///   <para>The text to be displayed.</para>
		/// </summary>
		public override string text
		{ 
			get
			{
				return this.m_Text;
			}
			set
			{
				try
				{
					// Null or empty input clears the stored text only if it is not already empty,
					// and then marks just the vertices dirty.
					if (string.IsNullOrEmpty(value))
					{
						if (string.IsNullOrEmpty(this.m_Text))
						{
							return;
						}
						this.m_Text = string.Empty;
						this.SetVerticesDirty();
					}
					else if (this.m_Text != value)
					{
						// Each two-character backslash-n becomes a newline; for example, "A\\nB"
						// shows as two lines. The comparison above is against the already
						// converted text, so such input always counts as a change.
						this.m_Text = value.Replace("\\n", "\n");
						this.SetVerticesDirty();
						this.SetLayoutDirty();
					}
				}
				catch (Exception e)
				{
					// Exceptions are logged as handled and not rethrown, so the text may stay
					// unchanged.
					gtCrittercism.LogHandledException(e);
				}
			}
		}
		
		public virtual float Alpha
		{
			get
			{
				return color.a;
			}
			set
			{
				// Color is a struct, so it is copied, edited and then assigned back.
				Color colour = color;
				colour.a = value;
				color = colour;
			}
		}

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
		/// Same backing value as SizeDelta.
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
		
		public gtEventHandler EventHandler
		{
			get
			{
				// Created on first use, so destroy listeners can be added at any time.
				if (eventHandler == null)
				{
					eventHandler = new gtEventHandler();
				}
				
				return eventHandler;
			}
			protected set
			{
				eventHandler = value;
			}
		}

		#endregion

		#region Instance Methods		

		/// <summary>
		/// Sets the text.
		/// </summary>
		/// <param name='str'>
		/// The text to be displayed.
		/// </param>
		public void SetText(string str)
		{
			text = str;
		}

		/// <summary>
		/// This should only be used when the characters in the text have changed dramatically
		/// as a memory saving technique (i.e. iPhone garbage collection).
		/// 
		/// Passing the true into to the delete the characters references, this should only be done
		/// when the characters change completely such as a long fps score into "Updating Score"
		/// </summary>
		/// <param name="deleteFontCharacterInfo"></param>
		public void ResetText(bool deleteFontCharacterInfo = false)
		{
			if (!font)
			{
				return;
			}

			if (deleteFontCharacterInfo)
			{
				// Drops the font's cached character info before glyphs are requested again.
				font.characterInfo = null;
			}

			// Requests glyphs for the current text, size and style into the font texture, then
			// rebuilds the text from it.
			font.RequestCharactersInTexture(text, fontSize, fontStyle);
			FontTextureChanged();
		}
		
		public virtual void OnFadeTween(float fadeAmount)
		{
		}

		public virtual void OnChildAlphaTween(float alpha, float progress)
		{
		}

		/// <summary>
		/// Removes by callback only; the listener argument is not used.
		/// </summary>
		public virtual void RemoveDestroyListener(object listener, gtEventHandler.CallbackFunction callback)
		{
			EventHandler.RemoveCallbacks(ObjectEventType.Destroyed, callback);
		}
		
		public virtual void AddDestroyListener(object listener, gtEventHandler.CallbackFunction callback)
		{
			EventHandler.AddCallback(ObjectEventType.Destroyed, callback, listener);
		}

		#endregion

		#region Unity Methods

		protected override void Awake()
		{
			base.Awake();
			// Unity cannot start a coroutine on an inactive object, so the refresh is skipped in
			// that case.
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(ResetTextWithDelay());
			}
		}

		protected override void Start()
		{
			base.Start();
			// Only in play mode, so the stored fontSize is not rescaled in the editor.
			if (Application.isPlaying)
			{
				SetScale2x();
				
				SetScaleBelow1x();
			}
		}

		protected override void OnDestroy()
		{
			// Listeners are notified with this gameObject before the base teardown runs.
			gtEvent evt = new gtEvent(ObjectEventType.Destroyed, gameObject);
			EventHandler.Raise(evt);
			base.OnDestroy();
		}

		/// <summary>
		/// Unfortunately, OnEnable and OnLevelWasLoaded are the fastest way that we have
		/// to force Unity to redraw a gtUIText component. A brute-force solution.
		/// </summary>
		protected override void OnEnable ()
		{
			// On enable the refresh waits only one frame instead of ten.
			StartCoroutine(ResetTextWithDelay(waitForFrames: 1));
			
			base.OnEnable();
		}

		#region Marker Update

		void Update()
		{
			if (marker != null)
			{
				// Marker values are applied only once the parent scene has finished loading its
				// sprites.
				if (marker.GetParentFlashScene() != null && marker.GetParentFlashScene().doneLoadingSprites)
				{
					if (markerColour)
					{
						// Takes RGB from the marker but keeps the current alpha; alpha is copied
						// separately under markerAlpha.
						Color newColor = new Color(marker.markerColour.r, marker.markerColour.g, marker.markerColour.b, base.color.a);
						base.color = newColor;
					}
					
					if (markerAlpha)
					{
						Alpha = marker.markerColour.a;
					}
					
					if (markerScale)
					{
						// On 2x-asset screens the marker scale is doubled.
						transform.localScale = gtScreen.Use2xAssets() ? marker.MarkerScale * 2 : marker.MarkerScale;
					}
				}
			}
		}

		#endregion

		[UsedImplicitly]
		static gtUIText CreateUIText_Editor()
		{
			return CreateUIText("Text", ignoreHierarchy: false);
		}

		#endregion

		#region Coroutines
		IEnumerator ResetTextWithDelay(int waitForFrames = 10)
		{
			// Each pass waits for the end of one frame. With the default of 10, ResetText runs
			// after the tenth frame end; with 0 or less it runs on the first step.
			while (waitForFrames > 0)
			{
				yield return new WaitForEndOfFrame();
				waitForFrames--;
			}

			ResetText();
		}
		#endregion

		#region Bitmap Font Scaling Methods

		/// <summary>
		/// Rescales 2x font size to 1x.
		/// If current device is an iPhone 5, 4x font size is used.
		/// </summary>
		public void SetScale2x()
		{
			// Applies only on 2x assets with a world-space canvas, so the factor is always
			// requested with false.
			if (gtScreen.Use2xAssets() && canvas && canvas.renderMode == RenderMode.WorldSpace)
			{
				float scale = gtScreen.ScreenScaleFactor(!(canvas.renderMode == RenderMode.WorldSpace));

				Rect rect = rectTransform.rect;

				// For example, with scale 2, a fontSize of 20 becomes 40 and the local scale
				// halves. A width of 100 gains 50 on each side, becoming 200, so at half scale it
				// covers the same space.
				fontSize = Mathf.RoundToInt(scale * fontSize);
				LocalScale /= scale;

				if (rect.width != 0)
				{
					rectTransform.offsetMax 	+= new Vector2(rect.width / 2 * (scale - 1), 0f); 									
					rectTransform.offsetMin 	-= new Vector2(rect.width / 2 * (scale - 1), 0f);					
				}
			}
		}

		/// <summary>
		/// Rescales existing font size from 2x to 1x.
		/// </summary>
		public void SetScaleBelow1x()
		{
			// Only screen scale 0 is handled: fontSize is multiplied by the virtual factor and
			// truncated. Any other value leaves the size unchanged.
			switch (gtScreen.GetScreenScale())
			{
			case 0:	// 1x scaling
				fontSize = (int)(gtScreen.GetVirtualScreenScaleFactor() * fontSize);
				break;
			}
		}	
		#endregion

		#region Unity Functions

		void OnLevelWasLoaded(int level)
		{
			gtCanvas gtCanv = canvas.GetComponent<gtCanvas>();
			// Refreshes after a level load only for text that survives scene changes, either by
			// its own flag or by its canvas's flag.
			if (keepOnSceneChange || (gtCanv && gtCanv.keepOnSceneChange))
			{
				if (gameObject.activeInHierarchy)
				{
					StartCoroutine(ResetTextWithDelay());
				}
			}
		}
		#endregion
	}
	
}
