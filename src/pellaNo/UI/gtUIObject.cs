/*
 * Base for UI components that caches the object's RectTransform and exposes its size as
 * Dimensions. Awake fills the cache through the virtual Init when none was assigned. When
 * keepOnSceneChange is set, Awake also marks the object to survive scene loads.
 */
using UnityEngine;
using pellaNo.Objects;

namespace pellaNo.UI
{
  public class gtUIObject : gtBehaviour
  {
    //------------------------------------------
    // Properties
    protected RectTransform unityRectTransform;
    [HideInInspector] public bool keepOnSceneChange;

    //------------------------------------------
    public RectTransform rectTransform
    {
      get{ return this.unityRectTransform; }
      set{ this.unityRectTransform = value; }
    }

    public override Vector2 Dimensions
    {
      // Reads as zero while no RectTransform is cached; the setter needs one cached first.
      get{return unityRectTransform ? unityRectTransform.sizeDelta : Vector2.zero;}
      set{unityRectTransform.sizeDelta = value;}
    }

    //------------------------------------------
    // Unity Methods

    //------------------------------------------
    protected virtual void Awake()
    {
      if(!unityRectTransform)
        this.Init();

      if(keepOnSceneChange == true)
      {
        GameObject.DontDestroyOnLoad(gameObject);
      }
    }

    public static void AttachToHierarchy(Transform transform, bool ignoreHierarchy)
    {
    }

    public void AttachToHierarchy(bool ignoreHierarchy)
    {
    }

    protected virtual void Init()
    {
      unityRectTransform = GetComponent<RectTransform>();
    }
  }
}
