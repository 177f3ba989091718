/*
 * Draws a caller-supplied Mesh as a maskable UI graphic. Setting UIMesh to a different mesh marks
 * the vertices dirty so the canvas rebuilds, and OnPopulateMesh then copies the stored mesh into
 * the mesh it is given.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component for rendering UI texture. Takes a mesh as input.
/// </summary>
namespace pellaNo.Rendering
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(CanvasRenderer))]
    public class gtUIRenderer : MaskableGraphic {
		private Mesh mesh;
		public Texture Texture;

		public Mesh UIMesh {
			get { return mesh; }
			set {
				if(mesh != value) {
					mesh = value;
					SetVerticesDirty();
				}
			}
		}

		public override Texture mainTexture { 
			get {
				// Unity's object truthiness applies here, so a null or destroyed Texture falls
				// back to the base graphic's texture.
				if(Texture) {
					return Texture;
				}
				return base.mainTexture;
			}
		}
    
		[System.Obsolete]
		protected override void OnPopulateMesh (Mesh mesh) {
			// If either mesh is missing, the target mesh is left as it was.
			if (mesh == null || this.mesh == null) {
				return;
			}
			VertexHelper helper = new VertexHelper (this.mesh);
			helper.FillMesh (mesh);
		}
	}
}
