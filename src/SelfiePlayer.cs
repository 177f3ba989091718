/*
 * Shows or hides the player character's lock icon and applies the caller's tint to the first
 * gtFlashScene found under the character factory.
 */
using pellaNo.GameSystems;
using UnityEngine;

public class SelfiePlayer : MonoBehaviour
{
    [SerializeField]
    private GameObject lockIcon;
    [SerializeField]
    private gtCharacterFactory playerCharFactory;

    public ISelfieCustData emotionData;

    public void SetLocked(bool isLocked, Color tintColour)
    {
        lockIcon.SetActive(isLocked);

        var flashScene = playerCharFactory.GetComponentInChildren<pellaNo.Rendering.gtFlashScene>();
        if (flashScene != null) 
        {
            flashScene.tintColour = tintColour;
        }
    }
}
