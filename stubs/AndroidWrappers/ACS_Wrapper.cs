// Stand-in for the game's Android customer-support bridge (ACS_Wrapper): the support screen and
// its unread notification count. There is no support service on this machine: the count stays
// as the game sets it (0 at first) and the calls are logged.
using UnityEngine;

public class ACS_Wrapper
{
    private static ACS_Wrapper instance;

    public static ACS_Wrapper Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ACS_Wrapper();
            }
            return instance;
        }
    }

    public int NotificationCount { get; set; }

    public void LaunchCustomerCare()
    {
        Debug.Log("ACS_Wrapper: no customer care screen on this machine");
    }

    public void SetUserData(string key, string value)
    {
        Debug.Log("ACS_Wrapper: user data " + key + " = " + value);
    }
}
