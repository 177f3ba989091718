/*
 * Serializable per-frame state of one scene element: visibility, depth, 2x3 transform, colour,
 * sprite id and parallax.
 */
using System;
using UnityEngine;
using pellaNo.Utilities;

namespace pellaNo.Rendering
{
	[Serializable]
	public class SceneFrame
	{
		public bool visible;

		public float depth;

		public Matrix2x3 transform;

		public Color colour;

		public int spriteId;

		public float parallax;

		/// <summary>
		/// Stays -1 until SubMesh.AddSceneFrame assigns the frame to a submesh.
		/// </summary>
		public int submeshIndex = -1;
	}
}
