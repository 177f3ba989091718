/*
 * Builds a store or default icon for an avatar customization item by collecting layered sprites
 * from an icon cache and passing them, with a tint for each layer, to a LayeredSprite that renders
 * into a UI image. The store path first picks an optional base layer from the item's colour
 * category and the player's sex, then walks the customization's numbered icon layers until one is
 * missing. Sprites accumulate in a shared list that each setup call clears first, and
 * GenerateImageWithColour reads that list, so it only draws what the latest setup collected. The
 * target image is reused from the placeholder or instantiated from a prefab under it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using pellaNo.Rendering;

public class CustItemIcon : MonoBehaviour 
{
	/// <summary>
	/// Appended to cache keys to mark sprites that take the tint colour rather than white.
	/// </summary>
	private const string IconColourableSuffix = "_colourable";

    [SerializeField]
    private pellaNo.UI.gtImage iconPrefab;
    [SerializeField]
    private GameObject iconPlaceholder;
    [SerializeField]
    private LayeredSprite layeredSprite;        

    /// <summary>
    /// One layer of the icon; an untinted layer is drawn with white.
    /// </summary>
    private struct ColouredSprite
    {
        public Sprite sprite;
        public bool isColoured;
    }

    /// <summary>
    /// Layers in the order they were added, which is the order handed to GenerateImage.
    /// </summary>
    private List<ColouredSprite> colouredSprites = new List<ColouredSprite>();                       

    /// <summary>
    /// Resolves the store item by name and sex, then its customization from the player's avatar
    /// data; if either is missing it logs a handled exception and draws nothing.
    /// </summary>
    public void SetUpStoreIcon(string itemName, Player.SexType sex)
    {
        Player player = GameManager.Instance.GetGtComponent<Player>();            
        var customizationEngine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
        StoreItem item = customizationEngine.GetStoreItem(sex, itemName);

        if (item != null)
        {
            var customization = player.GetAvatarFlashSceneData().GetCustomization(item.Name);
            if (customization != null)
            {
                // A default Color makes the overload fall back to the customization's iconColor.
                SetUpStoreIcon(item, customization, new Color(), player);
            }
            else
            {
                gtCrittercism.LogHandledException(string.Format("CustItemIcon.SetupStoreIcon() - Could not find Customization with name: {0}", item.Name));
            }
        }
        else
        {
            gtCrittercism.LogHandledException(string.Format("CustItemIcon.SetupStoreIcon() - Could not find StoreItem with name: {0} and sex {1}", itemName, sex.ToString()));
        }
    }

    public void SetUpStoreIcon(StoreItem item, Customization customization, Color colour = new Color(), Player player = null)
    {
        colouredSprites.Clear();

        if (player == null)
        {
            player = GameManager.Instance.GetGtComponent<Player>();
        }
                
        // The layer counter starts at 1 and becomes 2 when a base layer is found, so for
        // hair_colour with a cached base sprite the customization's own layers are looked up from
        // _[2].
        int layer = 1;
        string peepSectionName = string.Empty;
        bool forceColourUsage = false;
        switch (item.ColourCategory)
        {
            // Eye colour is the only category whose base layer is forced to take the tint.
            case "eye_colour":
                if (player.Sex == Player.SexType.MALE)
                {
                    peepSectionName = "iris_boy_eye_[1]" + IconColourableSuffix;
                }
                else
                {
                    peepSectionName = "iris_girl_eye_[1]" + IconColourableSuffix;
                }
                forceColourUsage = true;
                break;
            case "eyebrow_colour":
                if (player.Sex == Player.SexType.MALE)
                {
                    peepSectionName = "eye_boy_eyebrow_[1]";
                }
                else
                {
                    peepSectionName = "eye_girl_eyebrow_[1]";
                }
                break;
            // Non-male players get no beard section, so the name stays empty and no base layer is
            // added.
            case "beard_colour":
                if (player.Sex == Player.SexType.MALE)
                {
                    peepSectionName = "head_boy_facialhair_[1]";
                }
                break;
            case "hair_colour":
                if (player.Sex == Player.SexType.MALE)
                {
                    peepSectionName = "head_boy_hair_[1]";
                }
                else
                {
                    peepSectionName = "head_girl_hair_[1]";
                }
                break;
            default:
                break;
        }

        CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
        Sprite sprite = null;
        // Without a cache or a matching category, layering starts directly at the customization's
        // layer 1.
        if (iconCache != null && !string.IsNullOrEmpty(peepSectionName))
        {
            sprite = iconCache.GetIconFromCache(peepSectionName, true);
            if (sprite != null)
            {
                ColouredSprite cSprite;
                cSprite.sprite = sprite;
                cSprite.isColoured = forceColourUsage;
                colouredSprites.Add(cSprite);
                layer++;
            }
        }

        //Make a list of sprites and colours and pass it to someone that knows how to combine layers of textures on sprites             
        GetIconSprites(layer, customization, forceColourUsage, iconCache);
        // A default Color counts as no colour given, so the customization's iconColor is used.
        if (colour == new Color())
        {
            colour = customization.iconColor;
        }

        GenerateImageWithColour(colour);
    }

    /// <summary>
    /// Draws a single cached sprite straight into the image with no layering or tint; the sprite
    /// stays null when there is no cache or the name is not cached.
    /// </summary>
    public void SetUpDefaultIcon(string iconName)
    {
        colouredSprites.Clear();
        CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
        Sprite sprite = null;

        if (iconCache != null )
        {
            sprite = iconCache.GetIconFromCache(iconName, true);            
        }
        
        pellaNo.UI.gtImage image = null;
        // Reuse the image on the placeholder if it has one; otherwise create one under it and make
        // it the placeholder so later calls reuse it.
        if (iconPlaceholder.GetComponent<pellaNo.UI.gtImage>())
        {
            image = iconPlaceholder.GetComponent<pellaNo.UI.gtImage>();
        }
        else
        {
            image = MakeIcon();
            iconPlaceholder = image.gameObject;
        }

        image.sprite = sprite;
    }

    /// <summary>
    /// Builds parallel sprite and colour arrays in layer order; nothing is drawn when no
    /// LayeredSprite is assigned.
    /// </summary>
    public void GenerateImageWithColour(Color colour)
    {
        List<Sprite> allSprites = new List<Sprite>();
        List<Color> allColours = new List<Color>();
        foreach (ColouredSprite cSprite in colouredSprites)
        {
            Color spriteColour = Color.white;
            if (cSprite.isColoured)
            {
                spriteColour = colour;
            }
            allColours.Add(spriteColour);
            allSprites.Add(cSprite.sprite);
        }

        if (layeredSprite != null)
        {
            pellaNo.UI.gtImage image = null;
            if (iconPlaceholder.GetComponent<pellaNo.UI.gtImage>())
            {
                image = iconPlaceholder.GetComponent<pellaNo.UI.gtImage>();
            }
            else
            {
                image = MakeIcon();
                iconPlaceholder = image.gameObject;
            }

            layeredSprite.GenerateImage(allSprites.ToArray(), allColours.ToArray(), image);
        }        
    }
    
    /// <summary>
    /// For each layer n it tries icon_[n]_colourable (tinted), then icon_[n] (plain), and only for
    /// n = 1 also the unnumbered icon_colourable then icon; the loop ends at the first layer with
    /// no sprite. Example: for icon "hat", hat_[1] found then nothing for _[2] gives one plain
    /// layer.
    /// </summary>
    private void GetIconSprites(int layer, Customization customization, bool coloured, CustIconCache iconCache = null)
    {
        if (customization == null)
        {
            return;
        }

        string icon = customization.icon;

        Sprite sprite = null;
        if (iconCache != null)
        {
            //Now loop through any other sprite layers
            do
            {
                string suffix = "_[" + layer + "]";
                sprite = null;

				// The incoming coloured argument is reset here, so each layer's tint depends only
				// on which key matched.
				coloured = false;

                //Is this one forced to be coloured
                sprite = iconCache.GetIconFromCache(icon + suffix + IconColourableSuffix, true);
                if (sprite == null)
                {
                    //Normal sprite search
                    sprite = iconCache.GetIconFromCache(icon + suffix, true);
                    //Is this an uncoloured default layer
                    if (sprite == null && layer == 1)
                    {
                        //Is this a forced colourable layer
                        sprite = iconCache.GetIconFromCache(icon + IconColourableSuffix, true);
                        if (sprite == null)
                        {
                            sprite = iconCache.GetIconFromCache(icon, true);
                            coloured = false;
                        }
                        else
                        {
                            coloured = true;
                        }                        
                    }
                }
                else
                {
                    coloured = true;
                }
                
                if (sprite != null)
                {
					// A plain layer is still tinted whenever the customization's iconColor is not
					// white.
					if (!coloured && customization.iconColor != UnityEngine.Color.white)
					{
						coloured = true;
					}

                    ColouredSprite cSprite;
                    cSprite.sprite = sprite;
                    cSprite.isColoured = coloured;
                    colouredSprites.Add(cSprite);
                    layer++;
                }
            } while (sprite != null);
        }        
    }

    /// <summary>
    /// Creates an image under the placeholder with its edges on its anchors and unit scale; returns
    /// null when no prefab is set.
    /// </summary>
    private pellaNo.UI.gtImage MakeIcon()
    {
        if (iconPrefab != null)
        {
            var newIcon = Instantiate<pellaNo.UI.gtImage>(iconPrefab);
            newIcon.transform.SetParent(iconPlaceholder.transform);
            newIcon.GetComponent<RectTransform>().offsetMax = Vector2.zero;
            newIcon.GetComponent<RectTransform>().offsetMin = Vector2.zero;
            // SetParent keeps world scale by default, so local scale is reset to one.
            newIcon.transform.localScale = Vector3.one;

            return newIcon;
        }

        return null;
    }
}
