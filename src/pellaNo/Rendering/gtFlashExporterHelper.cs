using System.IO;
using UnityEngine;

namespace pellaNo.Rendering
{
	/// <summary>
	/// Import-time helper for flash scenes: keeps the mesh a scene generated from its bl2d and blrb
	/// files as the scene's mesh asset, so the scene can draw it without generating it again.
	/// </summary>
	public static class gtFlashExporterHelper
	{
		/// <summary>
		/// Copies the scene's generated mesh (vertices, uvs, colours and every submesh) into a new
		/// mesh named after localPath (or the scene's bl2d file), sets it as the scene's meshAsset
		/// and returns it; null when the scene has no generated mesh.
		/// </summary>
		public static Mesh CreateMeshAsset(gtFlashScene flashScene, string localPath)
		{
			if (flashScene == null)
			{
				return null;
			}

			MeshFilter meshFilter = flashScene.GetComponent<MeshFilter>();
			if (meshFilter == null || meshFilter.sharedMesh == null)
			{
				gtLogger.LogWarning("rendering", "Flash scene {0} has no generated mesh to keep.", flashScene.name);
				return null;
			}

			Mesh source = meshFilter.sharedMesh;
			Mesh asset = new Mesh();
			asset.name = MeshAssetName(flashScene, localPath);
			asset.vertices = source.vertices;
			asset.uv = source.uv;
			asset.uv2 = source.uv2;
			asset.colors = source.colors;
			asset.colors32 = source.colors32;
			asset.normals = source.normals;
			asset.subMeshCount = source.subMeshCount;
			for (int i = 0; i < source.subMeshCount; i++)
			{
				asset.SetTriangles(source.GetTriangles(i), i);
			}
			asset.RecalculateBounds();

			flashScene.meshAsset = asset;
			return asset;
		}

		private static string MeshAssetName(gtFlashScene flashScene, string localPath)
		{
			if (!string.IsNullOrEmpty(localPath))
			{
				return Path.GetFileNameWithoutExtension(localPath) + "_mesh";
			}
			if (flashScene.bl2dFile != null)
			{
				return flashScene.bl2dFile.name + "_mesh";
			}
			return flashScene.gameObject.name + "_mesh";
		}
	}
}
