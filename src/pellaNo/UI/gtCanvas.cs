/*
 * Wraps a Unity Canvas so that it can only be shown and hidden through Open and Close, and tracks
 * whether it is Open or Closed. When the canvas has a priority other than None and a gtUIManager
 * exists, opening and closing are handed to the manager, which later calls back into StartOpening
 * and StartClosing; otherwise those run directly. Start deactivates the object and auto-opens some
 * canvases, and Update deactivates a Closed canvas that was switched on some other way, as well as
 * gating its raycaster by the manager's exclusive-touch canvas. Closing can be deferred: an
 * OnStartClose handler receives OnCanvasClosed and must call it to finish, at which point the
 * manager's layer callback fires once.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;
using pellaNo;
using pellaNo.Manager;
using pellaNo.Objects;

namespace pellaNo.UI
{
	/// <summary>
	/// Init reads the Canvas and dereferences it for renderMode and transform, so the component
	/// must be present.
	/// </summary>
	[RequireComponent (typeof (Canvas))]
	public class gtCanvas : gtUIObject
	{
		/// <summary>
		/// Open is set only in StartOpening; Closed is set in Init and OnCanvasClosed.
		/// </summary>
		enum CanvasState
		{
			Closed,
			Open
		};

		public delegate void OnStartOpenCallback();
		public delegate void OnFinishCloseCallback(bool temporaryClose = false, bool setInactive = true);
		/// <summary>
		/// The handler is given OnCanvasClosed and owns the moment it is called, for example after
		/// a closing animation; until then canvasState stays Open.
		/// </summary>
		public delegate void OnStartCloseCallback(OnFinishCloseCallback cb);
		public delegate void OnLayerCloseCB(gtCanvas canvas, bool temporaryClose = false);

		public delegate void CloseLayerCB(OnLayerCloseCB OnLayerClose, bool temporaryClose = false);


		private Canvas unityCanvas;
		public Canvas canvas { get { return unityCanvas; } }

		private CanvasScaler canvasScale;
		public CanvasScaler canvasScaler { get { return canvasScale; } }

		/// <summary>
		/// Until Init has cached the Canvas, this getter reports ScreenSpaceOverlay,
		/// SortingLayerName reports null and SortingOrder reports 0, and their setters do nothing.
		/// </summary>
		public RenderMode RenderMode 
		{
			get
			{
				if (unityCanvas)
					return unityCanvas.renderMode;
				return RenderMode.ScreenSpaceOverlay;
			}
			set
			{
				if (unityCanvas)
					unityCanvas.renderMode = value;
			}
		}

		public String SortingLayerName
		{
			get
			{
				if(unityCanvas)
				{
					return unityCanvas.sortingLayerName;
				}
				return null;
			}
			set
			{
				if(unityCanvas)
					unityCanvas.sortingLayerName = value;
			}
		}
		public int SortingOrder
		{
			get
			{
				if(unityCanvas)
				{
					return unityCanvas.sortingOrder;
				}
				return 0;
			}
			set
			{
				if(unityCanvas)
					unityCanvas.sortingOrder = value;
			}
		}

		[HideInInspector]
		public string canvasLayer = string.Empty;

		[HideInInspector]
		public bool inBetweenScaling = true;

		[HideInInspector]
		public bool useInBetweenWidth = true;

		[HideInInspector]
		public bool useInBetweenHeight = true;

		[HideInInspector]
		public bool allowScreenScaling = true;


		private CanvasState canvasState = CanvasState.Closed;
		private OnLayerCloseCB OnLayerClose;

		public OnStartOpenCallback OnStartOpen = null;
		public OnStartCloseCallback OnStartClose = null;

		// the unity event system tries to instantiate these objects in Edit mode for some reason
		// Obviously, that's a problem when the canvas has to call GetGtComponent, so this ensures
		// that we only initialize once in Play mode.
		private bool initialized = false;
		
		
		[HideInInspector]
		public bool startEnabled = false;
		
		/// <summary>
		/// None bypasses gtUIManager entirely; None and ConcedePriority canvases also open
		/// themselves in Start.
		/// </summary>
		public gtUIManager.Priority priority = gtUIManager.Priority.None;
		public bool exclusiveTouch = false;
		private BaseRaycaster raycaster = null;
		
		public bool allowQueuing = false;
		
		
		/// <summary>
		/// Keeps this canvas's raycaster enabled while a different canvas holds exclusive touch.
		/// </summary>
		public bool IgnoreExclusiveTouch { get; set; }
		
		// -- Scene Object Creation -- //
		public static gtCanvas CreateUICanvas(string name = "Canvas", RenderMode canvasRenderMode = RenderMode.WorldSpace, bool ignoreHierarchy = true)
		{
			GameObject gobj = new GameObject(name, typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster), typeof(CanvasScaler), typeof(gtCanvas));
			gtCanvas newCanvas = gobj.GetComponent<gtCanvas>();
			CanvasScaler scale = gobj.GetComponent<CanvasScaler>();
			// for ScreenSpaceOverlay, CanvasScaler won't work and this will have to be set. For a WorldSpace canvas, it can be overridden with an absolute screen scaling value instead.
			scale.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
			scale.scaleFactor = 1.0f;
			scale.referencePixelsPerUnit = 100f;

			// Passing true forces the requested render mode onto the Canvas before screen scaling
			// is worked out.
			newCanvas.Init(canvasRenderMode, true);
			newCanvas.AttachToHierarchy(ignoreHierarchy);
			return newCanvas;
		}

		public override void SceneObjectDestroyed()
		{
			if (gtStaticComponent<gtUIManager>.Exists())
				gtStaticComponent<gtUIManager>.Instance.RemoveCanvasFromManager(this);
		}
		
		public virtual void Open()
		{
			// Start sets initialized and, for canvases that open automatically, calls back into
			// Open, which then takes the normal path; returning here stops that canvas opening a
			// second time.
			if (!initialized)
			{
				Start();
				// Start has already opened canvases that open automatically.
				if (priority == gtUIManager.Priority.None || priority == gtUIManager.Priority.ConcedePriority || startEnabled)
					return;
			}

			// Without a priority or a manager the canvas opens at once; otherwise the manager
			// decides when to call StartOpening.
			if (priority == gtUIManager.Priority.None || !gtStaticComponent<gtUIManager>.Exists())
			{
				StartOpening();
			}
			else
			{
				gtStaticComponent<gtUIManager>.Instance.OpenCanvas(new gtUIManager.CanvasReference(this, StartOpening, StartClosing));
			}
		}

		public virtual void Close()
		{
			if (priority == gtUIManager.Priority.None || !gtStaticComponent<gtUIManager>.Exists())
			{
				// Passing null means no layer callback runs when the close completes.
				StartClosing(null);
			}
			else
			{
				gtStaticComponent<gtUIManager>.Instance.CloseCanvas(this);
			}
		}

		/// <summary>
		/// Registers the canvas with the manager, handing it the open and close entry points
		/// without opening anything.
		/// </summary>
		public void AddToUIManager()
		{
			if (gtStaticComponent<gtUIManager>.Exists())
			{
				gtStaticComponent<gtUIManager>.Instance.AddNewCanvas(new gtUIManager.CanvasReference(this, StartOpening, StartClosing));
			}
		}
		
		protected override void Init()
		{
			Init(RenderMode.ScreenSpaceOverlay, false);
		}
		
		/// <summary>
		/// The localScale reset before scaling keeps repeated Init calls from compounding the
		/// world-space multiply.
		/// </summary>
		protected void Init(RenderMode canvasRenderMode, bool overrideRenderMode)
		{
			unityCanvas = GetComponent<Canvas>() as Canvas;
			canvasScale = GetComponent<CanvasScaler>() as CanvasScaler;
			canvasState = CanvasState.Closed;
			
			
			base.Init();
			
			if (overrideRenderMode)
				unityCanvas.renderMode = canvasRenderMode;

			unityCanvas.transform.localScale = Vector3.one;

			if (allowScreenScaling || inBetweenScaling)
			{
				if (gtScreen.GetScreenScale() != gtScreen.ScreenScales.OneX)
				{
					float scaleFactor = gtScreen.ScreenScaleFactor(unityCanvas.renderMode != RenderMode.WorldSpace, useInBetweenWidth, useInBetweenHeight);

					// Example: with inBetweenScaling off and an InBetween screen, the computed
					// factor is replaced by 2.0 when 2x assets are in use, or by 1.0 otherwise; a
					// OneX screen skips all scaling.
					if (!inBetweenScaling)
					{
						if (gtScreen.GetScreenScale() == gtScreen.ScreenScales.Unknown
							|| gtScreen.GetScreenScale() == gtScreen.ScreenScales.InBetween
							|| gtScreen.GetScreenScale() == gtScreen.ScreenScales.Above2x)
						{
							if (gtScreen.Use2xAssets())
								scaleFactor = 2.0f;
							else
								scaleFactor = 1.0f;
						}
					}

					// Screen-space canvases are scaled through the CanvasScaler; world-space
					// canvases, or those without a scaler, are scaled through the transform, and
					// only when 2x assets are in use.
					if (canvasScaler && unityCanvas.renderMode != RenderMode.WorldSpace)
					{
						this.canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
						this.canvasScaler.scaleFactor = scaleFactor;
					}
					else if (gtScreen.Use2xAssets())
					{
						unityCanvas.transform.localScale *= scaleFactor;
					}
				}
			}
		}
		
		protected override void Awake()
		{
			base.Awake();
			
			raycaster = gameObject.GetComponent<BaseRaycaster>() as BaseRaycaster;
		}
		
		/// <summary>
		/// Runs once, either as Unity's Start or when Open calls it first; the object is
		/// deactivated so that only Open can show it.
		/// </summary>
		private void Start()
		{

			if (!initialized)
			{
				initialized = true;
				
				gameObject.SetActive(false);

				if (priority == gtUIManager.Priority.None || priority == gtUIManager.Priority.ConcedePriority || startEnabled)
					Open();
				
			}

		}
		
		private void Update()
		{
			if (gtStaticComponent<gtUIManager>.Exists())
			{
				// Update only runs while the object is active, so an active Closed canvas was
				// enabled directly; it is switched off again on the next frame.
				if (canvasState == CanvasState.Closed)
				{
					gameObject.SetActive(false);
					gtLogger.LogWarning("ui", "Use gtCanvas.Open() to enable a canvas instead of SetActive() " + gameObject.name);
				}
				else if (raycaster != null)
				{
					gtCanvas exclusive = gtStaticComponent<gtUIManager>.Instance.GetExclusiveTouchCanvas();
					// Example: if another canvas is exclusive and IgnoreExclusiveTouch is false,
					// this raycaster is disabled even though touches are allowed.
					raycaster.enabled = (gtUIManager.AllowTouches && (exclusive == null || exclusive == this || IgnoreExclusiveTouch));
				}
			}
		}
		
		private void StartOpening()
		{
			if (gameObject == null)
				return;
			
			// Activating before setting state and calling OnStartOpen lets the handler work on an
			// active object.
			gameObject.SetActive(true);
			
			canvasState = CanvasState.Open;
			
			if (OnStartOpen != null)
				OnStartOpen();
			
		}
		
		private void StartClosing(OnLayerCloseCB OnLayerClose, bool temporaryClose = false)
		{
			if (gameObject == null)
			{
				// adding to differentate from temporary 'null' errors before I figure it out
				gtCrittercism.LogHandledException("gtCanvas.StartClosing - gameObject was null");
				return;
			}

			// Stored so that OnCanvasClosed can report back to the manager when the close
			// finishes, which may be later.
			this.OnLayerClose = OnLayerClose;
			
			if (canvasState == CanvasState.Open && gameObject.activeSelf)
			{
				if (OnStartClose != null)
				{
					// In this path temporaryClose is not forwarded; the handler chooses the
					// arguments it passes to OnCanvasClosed.
					OnStartClose(OnCanvasClosed);
				}
				else
				{
					OnCanvasClosed(temporaryClose);
				}
			}
			else if (canvasState == CanvasState.Closed && gameObject.activeSelf)
			{
				// An inactive object matches neither branch, so nothing closes and the stored
				// callback is not invoked here.
				OnCanvasClosed(temporaryClose);
			}
		}
		
		private void OnCanvasClosed (bool temporaryClose = false, bool setInactive = true)
		{
			canvasState = CanvasState.Closed;
			
			// With setInactive false the object stays active for now, but while a manager exists
			// Update will deactivate it on the next frame because the state is Closed.
			if (setInactive)
				gameObject.SetActive(false);
			
			if (gtStaticComponent<gtUIManager>.Exists())
			{
				var layer = gtStaticComponent<gtUIManager>.Instance.GetCanvasLayer(this);
				if (layer != null && OnLayerClose != null)
				{	//make sure the Animate() is finished then call this to finish cleaning up
					OnLayerClose(this, temporaryClose);
					OnLayerClose = null;	 // avoid calling this delegate chain again
				}
			}
		}

	}
}
