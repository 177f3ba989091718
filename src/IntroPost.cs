using UnityEngine;
using UnityEngine.UI;
using pellaNo;
using pellaNo.Manager;
using pellaNo.Objects;

/// <summary>
/// ###Doc
/// This is the popup post that shows up when you've just made a post to introduce yourself.
///####Prefabs
/// Each becomes a post (The time posted when the user generates a post)
/// - intro_post_popup : Used to create an introduction post for a user. created from the topnews (MOST FOLLOWED)
///####SERIALIZED FIELDS
///-animator - the animated canvas/state handler for the popup, used to wait until the animation is done to continue and kill the alert
///-image - the headshot of the user
/// </summary>

public class IntroPost : MonoBehaviour 
{
    #region Serialized Fields

    public Animator animator;
    public RawImage image;

    #endregion
    #region Private Fields

    /// <summary>
    /// Set once the scene transition has started, so it is requested only once.
    /// </summary>
    bool transmission = false;
    HeadshotStudio headshotLoader;
    #endregion


    #region GUI Functions
    public void Awake()
    {
        headshotLoader = GameManager.Instance.GetGtComponent<HeadshotStudio>();
        if (image != null)
        {
            headshotLoader.LoadHeadshot(GameManager.Instance.GetGtComponent<Player>().PlayerId, headshotTexture =>
            {
                image.texture = headshotTexture;

                // The image is hidden when no headshot texture is returned.
                image.gameObject.SetActive(headshotTexture != null);

            }, true);
        }
    }

    //waits until the animation is done and then spawns into the main scene.  
    public void Update()
    {
        if (animator != null && !transmission) //Check if animator is hooked up. 
        {
            // Access the current State of the animator.
            AnimatorStateInfo currentState = animator.GetCurrentAnimatorStateInfo(0);
            // Waits for 98% of the "message_post_popup" state so the transition starts just before
            // the clip ends.
            if (currentState.IsName("message_post_popup") && currentState.normalizedTime>0.98) //see's if the state keyword for the animation and makes sure it is at the end of the animation before destroying. 
            {
                gtStaticComponent<gtSceneManager>.Instance.StartSceneTransition(GameManager.Instance.GetGtComponent<SceneManager>().GetDefaultScene(), string.Empty);
                transmission = true;
            }
        }
    }
    #endregion

    public void OnDestroy()
    {
        if (image != null)
        {
            // Released here to match the LoadHeadshot call in Awake. If the texture is not a
            // Texture2D, null is passed.
            headshotLoader.ReleaseHeadshot(image.texture as Texture2D);
        }
    }
}
