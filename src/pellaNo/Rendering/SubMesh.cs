/*
 * Tracks one depth band, from low to high, of sorted scene frames along with its mesh buffers, and
 * destroys its GameObject and mesh when released.
 */
using System;
using UnityEngine;

namespace pellaNo.Rendering
{
	[Serializable]
	public class SubMesh
	{
		public float high;

		public float low;

		public GameObject sortedObject;

		public int numFrames;

		public Vector3[] verts;

		public Vector2[] uvs;

		public int[] tris;

		public Color[] cols;

		public int vIndex;

		public int numSpritesDrawn;

		public SubMesh(float _low, float _high)
		{
			high = _high;
			low = _low;
		}

		/// <summary>
		/// Tags the frame with this submesh's index and counts it. The frame itself is not stored.
		/// </summary>
		public void AddSceneFrame(SceneFrame transform, int submeshIndex)
		{
			transform.submeshIndex = submeshIndex;
			numFrames++;
		}

		/// <summary>
		/// Destroys the shared mesh before the object, because destroying a GameObject doesn't
		/// destroy the mesh it references. Requires sortedObject to have a MeshFilter.
		/// </summary>
		public void Destroy()
		{
			if ((bool)sortedObject)
			{
				MeshFilter meshFilter = sortedObject.GetComponent<MeshFilter>();
				if ((bool)meshFilter.sharedMesh)
				{
					UnityEngine.Object.DestroyImmediate(meshFilter.sharedMesh);
				}
				UnityEngine.Object.DestroyImmediate(sortedObject);
			}
		}
	}
}
