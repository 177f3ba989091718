using UnityEngine;

namespace pellaNo.Objects
{
	/// <summary>
	/// An object drawn in the scene by a MeshRenderer: it keeps its sorting layer and order (and
	/// hands them to the renderer), its visibility and flip state, and can be attached to a parent
	/// transform or to a gtMarker, optionally taking the parent's sorting layer, order and object
	/// layer.
	/// </summary>
	public class gtSceneObject : gtBehaviour
	{
		/// <summary>
		/// Colour the debug drawing uses for clickable areas.
		/// </summary>
		public static Color ButtonColour = new Color(0.0f, 1.0f, 0.0f, 0.5f);

		/// <summary>
		/// Colour the debug drawing uses for the object's bounds.
		/// </summary>
		public static Color BoundsColour = new Color(1.0f, 1.0f, 0.0f, 0.5f);

		[SerializeField]
		private string sortingLayerName = "Default";

		[SerializeField]
		private int layerSortingOrder = 0;

		[SerializeField]
		private bool isVisible = true;

		/// <summary>
		/// Draws the debug shapes in the scene view.
		/// </summary>
		public bool drawDebug = false;

		protected MeshRenderer meshRenderer = null;

		/// <summary>
		/// The marker this object is attached to, or null.
		/// </summary>
		protected gtMarker onMarker = null;

		private bool useParentSortLayer = false;
		private int parentSortOrderOffset = 0;

		public string SortingLayerName
		{
			get { return sortingLayerName; }
			set { SetSortingLayer(value); }
		}

		public int LayerSortingOrder
		{
			get { return layerSortingOrder; }
			set { SetSortingOrder(value); }
		}

		public bool IsVisible
		{
			get { return isVisible; }
			set
			{
				isVisible = value;
				Renderer sceneRenderer = SceneRenderer;
				if (sceneRenderer != null)
				{
					sceneRenderer.enabled = value;
				}
			}
		}

		/// <summary>
		/// The object's rectangle in its local space, centred on its origin.
		/// </summary>
		public Rect Bounds { get; set; }

		public virtual bool SceneFlipX { get; set; }

		public virtual bool SceneFlipY { get; set; }

		protected Renderer SceneRenderer
		{
			get
			{
				if (meshRenderer != null)
				{
					return meshRenderer;
				}
				return GetComponent<Renderer>();
			}
		}

		public virtual void SetSortingLayer(string layerName)
		{
			sortingLayerName = string.IsNullOrEmpty(layerName) ? "Default" : layerName;
			Renderer sceneRenderer = SceneRenderer;
			if (sceneRenderer != null)
			{
				sceneRenderer.sortingLayerName = sortingLayerName;
			}
		}

		public virtual void SetSortingOrder(int order)
		{
			layerSortingOrder = order;
			Renderer sceneRenderer = SceneRenderer;
			if (sceneRenderer != null)
			{
				sceneRenderer.sortingOrder = order;
			}
		}

		/// <summary>
		/// Parents this object under the given transform at its origin. With useParentSortLayer the
		/// parent's sorting layer and order (plus the offset) are taken from the parent's scene object
		/// or renderer; with useParentObjectLayer the parent's object layer is taken too.
		/// </summary>
		public void AttachToParent(Transform parent, bool useParentSortLayer = false, int sortOrderOffset = 0, bool useParentObjectLayer = false)
		{
			if (parent == null)
			{
				gtLogger.LogError("rendering", "Attempting to attach " + gameObject.name + " to a null parent!");
				return;
			}

			onMarker = null;
			this.useParentSortLayer = useParentSortLayer;
			parentSortOrderOffset = sortOrderOffset;

			transform.SetParent(parent, false);
			transform.localPosition = Vector3.zero;

			if (useParentSortLayer)
			{
				gtSceneObject parentObject = parent.GetComponent<gtSceneObject>();
				Renderer parentRenderer = parent.GetComponent<Renderer>();
				if (parentObject != null)
				{
					SetSortingLayer(parentObject.SortingLayerName);
					SetSortingOrder(parentObject.LayerSortingOrder + sortOrderOffset);
				}
				else if (parentRenderer != null)
				{
					SetSortingLayer(parentRenderer.sortingLayerName);
					SetSortingOrder(parentRenderer.sortingOrder + sortOrderOffset);
				}
			}

			if (useParentObjectLayer)
			{
				gameObject.layer = parent.gameObject.layer;
			}
		}

		/// <summary>
		/// Parents this object under the marker at its origin. With useMarkerLayer the object follows
		/// the marker's sorting layer and order (plus the offset), now and whenever the marker's
		/// change; with useMarkerObjectLayer it takes the marker's object layer.
		/// </summary>
		public void AttachToMarker(gtMarker marker, bool useMarkerLayer = false, int sortOrderOffset = 0, bool useMarkerObjectLayer = false)
		{
			if (marker == null)
			{
				gtLogger.LogError("rendering", "Attempting to attach " + gameObject.name + " to a null marker!");
				return;
			}

			if (onMarker != null && onMarker != marker)
			{
				onMarker.RemoveAttachedObject(this);
			}

			onMarker = marker;
			useParentSortLayer = useMarkerLayer;
			parentSortOrderOffset = sortOrderOffset;

			transform.SetParent(marker.transform, false);
			transform.localPosition = Vector3.zero;
			marker.AddAttachedObject(this);

			if (useMarkerLayer)
			{
				OnMarkerSortingChanged(marker);
			}

			if (useMarkerObjectLayer)
			{
				gameObject.layer = marker.gameObject.layer;
			}
		}

		/// <summary>
		/// Called by the marker this object is attached to when its sorting layer or order changes.
		/// </summary>
		public void OnMarkerSortingChanged(gtMarker marker)
		{
			if (!useParentSortLayer || marker != onMarker)
			{
				return;
			}

			if (!string.IsNullOrEmpty(marker.sortingLayer) && marker.sortingLayer != sortingLayerName)
			{
				SetSortingLayer(marker.sortingLayer);
			}
			if (marker.sortOrder + parentSortOrderOffset != layerSortingOrder)
			{
				SetSortingOrder(marker.sortOrder + parentSortOrderOffset);
			}
		}

		/// <summary>
		/// Draws the object's bounds; subclasses add their own shapes.
		/// </summary>
		protected virtual void DrawDebug()
		{
			Gizmos.color = BoundsColour;
			Vector3 centre = transform.TransformPoint(new Vector3(Bounds.center.x, Bounds.center.y, 0f));
			Vector3 size = Vector3.Scale(new Vector3(Bounds.width, Bounds.height, 0f), transform.lossyScale);
			Gizmos.DrawWireCube(centre, size);
		}

		protected virtual void OnDrawGizmos()
		{
			if (drawDebug)
			{
				DrawDebug();
			}
		}

		public override void SceneObjectDestroyed()
		{
			if (onMarker != null)
			{
				onMarker.RemoveAttachedObject(this);
				onMarker = null;
			}
			base.SceneObjectDestroyed();
		}
	}
}
