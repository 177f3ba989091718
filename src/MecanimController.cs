using System.Collections.Generic;
using UnityEngine;

// This class acts as a bridge between C# and Mecanim. Anything that we would like to do
// in Mecanim that is not simple causes us too much trouble. So this controler allows
// us to cheat and call methods from Mecanim events in C# by simply setting the 
// mecanimEventMap.
[RequireComponent(typeof(Animator))]
public class MecanimController : MonoBehaviour
{
    // Cached Animator, we can't GetComponent on animators once they are destroyed.
    private Animator anim;

    // Used to GetComponent on the animator, which we cant do later, hence cache the anim
    private void Awake()
    {
        anim = GetComponent<Animator>();
    }

    // Generic map of events from Mecanim animations to C# callbacks.
    // Things like rewards can simply do the following in their Awake method
    //
    //			mecanimController.mecanimEventMap["AnimateTopOut"] = AnimateOutTop;
    //			mecanimController.mecanimEventMap["AnimateBottomOut"] = AnimateOutBottom;
    private Dictionary<string, System.Action> mecanimEventMap = new Dictionary<string, System.Action>();


    // ALWAYS goes through this one method for mecanim events 
    public void OnMecanimEvent(string eventName)
    {
        // Unknown events and entries whose handlers were all removed are ignored without error.
        if (mecanimEventMap.ContainsKey(eventName) &&
            mecanimEventMap[eventName] != null)
        {
            mecanimEventMap[eventName]();
        }
    }

    // Hides the painful details of Animation.SetX() 
    public void Trigger(string triggerName)
    {
        anim.SetTrigger(triggerName);
    }

    public void ResetTrigger(string triggerName)
    {
        anim.ResetTrigger(triggerName);
    }

    public void SetBool(string boolName, bool state)
    {
        anim.SetBool(boolName, state);
    }

    /// <summary>
    /// Adding to an existing name combines delegates, so each registration fires once per event.
    /// Registering the same callback twice makes it run twice.
    /// </summary>
    public void RegisterMecanimEvent(string eventName, System.Action callback)
    {
        if (mecanimEventMap.ContainsKey(eventName))
        {
            mecanimEventMap[eventName] += callback;
        }
        else
        {
            mecanimEventMap[eventName] = callback;
        }
    }

    /// <summary>
    /// Removing the last handler leaves the key with a null value, which OnMecanimEvent skips.
    /// </summary>
    public void UnregisterMecanimEvent(string eventName, System.Action callback)
    {
        if (mecanimEventMap.ContainsKey(eventName))
        {
            mecanimEventMap[eventName] -= callback;
        }
    }
}
