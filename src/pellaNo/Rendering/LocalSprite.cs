/*
 * Holds a private copy of a sprite's data, or a reference to a flash scene, under a fixed name,
 * along with the position, colour and visibility used when drawing it. realWidth and realHeight
 * come from whichever of SetSprite or SetFlashScene ran last. The constructor calls them in that
 * order, so a scene's size overrides the sprite's.
 */
using UnityEngine;

namespace pellaNo.Rendering
{
	public class LocalSprite
	{
		private SpriteInfo sprite;

		private gtFlashScene flashScene;

		public float realWidth;

		public float realHeight;

		private string name = string.Empty;

		private bool isVisible = true;

		public Vector3 localPosition = Vector3.zero;

		public Color spriteColor = Color.white;

		public SpriteInfo SpriteData
		{
			get
			{
				return sprite;
			}
			set
			{
				SetSprite(value);
			}
		}

		public gtFlashScene FlashScene
		{
			get
			{
				return flashScene;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
		}

		public bool IsVisible
		{
			get
			{
				return isVisible;
			}
			set
			{
				isVisible = value;
			}
		}

		public LocalSprite(SpriteInfo _sprite, string _name, gtFlashScene flashScene = null)
		{
			name = _name;
			isVisible = true;
			if (_sprite != null)
			{
				SetSprite(_sprite);
			}
			if (flashScene != null)
			{
				SetFlashScene(flashScene);
			}
		}

		public void SetSprite(SpriteInfo sprite)
		{
			if (sprite != null)
			{
				// Copies the sprite, vertex and UV arrays included, so later edits to the caller's
				// instance don't reach this one. A null argument clears the sprite but leaves
				// realWidth and realHeight unchanged.
				this.sprite = new SpriteInfo(sprite);
				if (this.sprite != null)
				{
					realWidth = this.sprite.spriteWidth;
					realHeight = this.sprite.spriteHeight;
				}
			}
			else
			{
				this.sprite = null;
			}
		}

		public void SetFlashScene(gtFlashScene flashScene)
		{
			this.flashScene = flashScene;
			if ((bool)flashScene)
			{
				Vector2 flashSceneSize = flashScene.GetFlashSceneSize();
				realWidth = flashSceneSize.x;
				realHeight = flashSceneSize.y;
			}
		}

		/// <summary>
		/// The bound hangs down from the origin: a size of 100 by 40 gives Rect(0, -40, 100, 40).
		/// </summary>
		public Rect GetBound()
		{
			return new Rect(0f, 0f - realHeight, realWidth, realHeight);
		}
	}
}
