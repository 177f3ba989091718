using UnityEngine;
using UnityEngine.UI;
using pellaNo;
using pellaNo.UI;

public class LayeredSprite : MonoBehaviour {

    //headshot Layers
    //layers/colors/ textures/ shapes/ facE/ hair
    //these will go in order of color, pattern and type
    //taken from the mostfollowed screen's gtimage being split into this gameobject

    #region Serialized Fields

    [SerializeField]
    private Material layeredMatPrefab;

    #endregion

    /// <summary>
    /// Fills up to five layers. sourceColours must have at least as many entries as the sprites
    /// used, or indexing throws.
    /// </summary>
    public void GenerateImage(Sprite[] sourceSprites, Color[] sourceColours, gtImage baseImage)
    {

        if (layeredMatPrefab != null)
        {
            // Each call creates its own material copy, so images do not share layer settings.
            var material = new Material(layeredMatPrefab);

            if (material != null)
            {
                baseImage.material = material;

                for (int i = 0; i < 5; ++i)
                {
                    if (sourceSprites.Length >= i + 1)
                    {
                        material.SetTexture(string.Format("texArray{0}", i), sourceSprites[i].texture);

                        material.SetColor(string.Format("color{0}", i), sourceColours[i]);
                    }
                }
            }
        }
    }
}
