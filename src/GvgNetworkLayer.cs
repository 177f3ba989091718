/*
 * Client-side network layer for group-versus-group events: it sends queue, status and
 * match-leaderboard requests through gtRequest and turns the responses into events, shared state
 * and a caller callback. QueueGroup and GetGroupStatus share one completion handler that maps the
 * response to a GvgServerErrorCode, parses the status on success and tracks IsFinalWave.
 * GetMatchLeaderboard's handler rebuilds LeaderboardData, fires OnLeaderboardResponse and may
 * queue a progress pop-in. LeaderboardData keeps each group's PreviousPoints across responses so a
 * rise in points can be spotted, and GetGroupPoints and GetPlacementString read the latest copy.
 * Each optional callback travels in the request's UserData and receives the mapped error code.
 */
using System;
using System.Collections.Generic;
using pellaNo.Web;
using UnityEngine;

/// <summary>
/// One group's standing in a match. It is a value type, so a changed copy must be written back into
/// its dictionary.
/// </summary>
public struct MatchedGroup
{
    public MatchedGroup(string name, int points, int previousPoints)
    {
        Name = name;
        Points = points;
        PreviousPoints = previousPoints;
    }

    public string Name { get; private set; }
    public int Points { get; private set; }
    /// <summary>
    /// Settable, unlike the other properties, so the leaderboard handler can sync it to Points
    /// after each response; it is the baseline for detecting a rise.
    /// </summary>
    public int PreviousPoints { get; set; }
}



/// <summary>
/// Snapshot of one match leaderboard, keyed by group id (MatchedGroups) and by player key
/// (KrewPoints). A default instance has null dictionaries until the first leaderboard response
/// builds one.
/// </summary>
public struct GvgLeaderboardData
{
    public Dictionary<string, MatchedGroup> MatchedGroups;
    public Dictionary<string, int> KrewPoints;

    /// <summary>
    /// Copies both dictionaries, so later changes to the caller's dictionaries don't reach this
    /// snapshot. Passing null for either one throws.
    /// </summary>
    public GvgLeaderboardData(Dictionary<string, MatchedGroup> matchedGroups, Dictionary<string, int> krewPoints, int placement)
    {
        MatchedGroups = new Dictionary<string, MatchedGroup>(matchedGroups);
        KrewPoints = new Dictionary<string, int>(krewPoints);
        Placement = placement;
    }

    public int Placement { get; private set; }

    /// <summary>
    /// Empties the shared dictionaries in place and resets Placement; it tolerates the null
    /// dictionaries of a default instance.
    /// </summary>
    public void ResetData()
    {
        if (MatchedGroups != null)
        {
            MatchedGroups.Clear();
        }

        if (KrewPoints != null)
        {
            KrewPoints.Clear();
        }

        Placement = 0;
    }
}

public class GvgNetworkLayer
{
    /// <summary>
    /// Each request method passes its own one of these to gtRequest.Send.
    /// </summary>
    private const string SaltGetEventInfo = "SALT_GET_EVENT_INFO_PLACEHOLDER";
    private const string SaltQueueGroup = "SALT_QUEUE_GROUP_PLACEHOLDER";
    private const string SaltGetGroupStatus = "SALT_GET_GROUP_STATUS_PLACEHOLDER";
    private const string SaltGetMatchLeaderboard = "SALT_GET_MATCH_LEADERBOARD_PLACEHOLDER";

    /// <summary>
    /// Client-side codes. Server numbers 15000 to 15014 are translated one by one in
    /// GetServerErrorCode, not through these numeric values. UNKNOWN covers a null response, a
    /// non-200 response without an Error, and unlisted server codes.
    /// </summary>
    public enum GvgServerErrorCode : int
    {
        SUCCESS = 0,
        INTERNAL_GVG_EXCEPTION,
        INVALID_GVG_MATCH,
        GROUP_NOT_IN_GVG_MATCH,
        NOT_ENOUGH_ACTIVE_MEMBERS,
        EVENT_ID_NOT_UNIQUE,
        INVALID_EVENT_START,
        INVALID_EVENT_END,
        EVENT_NOT_FOUND,
        EVENT_NOT_STARTED,
        EVENT_EXPIRED,
        GROUP_ALREADY_QUEUED_MATCHED,
        GVG_MATCH_NOT_FOUND,
        GROUP_ALREADY_MATCHED,
        MATCHMAKING_OVER,
        GROUP_NOT_IN_EVENT,
        UNKNOWN,
    }

    /// <summary>
    /// Raised with the server's time_till_matchmaking when a status response says "queued".
    /// </summary>
    public event Action<UInt32> OnGroupQueued;
    public event Action OnGroupMatched;
    public event Action<GvgLeaderboardData> OnLeaderboardResponse;

    public GvgLeaderboardData LeaderboardData { get; private set; }
    /// <summary>
    /// Set when the server answers MATCHMAKING_OVER and cleared by any successful group-data
    /// response; other error codes leave it unchanged.
    /// </summary>
    public bool IsFinalWave { get; private set; }

    /// <summary>
    /// Looks up the joined group's id in the latest leaderboard. It returns 0 when no group is
    /// joined or the group isn't listed.
    /// </summary>
    public int GetGroupPoints()
    {
        int points = 0;
        GroupManager groupManager = GameManager.Instance.GetGtComponent<GroupManager>();
        if (groupManager.JoinedGroup != null)
        {
            if (LeaderboardData.MatchedGroups.Count > 0)
            {
                foreach (KeyValuePair<string, MatchedGroup> pair in LeaderboardData.MatchedGroups)
                {
                    if (pair.Key == groupManager.JoinedGroup.Id)
                    {
                        points = pair.Value.Points;
                        break;
                    }
                }
            }
        }

        return points;
    }

    /// <summary>
    /// Any placement other than 2 or 3 gives "1st", including 0 after ResetData and the
    /// count-plus-one value set when the joined group is missing from the leaderboard.
    /// </summary>
    public string GetPlacementString()
    {
        string retVal = "1st";

        if (LeaderboardData.Placement == 2)
        {
            retVal = "2nd";
        }
        else if (LeaderboardData.Placement == 3)
        {
            retVal = "3rd";
        }

        return retVal;
    }

    /// <summary>
    /// Invalid ids are logged and the method returns without sending, so responseCallback is never
    /// invoked in that case.
    /// </summary>
    public void QueueGroup(string eventId, string groupId, Action<GvgServerErrorCode> responseCallback = null)
    {
        if (string.IsNullOrEmpty(eventId))
        {
            gtLogger.LogError("GvgNetworkLayer", "GvgNetworkLayer.QueueGroup - eventId was null or empty");
            return;
        }

        if (string.IsNullOrEmpty(groupId))
        {
            gtLogger.LogError("GvgNetworkLayer", "GvgNetworkLayer.QueueGroup - groupId was null or empty");
            return;
        }

        gtRequest request = gtRequest.GetRequestGameObject("QueueGroupRequest");
        string query = "/gvg_event_queue_group";
        // Serialized as a JSON object body, e.g. {"event_id":"e1","group_id":"g7"}.
        Dictionary<string, object> reqDataDict = new Dictionary<string, object>();
        reqDataDict["event_id"] = eventId;
        reqDataDict["group_id"] = groupId;
        string jsonReqData = string.Empty;
        try
        {
            jsonReqData = MiniJSON.Json.Serialize(reqDataDict);
        }
        catch (Exception e)
        {
            gtLogger.LogError("GvgNetworkLayer", String.Format("GvgNetworkLayer.QueueGroup - data was not parsed - {0}", e.Message));
            return;
        }

        request.Init();
        request.SetEndpoint(query);
        request.BodyData = jsonReqData;
        request.Method = gtRequest.RequestMethod.Post;
        // The same completion handler as GetGroupStatus, so both requests drive OnGroupQueued,
        // OnGroupMatched and IsFinalWave.
        request.CallOnComplete += HandleOnGroupDataResponse;
        // Carries the callback to the handler, which casts it back from the response's UserData.
        request.UserData = responseCallback;
        request.Send(SaltQueueGroup);
    }

    /// <summary>
    /// GET variant: the ids go in the path, e.g. eventId "e1" and groupId "g7" give
    /// "/gvg_event_group_status/e1/g7". As in QueueGroup, invalid ids mean no request and no
    /// callback.
    /// </summary>
    public void GetGroupStatus(string eventId, string groupId, Action<GvgServerErrorCode> responseCallback = null)
    {
        if (string.IsNullOrEmpty(eventId))
        {
            gtLogger.LogError("GvgNetworkLayer", "GvgNetworkLayer.GetGroupStatus - eventId was null or empty");
            return;
        }

        if (string.IsNullOrEmpty(groupId))
        {
            gtLogger.LogError("GvgNetworkLayer", "GvgNetworkLayer.GetGroupStatus - groupId was null or empty");
            return;
        }

        gtRequest request = gtRequest.GetRequestGameObject("GetGroupStatusRequest");
        string query = string.Format("/gvg_event_group_status/{0}/{1}", eventId, groupId);
        request.Init();
        request.SetEndpoint(query);
        request.Method = gtRequest.RequestMethod.Get;
        request.CallOnComplete += HandleOnGroupDataResponse;
        request.UserData = responseCallback;
        request.Send(SaltGetGroupStatus);
    }

    /// <summary>
    /// Fetches the match standings for the group's match and routes the response through the
    /// leaderboard handler, which replaces LeaderboardData.
    /// </summary>
    public void GetMatchLeaderboard(string eventId, string groupId, Action<GvgServerErrorCode> responseCallback = null)
    {
        if (string.IsNullOrEmpty(eventId))
        {
            gtLogger.LogError("GvgNetworkLayer", "GvgNetworkLayer.GetLeaderboard - eventId was null or empty");
            return;
        }

        if (string.IsNullOrEmpty(groupId))
        {
            gtLogger.LogError("GvgNetworkLayer", "GvgNetworkLayer.GetLeaderboard - groupId was null or empty");
            return;
        }

        gtRequest request = gtRequest.GetRequestGameObject("GetMatchLeaderboardRequest");
        string query = string.Format("/gvg_event_match_leaderboard/{0}/{1}", eventId, groupId);
        request.Init();
        request.SetEndpoint(query);
        request.Method = gtRequest.RequestMethod.Get;
        request.CallOnComplete += HandleOnMatchLeaderboardDataResponse;
        request.UserData = responseCallback;
        request.Send(SaltGetMatchLeaderboard);
    }

    public void HandleServerError(GvgServerErrorCode serverError)
    {
    }

    /// <summary>
    /// Status 200 wins outright: it returns SUCCESS even if an Error object is present. Otherwise
    /// the Error's numeric code is matched, e.g. 15013 gives MATCHMAKING_OVER and 15099 falls
    /// through to UNKNOWN.
    /// </summary>
    private GvgServerErrorCode GetServerErrorCode(gtResponse response)
    {
        GvgServerErrorCode errorCode = GvgServerErrorCode.UNKNOWN;

        if (response == null)
        {
            gtLogger.LogError("GvgNetworkLayer", "GvgNetworkLayer.GetServerErrorCode - response was null");
            return errorCode;
        }

        if (response.StatusCode == 200)
        {
            return GvgServerErrorCode.SUCCESS;
        }

        if (response.Error != null)
        {
            switch (response.Error.ErrorCode)
            {
                case 15000: errorCode = GvgServerErrorCode.INTERNAL_GVG_EXCEPTION; break;
                case 15001: errorCode = GvgServerErrorCode.INVALID_GVG_MATCH; break;
                case 15002: errorCode = GvgServerErrorCode.GROUP_NOT_IN_GVG_MATCH; break;
                case 15003: errorCode = GvgServerErrorCode.NOT_ENOUGH_ACTIVE_MEMBERS; break;
                case 15004: errorCode = GvgServerErrorCode.EVENT_ID_NOT_UNIQUE; break;
                case 15005: errorCode = GvgServerErrorCode.INVALID_EVENT_START; break;
                case 15006: errorCode = GvgServerErrorCode.INVALID_EVENT_END; break;
                case 15007: errorCode = GvgServerErrorCode.EVENT_NOT_FOUND; break;
                case 15008: errorCode = GvgServerErrorCode.EVENT_NOT_STARTED; break;
                case 15009: errorCode = GvgServerErrorCode.EVENT_EXPIRED; break;
                case 15010: errorCode = GvgServerErrorCode.GROUP_ALREADY_QUEUED_MATCHED; break;
                case 15011: errorCode = GvgServerErrorCode.GVG_MATCH_NOT_FOUND; break;
                case 15012: errorCode = GvgServerErrorCode.GROUP_ALREADY_MATCHED; break;
                case 15013: errorCode = GvgServerErrorCode.MATCHMAKING_OVER; break;
                case 15014: errorCode = GvgServerErrorCode.GROUP_NOT_IN_EVENT; break;
            }
        }

        return errorCode;
    }

    /// <summary>
    /// Only SUCCESS parses the body; MATCHMAKING_OVER just flags the final wave, and every other
    /// code goes straight to the callback.
    /// </summary>
    private void HandleOnGroupDataResponse(gtResponse response)
    {
        if (response == null)
        {
            gtLogger.LogError("GvgNetworkLayer", "GvgNetworkLayer.HandleOnGroupDataResponse - response was null");
            return;
        }

        GvgServerErrorCode errorCode = GetServerErrorCode(response);

        switch (errorCode)
        {
            case GvgServerErrorCode.SUCCESS:
            {
                Dictionary<string, object> resultDict = GetResultDictionary(response.ResponseString);
                ParseGroupDataResponse(resultDict);
                // Cleared after parsing, so OnGroupQueued and OnGroupMatched subscribers still see
                // the old IsFinalWave value.
                IsFinalWave = false;
            }
            break;
            
            case GvgServerErrorCode.MATCHMAKING_OVER:
            {
                IsFinalWave = true;
            }
            break;
        }

        // Runs for every non-null response, success or failure, so callers always learn the mapped
        // code.
        if (response.UserData != null)
        {
            // cast the user data back into the supplied action and call it
            Action<GvgServerErrorCode> serverAction = response.UserData as Action<GvgServerErrorCode>;
            if (serverAction != null)
            {
                serverAction(errorCode);
            }
        }
    }

    /// <summary>
    /// Dispatches on the "status" string. A missing or empty status, or an unlisted value, raises
    /// no event.
    /// </summary>
    private void ParseGroupDataResponse(Dictionary<string, object> resultDict)
    {
        if (resultDict == null)
        {
            gtLogger.LogError("GvgNetworkLayer", "GvgNetworkLayer.ParseGroupDataResponse - resultDict was null");
            return;
        }

        if (!resultDict.ContainsKey("status"))
        {
            gtLogger.LogError("GvgNetworkLayer", "GvgNetworkLayer.ParseGroupDataResponse - resultDict did not contain status");
            return;
        }

        string status = Convert.ToString(resultDict["status"]);
        if (string.IsNullOrEmpty(status))
        {
            gtLogger.LogError("GvgNetworkLayer", "GvgNetworkLayer.ParseGroupDataResponse - status was null or empty");
            return;
        }

        switch (status)
        {
            case "queued":
            {
                // With no subscriber the time field isn't even checked, so a missing
                // time_till_matchmaking is logged only when someone is listening.
                if (OnGroupQueued != null)
                {
                    if (resultDict.ContainsKey("time_till_matchmaking"))
                    {
                        try
                        {
                            // Conversion throws for non-numeric or out-of-range values, such as a
                            // negative number; the catch reports it and skips raising the event.
                            System.UInt32 timeTillMatchMaking = Convert.ToUInt32(resultDict["time_till_matchmaking"]);
                            OnGroupQueued(timeTillMatchMaking);
                        }
                        catch (Exception e)
                        {
                            gtCrittercism.LogHandledException(e); 
                        }
                    }
                    else
	                {
                        gtLogger.LogError("GvgNetworkLayer", "GvgNetworkLayer.ParseGroupDataResponse - resultDict did not contain time_till_matchmaking");
	                }
                }
            }
            break;

            case "matched":
            {
                if (OnGroupMatched != null)
                {
                    OnGroupMatched();
                }
            }
            break;

            case "event_complete":
            {
                
            }
            break;
        }
    }

    /// <summary>
    /// Parses and publishes the leaderboard first. If the active promo is a Gvg event, it then
    /// compares each group's Points with PreviousPoints and syncs PreviousPoints afterwards, so
    /// subscribers to OnLeaderboardResponse run before that sync.
    /// </summary>
    private void HandleOnMatchLeaderboardDataResponse(gtResponse response)
    {
        if (response == null)
        {
            gtLogger.LogError("GvgNetworkLayer", "GvgNetworkLayer.HandleOnMatchLeaderboardDataResponse - response was null");
            return;
        }

        GvgServerErrorCode errorCode = GetServerErrorCode(response);

        if (errorCode ==  GvgServerErrorCode.SUCCESS)
        {
            Dictionary<string, object> resultDict = GetResultDictionary(response.ResponseString);
            ParseMatchLeaderboardDataResponse(resultDict);

            Promo gvgPromo = GameManager.Instance.GetGtComponent<PromoManager>().GetActiveEventPromo();

            if (gvgPromo != null && gvgPromo.PromoEventType == PromoEventTypes.Gvg)
            {
                bool hasGroupPointsUpdate = false;

                // Enumerates a copy because writing back into LeaderboardData.MatchedGroups during
                // enumeration would invalidate the enumerator.
                Dictionary<string, MatchedGroup> copiedMatchedGroups = new Dictionary<string, MatchedGroup>(LeaderboardData.MatchedGroups);
                foreach (KeyValuePair<string, MatchedGroup> pair in copiedMatchedGroups)
                {
                    if (!hasGroupPointsUpdate)
                    {
                        // Any rising group triggers the pop-in, but the text shows the joined
                        // group's placement and points. On a first response every group starts
                        // with PreviousPoints 0, so any positive score triggers it.
                        if (pair.Value.Points > pair.Value.PreviousPoints)
                        {
                            GameObject eventPopInObject =  GameManager.Instance.GetGtComponent<NotificationTray>().QueueItem("EventProgress");
                            EventPopIn eventPopIn = eventPopInObject.GetComponent<EventPopIn>();

                            if (eventPopIn != null)
                            {
                                string points = string.Format("{0} - {1} points", GetPlacementString(), GetGroupPoints());
                                eventPopIn.Init("Current Event Progress", points, gvgPromo.EventCurrencyIcon);
                                // Set only once a pop-in is initialized, so at most one appears
                                // per response. If EventPopIn is missing, the next rising group
                                // tries again.
                                hasGroupPointsUpdate = true;
                            }
                        }
                    } 

                    // Read, change and write back, because indexing yields a struct copy. E.g.
                    // previous 40 and current 55 become previous 55, so an unchanged next response
                    // won't trigger a pop-in.
                    MatchedGroup pool = LeaderboardData.MatchedGroups[pair.Key];
                    pool.PreviousPoints = pair.Value.Points;
                    LeaderboardData.MatchedGroups[pair.Key] = pool;
                }
            }
        }

        if (response.UserData != null)
        {
            // cast the user data back into the supplied action and call it
            Action<GvgServerErrorCode> serverAction = response.UserData as Action<GvgServerErrorCode>;
            if (serverAction != null)
            {
                serverAction(errorCode);
            }
        }
    }

    /// <summary>
    /// Builds a fresh leaderboard, so groups absent from this response are dropped. Malformed group
    /// entries are logged and skipped, not fatal.
    /// </summary>
    private void ParseMatchLeaderboardDataResponse(Dictionary<string, object> resultDict)
    {
        if (resultDict == null)
        {
            gtLogger.LogError("GvgNetworkLayer", "GvgNetworkLayer.ParseMatchLeaderboardDataResponse - resultDict was null");
            return;
        }

        Dictionary<string, MatchedGroup> matchedGroups = new Dictionary<string, MatchedGroup>();
        if (resultDict.ContainsKey("group_points"))
        {
            Dictionary<string, object> groupPointsData = resultDict["group_points"] as Dictionary<string, object>;
            if (groupPointsData != null)
            {
                foreach (KeyValuePair<string, object> pair in groupPointsData)
                {
                    Dictionary<string, object> valueData = pair.Value as Dictionary<string, object>;

                    if (valueData == null)
                    {
                        gtLogger.LogError("GvgNetworkLayer", String.Format("GvgNetworkLayer.ParseMatchLeaderboardDataResponse - valueData was null for group {0}", pair.Key));
                        continue;
                    }

                    if (!valueData.ContainsKey("name"))
                    {
                        gtLogger.LogError("GvgNetworkLayer", String.Format("GvgNetworkLayer.ParseMatchLeaderboardDataResponse - name was not found for group {0}", pair.Key));
                        continue;
                    }

                    if (!valueData.ContainsKey("points"))
                    {
                        gtLogger.LogError("GvgNetworkLayer", String.Format("GvgNetworkLayer.ParseMatchLeaderboardDataResponse - points was not found for group {0}", pair.Key));
                        continue;
                    }

                    // preserve previous points if group was already added
                    if (LeaderboardData.MatchedGroups != null)
                    {
                        if (LeaderboardData.MatchedGroups.ContainsKey(pair.Key))
                        {
                            MatchedGroup tmp = LeaderboardData.MatchedGroups[pair.Key];
                            // A known group keeps its stored name and PreviousPoints and takes
                            // only the new points, which the handler needs to detect a rise.
                            MatchedGroup newMatchedGroup = new MatchedGroup(tmp.Name,
                                                                        Convert.ToInt32(valueData["points"]),
                                                                        tmp.PreviousPoints);
                            matchedGroups.Add(pair.Key, newMatchedGroup);
                            continue;
                        }
                    }

                    MatchedGroup matchedGroup = new MatchedGroup(Convert.ToString(valueData["name"]),
                                                                    Convert.ToInt32(valueData["points"]),
                                                                    0);
                    matchedGroups.Add(pair.Key, matchedGroup);
                }
            }
            else
	        {
                gtLogger.LogError("GvgNetworkLayer", "GvgNetworkLayer.ParseMatchLeaderboardDataResponse - failed to convert groupPointsData");
	        }
        }
        else
	    {
            gtLogger.LogError("GvgNetworkLayer", "GvgNetworkLayer.ParseMatchLeaderboardDataResponse - resultDict did not contain group_points");
	    }

        Dictionary<string, int> krewPoints = new Dictionary<string, int>();
        if (resultDict.ContainsKey("player_points"))
        {
            Dictionary<string, object> krewPointsData = resultDict["player_points"] as Dictionary<string, object>;
            if (krewPointsData != null)
            {
                foreach (KeyValuePair<string, object> pair in krewPointsData)
                {
                    krewPoints.Add(pair.Key, Convert.ToInt32(pair.Value));  
                }
            }
            else
            {
                gtLogger.LogError("GvgNetworkLayer", "GvgNetworkLayer.ParseMatchLeaderboardDataResponse - failed to convert krewPointsData");
            }
        }
        else
        {
            gtLogger.LogError("GvgNetworkLayer", "GvgNetworkLayer.ParseMatchLeaderboardDataResponse - resultDict did not contain player_points");
        }

        // Placement is the 1-based position of the joined group in the dictionary's enumeration
        // order. E.g. with A, B, C enumerated and B joined it is 2; if the joined group isn't
        // listed it ends at count plus one, and with no joined group it stays 1.
        int placement = 1;
        GroupManager groupMan = GameManager.Instance.GetGtComponent<GroupManager>();
        if (groupMan.JoinedGroup != null)
        {
            foreach (KeyValuePair<string, MatchedGroup> pair in matchedGroups)
            {
                if (pair.Key == groupMan.JoinedGroup.Id)
                {
                    break;
                }

                placement++;
            }
        }
        else
        {
            gtLogger.LogError("GvgNetworkLayer", "GvgNetworkLayer.ParseMatchLeaderboardDataResponse - GroupManager.JoinedGroup was null");
        }

        // Replaced as a whole, so readers holding the earlier struct keep the old dictionaries.
        LeaderboardData = new GvgLeaderboardData(matchedGroups, krewPoints, placement);
        if (OnLeaderboardResponse != null)
        {
            OnLeaderboardResponse(LeaderboardData);
        }

    }

    /// <summary>
    /// Never returns null: a parse failure, a missing "result" or a non-object "result" all yield
    /// an empty dictionary. Callers then log missing keys rather than a null result.
    /// </summary>
    private Dictionary<string, object> GetResultDictionary(string responseString)
    {
        Dictionary<string, object> returnVal = new Dictionary<string, object>();

        Dictionary<string, object> responseDictionary = MiniJSON.Json.Deserialize(responseString) as Dictionary<string, object>;
        if (responseDictionary == null)
        {
            gtLogger.LogError("GvgNetworkLayer", "GvgNetworkLayer.GetResultDictionary - Failed to parse json: {0}", new object[]{ responseString });
        }
        else
        {
            string resultKey = "result";
            if (responseDictionary.ContainsKey(resultKey) && responseDictionary[resultKey] is Dictionary<string, object>)
            {
                returnVal = responseDictionary[resultKey] as Dictionary<string, object>;
            }
        }

        return returnVal;
    }
}
