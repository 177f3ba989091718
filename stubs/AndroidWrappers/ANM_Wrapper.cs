// Stand-in for the game's Android notification bridge (ANM_Wrapper): local notifications and the
// push token. Nothing is shown on this machine and there is no push token; the calls are logged.
using UnityEngine;

public class ANM_Wrapper
{
    private static ANM_Wrapper instance;

    public static ANM_Wrapper Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ANM_Wrapper();
            }
            return instance;
        }
    }

    public bool Enable { get; set; }

    public string GetGCMToken()
    {
        return null;
    }

    public void SendNotificationSecsFromNow(int secondsFromNow, string text, string data)
    {
        Debug.Log("ANM_Wrapper: notification in " + secondsFromNow + "s: " + text);
    }

    public void ClearActive()
    {
        Debug.Log("ANM_Wrapper: notifications cleared");
    }
}
