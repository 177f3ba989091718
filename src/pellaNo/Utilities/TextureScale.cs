using UnityEngine;

namespace pellaNo
{
	/// <summary>
	/// Rescales a readable texture in place. The pixels are resampled and the texture is resized to
	/// the new size, so the caller keeps the same Texture2D object.
	/// </summary>
	public static class TextureScale
	{
		/// <summary>
		/// Resamples with bilinear filtering: each new pixel blends the four source pixels around
		/// its position.
		/// </summary>
		public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
		{
			Scale(tex, newWidth, newHeight, true);
		}

		private static void Scale(Texture2D tex, int newWidth, int newHeight, bool useBilinear)
		{
			if (tex == null || newWidth <= 0 || newHeight <= 0)
			{
				return;
			}

			int oldWidth = tex.width;
			int oldHeight = tex.height;
			Color[] source = tex.GetPixels();
			Color[] result = new Color[newWidth * newHeight];

			if (oldWidth > 0 && oldHeight > 0 && source.Length >= oldWidth * oldHeight)
			{
				// Maps the new pixel grid onto the old one, so the last new pixel lands on the last
				// old pixel. A 140 wide image scaled to 70 reads every other column, blending the two
				// columns around each sample point.
				float ratioX = newWidth > 1 ? (float)(oldWidth - 1) / (newWidth - 1) : 0f;
				float ratioY = newHeight > 1 ? (float)(oldHeight - 1) / (newHeight - 1) : 0f;

				for (int y = 0; y < newHeight; y++)
				{
					float sourceY = y * ratioY;
					int y0 = Mathf.Min((int)sourceY, oldHeight - 1);
					int y1 = Mathf.Min(y0 + 1, oldHeight - 1);
					float fracY = sourceY - y0;

					for (int x = 0; x < newWidth; x++)
					{
						float sourceX = x * ratioX;
						int x0 = Mathf.Min((int)sourceX, oldWidth - 1);
						int x1 = Mathf.Min(x0 + 1, oldWidth - 1);
						float fracX = sourceX - x0;

						Color colour;
						if (useBilinear)
						{
							Color bottom = Color.Lerp(source[y0 * oldWidth + x0], source[y0 * oldWidth + x1], fracX);
							Color top = Color.Lerp(source[y1 * oldWidth + x0], source[y1 * oldWidth + x1], fracX);
							colour = Color.Lerp(bottom, top, fracY);
						}
						else
						{
							colour = source[Mathf.RoundToInt(sourceY) * oldWidth + Mathf.RoundToInt(sourceX)];
						}
						result[y * newWidth + x] = colour;
					}
				}
			}

			tex.Resize(newWidth, newHeight);
			tex.SetPixels(result);
			tex.Apply();
		}
	}
}
