/*
 * Each frame, once flash scenes have loaded and the placed character's sprites are ready, scales
 * this object so the displayed character fills the height left in a bounding box, times a tunable
 * multiplier.
 */
using UnityEngine;
using pellaNo.Rendering;

/// <summary>
/// Script to control scaling of the AR PlayerModel.
/// </summary>
[RequireComponent(typeof(PlacedCharacter))]
public class PlacedCharacterScaling : MonoBehaviour
{
    [SerializeField] private RectTransform boundingBox;
    [SerializeField] private float scaleMultiplier = 1.0f;
    private SceneManager sceneManager;
    private RectTransform charRectTransform;
    #region UnityMethods
    /// <summary>
    /// Unity Start
    /// </summary>
    public void Start()
    {
        sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();
    }

    /// <summary>
    /// Check for any updates to the scale of the AR player
    /// </summary>
    public void Update()
    {
        if(sceneManager.IsFlashScenesFinishedLoading)
        {
            PlacedCharacter character = GetComponent<PlacedCharacter>();
            gtFlashScene flashScene = character.FlashScene;

            //if the placed character exists...
            if(flashScene != null)
            {
                if(flashScene.doneLoadingSprites && boundingBox != null && character != null && character.DisplayedCharacter != null)
                {
                    // Available height is the box height minus this RectTransform's anchored y. A
                    // 500 high box with y of 100 leaves 400, and a 200 high character then gives
                    // scaleTo 2.
                    var boundingBoxHeight = boundingBox.rect.height - GetComponent<RectTransform>().anchoredPosition.y;
                    var characterHeight = character.DisplayedCharacter.GetComponent<RectTransform>().rect.height;

                    // A zero character height would divide by zero and a negative box height would
                    // mirror the model, so either case keeps the last scale.
                    if (boundingBoxHeight > 0 && characterHeight > 0)
                    {
                        var scaleTo = boundingBoxHeight/characterHeight;

                        // The two-argument Vector3 sets the z scale to 0.
                        transform.localScale = new Vector3(scaleTo * scaleMultiplier, scaleTo * scaleMultiplier);
                    }
                }
            }
        }
    }
    #endregion

}
