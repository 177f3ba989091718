/*
 * Abstract UI object bound to a gtTask: subclasses implement hiding and showing it, CreateObject
 * clones a template and names the clone, and OnDestroy drops the task reference before the base
 * cleanup.
 */
using UnityEngine;

using pellaNo.GameSystems;

namespace pellaNo.UI
{
  [System.Serializable]
  public abstract class gtTaskUIObject : gtUIObject
  {
    protected gtTask task;
    public gtTask Task
    {
      get
      {
        return task;
      }
      set
      {
        task = value;
      }
    }

    public abstract void HideTask();
    public abstract void ShowTask();

    // Simple helper to instantiate and assign names.
    public static T CreateObject<T>(Object taskObj, string name = "task_object") where T : gtTaskUIObject
    {
      // The clone must itself be a T; otherwise the explicit cast throws InvalidCastException.
      T obj = (T)Instantiate(taskObj);
      obj.name = name;
      return obj;
    }

    public new void OnDestroy()
    {
      task = null;
      base.OnDestroy();
    }
  }
}
