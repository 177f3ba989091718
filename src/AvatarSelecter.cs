/*
 * Loads a girl and a boy character prefab, places one instance of each in the scene, and shows
 * only the one that matches the player's sex. In play mode, Start gets the Player and loads each
 * prefab, trying the asset bundle first and falling back to Resources. It then instantiates both,
 * builds the two customization handlers and applies the player's current sex. SetupHandlers reuses
 * or creates a temporary handler per sex and binds it to its instance's gtFlashScene. It attaches
 * each instance to this object's gtMarker either at once or when that scene's sprites finish
 * loading. Later calls to SetSex switch which instance is visible and which handler the player
 * uses.
 */
using UnityEngine;
using pellaNo.Objects;
using pellaNo.Rendering;
using pellaNo.Manager;

public class AvatarSelecter : AvatarController
{

    Player player;

    GameObject girlPrefab;
    GameObject boyPrefab;

    GameObject girlSceneObject;
    GameObject boySceneObject;

    CustomizationHandler girlHandler;
    CustomizationHandler boyHandler;

    /// <summary>
    /// Overridden with an empty body and no base call, so CharacterFactory's Awake does not run for
    /// this component.
    /// </summary>
    public override void Awake()
    {
    }

    // Use this for initialization
    public override void Start()
    {
        // All loading happens only in play mode; in edit mode every field stays null, so SetSex
        // does nothing.
        if (Application.isPlaying)
        {
            player = GameManager.Instance.GetGtComponent<Player>();

            GameObject girlAb = gtAssetBundleManager.LoadFile<GameObject>("girl.prefab");
            GameObject boyAb = gtAssetBundleManager.LoadFile<GameObject>("boy.prefab");
            // The asset bundle copy wins; the Resources path is used only when the bundle lookup
            // returns null.
            girlPrefab = girlAb != null ? girlAb : Resources.Load<GameObject>("Characters/girl");
            boyPrefab = boyAb != null ? boyAb :Resources.Load<GameObject>("Characters/boy");

            girlSceneObject = GameObject.Instantiate(girlPrefab);
            boySceneObject = GameObject.Instantiate(boyPrefab);

            // SetupHandlers must run before SetSex, because SetSex is a no-op while either handler
            // is still null.
            SetupHandlers();

            SetSex(player.Sex);
        }
    }

    public void SetSex(Player.SexType sex)
    {
        // If the player or either handler is null, the call changes nothing, not even player.Sex.
        if (player != null && girlHandler != null && boyHandler != null)
        {
            player.Sex = sex;

            if (this.girlSceneObject != null)
            {
                // Each instance is shown only when the sex matches it, so a value that is neither
                // girl nor boy hides both.
                this.girlSceneObject.SetActive((player.Sex == Player.SexType.girl));
            }

            if (this.boySceneObject != null)
            {
                this.boySceneObject.SetActive((player.Sex == Player.SexType.boy));
            }

            // Any sex other than girl selects boyHandler.
            player.CustomizationHandler = player.Sex == Player.SexType.girl ? girlHandler : boyHandler;
        }

    }

    private void SetGirlAttach(bool asyncLoad)
    {
        gtFlashScene fc = girlSceneObject.GetComponent<gtFlashScene>();
        if (fc)
        {
            fc.AttachToMarker(base.gameObject.GetComponent<gtMarker>(), fc.FindMarkerByName("_placement_marker"), true, 1, true, true);
        }

        // After attaching, the instance's local position is zeroed and its scale reset to one.
        girlSceneObject.transform.localPosition = Vector3.zero;
        girlSceneObject.transform.localScale = Vector3.one;

        // Unsubscribing makes this run once when it was hooked to OnSpritesFinishedLoading;
        // removing a handler that was never added leaves a C# event unchanged, so the direct call
        // path is unaffected.
        fc.OnSpritesFinishedLoading -= SetGirlAttach;
    }

    private void SetBoyAttach(bool asyncLoad)
    {
        gtFlashScene fc = boySceneObject.GetComponent<gtFlashScene>();
        if (fc)
        {
            fc.AttachToMarker(base.gameObject.GetComponent<gtMarker>(), fc.FindMarkerByName("_placement_marker"), true, 1, true, true);
        }

        boySceneObject.transform.localPosition = Vector3.zero;
        boySceneObject.transform.localScale = Vector3.one;

        fc.OnSpritesFinishedLoading -= SetBoyAttach;
    }

    private void SetupHandlers()
    {
        // Handlers already held by the player are reused; a new one is created only when the
        // lookup returns null.
        girlHandler = player.GetTempSexHandler(Player.SexType.girl);
        boyHandler = player.GetTempSexHandler(Player.SexType.boy);

        gtFlashScene fs1 = girlSceneObject.GetComponent<gtFlashScene>();
        gtFlashScene fs2 = boySceneObject.GetComponent<gtFlashScene>();

        if (girlHandler == null)
        {
            girlHandler = player.CreateTempSexHandler(fs1, Player.SexType.girl);
        }
        if (boyHandler == null)
        {
            boyHandler = player.CreateTempSexHandler(fs2, Player.SexType.boy);
        }

        // FlashScene is set even on reused handlers, so both point at the instances created in
        // this Start.
        girlHandler.FlashScene = fs1;
        boyHandler.FlashScene = fs2;

        girlHandler.SetCustomizationsForInit();
        boyHandler.SetCustomizationsForInit();

        // Main Screen Camera attach
        if (fs1)
        {
            // Attach now if the sprites are already loaded; otherwise wait for
            // OnSpritesFinishedLoading, which calls the same method with true.
            if(fs1.doneLoadingSprites)
            {
                SetGirlAttach(false);
            }
            else 
            { 
                fs1.OnSpritesFinishedLoading += SetGirlAttach; 
            }
        }
        if (fs2)
        {
            if(fs2.doneLoadingSprites)
            {
                SetBoyAttach(false);
            }
            else
            {
                fs2.OnSpritesFinishedLoading += SetBoyAttach;
            }
        }
    }
}
