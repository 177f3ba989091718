using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class FrameDriver
    {
        /// <summary>
        /// The script object assets under Resources (a ScriptableObject's .asset file, with its fields as the editor
        /// saved them), by path: Resources.Load finds them. The host makes them, as it makes the prefabs. Not a Unity API.
        /// </summary>
        public static readonly Dictionary<string, ScriptableObject> Assets = new Dictionary<string, ScriptableObject>();
    }
}
