/*
 * Static-component wrapper around Crittercism_Wrapper for crash reporting. Awake, on the first
 * instance, picks the app id for the build type and initializes the SDK unless the
 * "sdk_crittercism" kill switch is set. isInit then gates every call to the wrapper. The static
 * helpers log handled exceptions, breadcrumbs, metadata and transactions. Metadata is accepted
 * only after SetCrittercismPlayerId has stored a user name.
 */
using UnityEngine;
using System;

using pellaNo;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.Utilities;

public class gtCrittercism : gtStaticComponent<gtCrittercism>
{
	/// <summary>
	/// True only after Awake initialized the SDK. It stays false when the kill switch is set or the
	/// build type matches none of the three branches.
	/// </summary>
	private bool isInit = false;
	
	/// <summary>
	/// Set once by SetCrittercismPlayerId, after which later ids are ignored. Metadata is dropped
	/// until it is true.
	/// </summary>
	private bool isPlayerIdSet = false;
	
	[SerializeField]
	private string devAppID = string.Empty;
	
	[SerializeField]
	private string prodAppID = string.Empty;
	
	[SerializeField]
	private string qaAppID = string.Empty;
									
	public override void Awake()
	{
		//set the dev instance
		if (gtCrittercism.Instance == null)
		{
			// Only an Awake that runs while Instance is still null decides initialization. The
			// kill-switch path returns before base.Awake.
			if (KillSwitchManager.IsKilled("sdk_crittercism")) {
				gtLogger.Log("CRITTERCISM killswitch is active");
				isInit = false;
				isPlayerIdSet = false;
				return;
			}
			
			//if in the editor or a dev build, init development
			if (gtApplication.GetApplicationBuildType() == pellaNo.gtApplication.BuildType.Debug)
			{
				InitCrittercism(devAppID);
				isInit = true;
				isPlayerIdSet = false;
			}
			//if a release build
			else if (gtApplication.GetApplicationBuildType() == pellaNo.gtApplication.BuildType.Release ||
					 gtApplication.GetApplicationBuildType() == pellaNo.gtApplication.BuildType.Distribution)
			{
				InitCrittercism(prodAppID);
				isInit = true;
				isPlayerIdSet = false;
			}
			else if (gtApplication.GetApplicationBuildType() == pellaNo.gtApplication.BuildType.QADebug ||
					 gtApplication.GetApplicationBuildType() == pellaNo.gtApplication.BuildType.QARelease)
			{
				InitCrittercism(qaAppID);
				isInit = true;
				isPlayerIdSet = false;
			}
		}
		
		//call the base Awake
		base.Awake();					
	}
	
	public static void LogHandledException(Exception e)
	{
		// Assumes Instance exists. A null exception is ignored.
		if(!gtCrittercism.Instance.isInit) { return; }
		
		if (e != null)
		{
			Crittercism_Wrapper.Instance.LogHandledException(e);
			gtLogger.LogError("Handled Exception Occurred: {0}", e.Message);
		}
	}
	
	public static void LogHandledException(string msg)
	{
		LogHandledException(new Exception(msg));
	}
		
	public static void LeaveBreadcrumb(string crumb, params object[] args)
	{
		try
		{
			// Formats first, so a bad format string is logged with its raw text and dropped. The
			// crumb is parsed as a format string even with no args, so literal braces must be
			// doubled.
			crumb = string.Format(crumb, args);
		}
		catch (Exception e)
		{
			gtLogger.LogWarning("Crittercism", "Failed to leave Breadcrumb! {0}, Exception message = {1}", crumb, e.Message);
			return;
		}
		
		// Accepts both a missing Instance and an uninitialized one, logging the crumb locally as a
		// warning.
		if(gtCrittercism.Instance == null || !gtCrittercism.Instance.isInit) {
			gtLogger.LogWarning("Crittercism", "Failed to leave Breadcrumb! {0}", crumb);
			return;
		}
	
		if (!string.IsNullOrEmpty(crumb))
		{
			Crittercism_Wrapper.Instance.LeaveBreadcrumb(crumb);
			gtLogger.Log("Crittercism", crumb);
		}
	}
	
	//sets the crittercism user name, which is the player id
	public void SetCrittercismPlayerId(string playerId)
	{
		// Does nothing before initialization, so an id passed then is not kept for later.
		if(!isInit) { return; }
		
		//if the player id is valid and not already set, set it
		if (!string.IsNullOrEmpty(playerId) && !isPlayerIdSet)
		{
			Crittercism_Wrapper.Instance.SetUsername(playerId);
			gtLogger.LogSuccess("Crittercism", "Crittercism User id seccesfully set to {0}", playerId);
			
			//this should not change so only need to set it once
			isPlayerIdSet = true;
		}
	}
	
	//function for adding key value pair strings to crittercism's
	//metadata, which is displayed in the comments section
	//when a crash occurs
	public static void AddCrittercismMetaData(string key, string data)
	{
		// Needs both initialization and a set player id. Pairs with an empty key or value are
		// skipped. The wrapper takes the value first, then the key.
		if(!gtCrittercism.Instance.isInit || !gtCrittercism.Instance.isPlayerIdSet) { return; }
		
		if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(data))
		{
			Crittercism_Wrapper.Instance.SetValue(data, key);
		}
	}
	
	//transaction tracking functions
	public static void BeginTransaction(string transactionName)
	{
		// Delegates with a value of 0, which is the case where the two-argument overload starts
		// the transaction.
		BeginTransaction(transactionName, 0);
	}

	public static void BeginTransaction(string transactionName, int value)
	{
		if(!gtCrittercism.Instance.isInit) { return; }
	    if (!string.IsNullOrEmpty(transactionName) && value != 0)
		{
			
		}
	    else if (!string.IsNullOrEmpty(transactionName))
		{
	        Crittercism_Wrapper.Instance.BeginTransaction(transactionName);
		}
	}
	
	public static void EndTransaction(string transactionName)
	{
		FinishTrackingTransaction(transactionName, false);
	}
	
	public static void FailTransaction(string transactionName)
	{
		// The breadcrumb is left before the failure is reported, so the failure appears in the
		// trail.
		LeaveBreadcrumb("Failed " + transactionName);
		FinishTrackingTransaction(transactionName, true);
	}
	
	public static void FinishTrackingTransaction(string transactionName, bool failed)
	{
		// Empty names are ignored. The failed flag chooses between FailTransaction and
		// EndTransaction.
		if(!gtCrittercism.Instance.isInit) { return; }
	    if (!string.IsNullOrEmpty(transactionName))
		{
	        if (!failed)
			{
	            Crittercism_Wrapper.Instance.EndTransaction(transactionName);
	        }
	        else
			{
	            Crittercism_Wrapper.Instance.FailTransaction(transactionName);
	        }
	    }
	}
	
	private void InitCrittercism(string appID)
	{
		// Passes this GameObject and the chosen build's app id to the wrapper.
		Crittercism_Wrapper.Init(this.gameObject, appID);
	}
}
