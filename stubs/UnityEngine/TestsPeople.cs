namespace UnityEngine
{
    public static partial class FrameDriver
    {
        /// <summary>The app loses or regains focus (the player leaves or returns): OnApplicationFocus to every active behaviour, as the engine sends it.</summary>
        public static void Focus(bool gainFocus)
        {
            foreach (MonoBehaviour mb in Engine.Behaviours())
                if (!mb.destroyed && mb.isActiveAndEnabled) Engine.CallMessage(mb, "OnApplicationFocus", gainFocus);
        }
    }
}
