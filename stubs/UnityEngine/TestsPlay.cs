using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// An animator controller as a prefab holds it: the state each trigger leads to. Its clips take no time, so the
    /// animator settles in that state when the trigger is set (a popup's "open" leads to "open_idle").
    /// </summary>
    public class TriggerStateController : RuntimeAnimatorController
    {
        public readonly Dictionary<string, string> StateAfterTrigger = new Dictionary<string, string>();
    }

    public partial class Animator
    {
        partial void OnTriggerSet(string name);

        partial void OnTriggerSet(string name)
        {
            var controller = runtimeAnimatorController as TriggerStateController;
            string next;
            if (controller != null && controller.StateAfterTrigger.TryGetValue(name, out next))
                state = next;
        }
    }
}
