/*
 * Wraps Upsight calls. Initialize requests an app open, registers for push and requests
 * "app_launch" content, and OnPause(false) requests an app open on resume. Both do nothing while
 * the "sdk_upsight" kill switch is set.
 */
using UnityEngine;
using MiniJSON;

public class UpsightAnalytics
{
	#region member variables
	
	private string appToken = string.Empty;
	private string secretKey = string.Empty;
				
	#endregion

	#region public methods

	public void Initialize()
	{
		if (KillSwitchManager.IsKilled("sdk_upsight")) {
			return;
		}
		
		Upsight.requestAppOpen();
		Upsight.registerForPushNotifications();
		Upsight.sendContentRequest("app_launch", true, true, null);
	}
	
	public void OnPause(bool pauseStatus)
	{
		if (KillSwitchManager.IsKilled("sdk_upsight")) {
			return;
		}
		
		if (!pauseStatus)
		{
			Upsight.requestAppOpen();
		}
	}
	
	#endregion
}
