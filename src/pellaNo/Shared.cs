/*
 * Supplies the game's notion of current time in Unix seconds, plus a delayed-callback scheduler
 * driven once per frame. gtTime takes time either from the device clock plus an offset set through
 * SetTimeOffset, or, unless the "bring_old_time_back" kill switch is on, from the last server time
 * plus the realtime elapsed since SetServerTime. The last server time is persisted in PlayerPrefs
 * so it survives restarts. gtTimer caches game, fixed and wall-clock times on Create and on each
 * Update, and Create has to run before any delay is added or checked because it allocates the
 * list.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

using pellaNo.Manager;


namespace pellaNo
{
public static class gtTime
{
  /// <summary>
  /// The three offset views are written together only by SetTimeOffset.
  /// </summary>
  public static double TimeOffsetInMs
                        { get { return timeOffsetInMs; } }
  public static double TimeOffsetInSeconds
                        { get { return timeOffsetInSeconds; } }
  public static double TimeOffsetInSecondsAsDouble
                        { get { return timeOffsetInSecondsAsDouble; } }

  /// <summary>
  /// Falls back to the persisted value until SetServerTime has been called in this session.
  /// </summary>
  public static uint CurrentServerTime
  {
    get
    {
      if (serverTimeFromServer == 0)
        return LastServerTime;
      else
        return serverTimeFromServer;
    }
  }
  public static uint LastServerTime
  {
    get
    {
      // Zero means not yet loaded, so the PlayerPrefs read happens lazily on first use.
      if (lastServerTimeFromServer == 0)
      {
        lastServerTimeFromServer = (uint)PlayerPrefs.GetInt("lastServerLog");
      }
      return lastServerTimeFromServer;
    }
    private set
    {
      lastServerTimeFromServer = value;
      // Zero is never written, so a stored nonzero time is not wiped by a reset to zero.
      if (lastServerTimeFromServer != 0)
      {
        PlayerPrefs.SetInt("lastServerLog", (int)lastServerTimeFromServer);
      }
    }
  }

  /// <summary>
  /// Always 0, so its term in MillisecondsSince1970 adds nothing.
  /// </summary>
  public static int DebugTimeOffset
  {
    get
    {
      return 0;
    }
    private set
    {
    }
  }


  public const uint SecondsInMinute = 60;
  /// <summary>
  /// 60 * 60 = 3600 seconds; a day is 3600 * 24 = 86400.
  /// </summary>
  public const uint SecondsInHour = SecondsInMinute * SecondsInMinute;
  public const uint SecondsInDay = SecondsInHour * 24;
  public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1,
                                                            0, 0, 0,
                                                            DateTimeKind.Utc);

  private static double timeOffsetInMs = 0.0;
  private static int timeOffsetInSeconds = 0;
  private static double timeOffsetInSecondsAsDouble = 0.0;
  private static int? debugTimeOffset = null;
  public static uint lastServerTimeFromServer = 0;
  private static uint serverTimeFromServer = 0;
  /// <summary>
  /// Whole seconds of realtimeSinceStartup captured at the last SetServerTime, the baseline for
  /// elapsed time.
  /// </summary>
  private static uint realTimeSecondsOffset = 0;


  public static DateTime UnixTimeStampToDateTime()
  {
    return UnixTimeStampToDateTime(SecondsSince1970(false));
  }

  public static DateTime UnixTimeStampToDateTime(uint unixTimeStamp)
  {
    // Unix timestamp is seconds past epoch
    DateTime dtDateTime = UnixEpoch;
    dtDateTime = dtDateTime.AddSeconds(unixTimeStamp);
    return dtDateTime;
  }

  public static uint SecondsSinceDateTime(DateTime dateTime)
  {
    // TimeSpan.TotalSeconds is the whole elapsed time; a negative span (a time in the future)
    // gives 0.
    return (uint)Math.Max(0.0, (UnixTimeStampToDateTime(SecondsSince1970(false))
                    - dateTime).TotalSeconds);
  }
  /// <summary>
  /// The offset is added after the difference, so an offset of +02:00 adds 7200 seconds.
  /// </summary>
  public static uint SecondsSinceDateTime(DateTimeOffset dateTimeOffset)
  {
    return (uint)Math.Max(0.0, (UnixTimeStampToDateTime(SecondsSince1970(false))
                    - dateTimeOffset.DateTime).TotalSeconds +
                            dateTimeOffset.Offset.TotalSeconds);
  }

  /// <summary>
  /// TimeSpan.Minutes is the minutes component only, so 2 hours 5 minutes gives 5, and the
  /// DateTimeOffset overload adds the offset's minutes component.
  /// </summary>
  public static uint MinutesSinceDateTime(DateTime dateTime)
  {
    return (uint)(UnixTimeStampToDateTime(SecondsSince1970(false))
                    - dateTime).Minutes;
  }
  public static uint MinutesSinceDateTime(DateTimeOffset dateTimeOffset)
  {
    return (uint)((UnixTimeStampToDateTime(SecondsSince1970(false))
                    - dateTimeOffset.DateTime).Minutes +
                            dateTimeOffset.Offset.Minutes);
  }

  public static uint HoursSinceDateTime(DateTime dateTime)
  {
    // TotalHours is truncated by the cast, so 2.9 hours gives 2.
    return (uint)(UnixTimeStampToDateTime(SecondsSince1970(false))
                    - dateTime).TotalHours;
  }
  public static uint HoursSinceDateTime(DateTimeOffset dateTimeOffset)
  {
    return (uint)((UnixTimeStampToDateTime(SecondsSince1970(false))
                    - dateTimeOffset.DateTime).TotalHours +
                            dateTimeOffset.Offset.TotalHours);
  }

  public static uint DaysSinceDateTime(DateTime dateTime)
  {
    return (uint)(UnixTimeStampToDateTime(SecondsSince1970(false))
                    - dateTime).Days;
  }
  public static uint DaysSinceDateTime(DateTimeOffset dateTimeOffset)
  {
    return (uint)((UnixTimeStampToDateTime(SecondsSince1970(false))
                    - dateTimeOffset.DateTime).Days +
                            dateTimeOffset.Offset.Days);
  }

  public static uint SecondsSince1970(bool forceRawTime = false)
  {
    uint currentDateTime = 0;

    // With the kill switch on, time comes from the device clock plus the offset unless
    // forceRawTime is set; otherwise forceRawTime has no effect.
    if (KillSwitchManager.IsKilled("bring_old_time_back"))
    {
      currentDateTime = (uint)GetTimeSpanSince1970().TotalSeconds;
      if (!forceRawTime)
        currentDateTime += (uint)timeOffsetInSeconds;
    }
    else
    {
      // Example: SetServerTime(1000) at realtime 50.7 stores baseline 50, and at realtime 80.2
      // this returns 1000 + (80 - 50) = 1030.
      currentDateTime = CurrentServerTime +
                          ((uint)UnityEngine.Time.realtimeSinceStartup
                                  - realTimeSecondsOffset);
    }

    // currentDateTime is unsigned, so this only catches zero.
    if (currentDateTime <= 0)
      gtLogger.LogError("gtTime",
                        "SecondsSince1970 returned {0}! This is bad, very bad!",
                        currentDateTime);

    return currentDateTime;
  }

  public static double MillisecondsSince1970(bool forceRawTime = false)
  {
    // Always reads the device clock, whichever path SecondsSince1970 takes.
    double TotalTime = GetTimeSpanSince1970().TotalMilliseconds;
    if (!forceRawTime)
      TotalTime += (DebugTimeOffset*1000) + timeOffsetInMs;
    return TotalTime;
  }

  public static double SecondsSinceReferenceData(bool forceRawTime = false)
  {
    var timeSpan = GetTimeSpanSince1970();

    // Whole seconds and the millisecond remainder are recombined after a fixed constant is
    // subtracted; the offset is included unless forceRawTime is set.
    int totalSeconds = (int)timeSpan.TotalSeconds;
    int milliseconds = (int)(timeSpan.TotalMilliseconds % 1000);

    if (forceRawTime)
      return totalSeconds - 978307200 + milliseconds / 1000.0;
    else
      return timeOffsetInSecondsAsDouble + totalSeconds - 978307200 + milliseconds / 1000.0;
  }

  public static void SetTimeOffset(double offset)
  {
    // One offset in seconds is stored three ways; 2.7 gives 2700 ms, 2 whole seconds (cast
    // truncates toward zero) and 2.7.
    timeOffsetInMs = offset * 1000.0;
    timeOffsetInSeconds = (int)(offset);
    timeOffsetInSecondsAsDouble = offset;
  }
  public static void SetServerTime(uint serverTime)
  {
    // The baseline is captured before the server time is stored, so elapsed time counts from this
    // call.
    realTimeSecondsOffset = (uint)Time.realtimeSinceStartup;
    serverTimeFromServer = serverTime;
    LastServerTime = serverTime;
  }

  public static bool IsNowBetween(uint startTime, uint endTime)
  {
    // An empty or inverted window is never active; both ends are inclusive.
    if (startTime >= endTime)
      return false;

    uint now = gtTime.SecondsSince1970();
    return (now >= startTime &&
            now <= endTime);
  }

  private static TimeSpan GetTimeSpanSince1970()
  {
    return DateTime.UtcNow - UnixEpoch;
  }
}

public static class gtTimer
{
  /// <summary>
  /// One pending callback; EndTime is in milliseconds on the game clock, or on the fixed clock when
  /// UseFixedTime is set.
  /// </summary>
  private class TimedObject
  {
    public gtEventHandler.CallbackFunction  Callback;
    public int                              PersistentID;
    public double                           EndTime;
    public bool                             UseFixedTime;
    /// <summary>
    /// Divisor for the progress value passed to the callback, not used for the end time.
    /// </summary>
    public double                           Delaytime;
    public System.Object                    UserData;
    public System.Object                    Reference;
  }

  private static double nowTimeInMilliseconds;
  public static uint CurrentRealTime { get { return nowTimeInSeconds; } }
  public static double CurrentRealTimeInMilliseconds { get { return nowTimeInMilliseconds; } }
  private static double currentGameTime;
  public static double CurrentGameTime { get { return currentGameTime; } }
  private static double currentFixedGameTime;
  public static double CurrentFixedGameTime { get { return currentFixedGameTime; } }

  /// <summary>
  /// Null until Create runs.
  /// </summary>
  private static List<TimedObject> timedObjectList;

  private static uint nowTimeInSeconds = 0;

  public static void Create()
  {
    timedObjectList = new List<TimedObject>();

    currentGameTime = Time.time * 1000;
    currentFixedGameTime = Time.fixedTime * 1000;

    nowTimeInSeconds = gtTime.SecondsSince1970();
    nowTimeInMilliseconds = gtTime.MillisecondsSince1970();
  }

  /********************************************************************************//**
  * Add a delay, in milliseconds. The callback will be invoked when the delay ends.
  * When useFixedUpdate is true the gtTimer will use FixedUpdate to check the delay.
  ************************************************************************************/
  public static void AddDelay(double delayMS, int persistentID,
    object refObj,
    gtEventHandler.CallbackFunction timedCallback, object userData,
    double overrideDelayMS, bool useFixedUpdate)
  {
    TimedObject tempObj = new TimedObject();
    tempObj.PersistentID = persistentID;
    // The end time uses the clock cached at the last Create or Update, not the live time.
    tempObj.EndTime = currentGameTime + delayMS;
    if (useFixedUpdate)
      tempObj.EndTime = currentFixedGameTime + delayMS;
    tempObj.Callback = timedCallback;
    tempObj.Reference = refObj;
    tempObj.UseFixedTime = useFixedUpdate;
    tempObj.UserData = userData;
    tempObj.Delaytime = delayMS;
    timedObjectList.Add(tempObj);
    // The object is already in the list by reference, so this late override still applies; it
    // changes only the progress divisor, never the end time.
    if (overrideDelayMS > 0)
      tempObj.Delaytime = overrideDelayMS;
  }

  /********************************************************************************//**
  * Add a delay, in milliseconds. The callback will be invoked when the delay ends.
  * When useFixedUpdate is true the gtTimer will use FixedUpdate to check the delay.
  ************************************************************************************/
  public static void AddDelay(double delayMS, object refObj,
    gtEventHandler.CallbackFunction timedCallback, object userData,
    double overrideDelayMS, bool useFixedUpdate)
  {
    // Delays added this way share ID 0, so RemoveDelay(0) removes all of them.
    AddDelay(delayMS, 0, refObj, timedCallback, userData,
      overrideDelayMS, useFixedUpdate);
  }

  public static void RemoveDelay(int persistentID)
  {
    if (timedObjectList.Count < 1)
      return;

    // Walking backwards keeps RemoveAt from skipping the next entry.
    for (int i = timedObjectList.Count-1; i >= 0; --i)
    {
      if (timedObjectList[i].PersistentID == persistentID)
        timedObjectList.RemoveAt(i);
    }
  }

  public static void Update()
  {
    currentGameTime = Time.time * 1000;
    currentFixedGameTime = Time.fixedTime * 1000;

    nowTimeInSeconds = gtTime.SecondsSince1970();
    nowTimeInMilliseconds = gtTime.MillisecondsSince1970();

    // Each entry is compared against the clock it was scheduled on.
    double currentTotalTime = currentGameTime;
    for (int i = 0; i < timedObjectList.Count; ++i)
    {
      TimedObject tempObj = timedObjectList[i];
      if (tempObj == null)
        continue;

      currentTotalTime = currentGameTime;
      if (tempObj.UseFixedTime)
        currentTotalTime = currentFixedGameTime;

      if (tempObj.EndTime <= currentTotalTime )
      {
        // Progress is 1 plus the overrun relative to the delay. Example: delay 500 ms, end 1500,
        // now 1600 gives 100/500 + 1 = 1.2.
        float progress = (float)(currentTotalTime-tempObj.EndTime) /
                              (float)tempObj.Delaytime;
        progress += 1.0f;
        gtTimerEvent evt = new gtTimerEvent(TimerEventType.Default,
                                            progress, 0);
        evt.UserData = tempObj.UserData;
        tempObj.Callback(evt);

        // The break means at most one expired delay fires per Update; any others fire on later
        // calls, with larger progress values.
        timedObjectList.Remove(tempObj);
        break;
      }
    }
  }
}
}
