using System.Collections.Generic;
using UnityEngine;
using pellaNo.Rendering;

namespace pellaNo.Objects
{
	/// <summary>
	/// A placement point inside a flash scene: the scene moves it to its marker sprite every frame
	/// and hands it the sprite's scale, rotation, colour and depth. Objects placed on the marker
	/// (characters, buttons, furniture) read these, and scene objects attached with the marker's
	/// layer follow its sorting layer and order.
	/// </summary>
	public class gtMarker : gtBehaviour
	{
		/// <summary>
		/// Index of the marker sprite in the parent flash scene.
		/// </summary>
		public int spriteID = -1;

		public string markerName = string.Empty;

		/// <summary>
		/// The marker sprite's colour (frame colour times sprite colour times scene tint).
		/// </summary>
		public Color markerColour = Color.white;

		/// <summary>
		/// Whether the marker's transform turns with the marker sprite's rotation.
		/// </summary>
		public bool rotate = false;

		public string sortingLayer = "Default";
		public int sortOrder = 0;

		private Vector3 markerScale = Vector3.one;
		private Quaternion markerRotation = Quaternion.identity;
		private bool flipX = false;
		private bool flipY = false;

		private gtFlashScene parentFlashScene = null;
		private readonly List<gtSceneObject> attachedObjects = new List<gtSceneObject>();

		/// <summary>
		/// The marker sprite's scale; placed objects multiply by it.
		/// </summary>
		public Vector3 MarkerScale
		{
			get { return markerScale; }
			set { markerScale = value; }
		}

		/// <summary>
		/// The marker sprite's rotation; applied to the transform only when rotate is set.
		/// </summary>
		public Quaternion MarkerRotation
		{
			get { return markerRotation; }
			set
			{
				markerRotation = value;
				if (rotate)
				{
					transform.localRotation = value;
				}
			}
		}

		/// <summary>
		/// Set when the marker sprite is mirrored horizontally.
		/// </summary>
		public bool FlipX
		{
			get { return flipX; }
			set { flipX = value; }
		}

		/// <summary>
		/// Set when the marker sprite is mirrored vertically.
		/// </summary>
		public bool FlipY
		{
			get { return flipY; }
			set { flipY = value; }
		}

		public override Color Colour
		{
			get { return markerColour; }
			set { markerColour = value; }
		}

		public override float Alpha
		{
			get { return markerColour.a; }
			set { markerColour.a = value; }
		}

		/// <summary>
		/// The flash scene this marker belongs to: the nearest gtFlashScene on an ancestor.
		/// </summary>
		public gtFlashScene GetParentFlashScene()
		{
			if (parentFlashScene == null || parentFlashScene.transform != transform.parent)
			{
				parentFlashScene = null;
				Transform parent = transform.parent;
				while (parent != null && parentFlashScene == null)
				{
					parentFlashScene = parent.GetComponent<gtFlashScene>();
					parent = parent.parent;
				}
			}
			return parentFlashScene;
		}

		/// <summary>
		/// True when the object is the marker's own object or lies anywhere under it.
		/// </summary>
		public bool IsGameObjectInMarker(GameObject obj)
		{
			if (obj == null)
			{
				return false;
			}

			Transform current = obj.transform;
			while (current != null)
			{
				if (current == transform)
				{
					return true;
				}
				current = current.parent;
			}
			return false;
		}

		public void SetSortingLayer(string layerName)
		{
			if (sortingLayer == layerName)
			{
				return;
			}
			sortingLayer = layerName;
			NotifyAttachedObjects();
		}

		public void SetSortingOrder(int order)
		{
			if (sortOrder == order)
			{
				return;
			}
			sortOrder = order;
			NotifyAttachedObjects();
		}

		internal void AddAttachedObject(gtSceneObject sceneObject)
		{
			if (!attachedObjects.Contains(sceneObject))
			{
				attachedObjects.Add(sceneObject);
			}
		}

		internal void RemoveAttachedObject(gtSceneObject sceneObject)
		{
			attachedObjects.Remove(sceneObject);
		}

		private void NotifyAttachedObjects()
		{
			for (int i = attachedObjects.Count - 1; i >= 0; --i)
			{
				if (attachedObjects[i] == null)
				{
					attachedObjects.RemoveAt(i);
					continue;
				}
				attachedObjects[i].OnMarkerSortingChanged(this);
			}
		}

		public override void SceneObjectDestroyed()
		{
			attachedObjects.Clear();
			parentFlashScene = null;
			base.SceneObjectDestroyed();
		}
	}
}
