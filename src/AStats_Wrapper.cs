using Zenmetor.Plugins.AStats;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Analytics facade that sends events to Adjust and Kontagent. The first use of Instance
/// initializes both services.
/// </summary>
public class AStats_Wrapper
{
	private static AStats_Wrapper mInstance;

	public static AStats_Wrapper Instance
	{
		get
		{
			if (mInstance == null)
			{
				Init();
			}
			return mInstance;
		}
	}

	public static void Init()
	{
		if (mInstance == null)
		{
			Adjust.Init();
			// Needs the GameManager's Player component to exist already, because the player id is
			// read here.
			Kontagent.Init(new KontagentProperties
			{
				DeviceTier = AndroidQualitySettings.Quality.Tier,
				DeviceTierFallback = AndroidQualitySettings.Quality.Fallback,
				UserId = GameManager.Instance.GetGtComponent<Player>().PlayerId
			});
			mInstance = new AStats_Wrapper();
		}
		gtLogger.Log("SEM", "AStats_Wrapper-> init" + GameManager.Instance.GetGtComponent<Player>().PlayerId);
	}

	public void LogTutorialComplete()
	{
		Adjust.LogEvent("tutorial_complete");
	}

	public void TrackRevenueInDollars(decimal priceInDollars)
	{
		Kontagent.TrackRevenueInUsd(priceInDollars);
		Adjust.TrackRevenueInUsd(priceInDollars);
	}

	public void LogEvent(string name, string st1, string st2, string st3, int? l, int? v, IDictionary<string, object> data)
	{
		// A null l or v becomes an empty string through ToString on the nullable.
		Kontagent.LogEvent(name, new KontagentEvent().V(v.ToString()).L(l.ToString()).St1(st1)
			.St2(st2)
			.St3(st3)
			.AddData(data));
		// Adjust receives only the event name; the extra fields go to Kontagent alone.
		Adjust.LogEvent(name);
	}

	public string GetGameName()
	{
		return Kontagent.GetGameName();
	}

	public string GetEnvironment()
	{
		return Kontagent.GetEnvironment();
	}

	public string GetDeviceId()
	{
		return Kontagent.GetDeviceId();
	}

	public void TrackGwalletAward(int Total)
	{
	}
}
