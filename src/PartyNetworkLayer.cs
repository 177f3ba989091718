/*
 * Sends party requests to the game server and turns the replies into PartyManager.Party objects.
 * Each public method builds an endpoint path from the cached player id and the ids it is given,
 * and attaches a completion handler. Where the caller supplies a callback, it is stored as the
 * request's user data. The request is then sent with its own salt constant. On completion, the
 * HTTP status and the server error number are mapped to PartyServerErrorCode, a successful reply
 * is parsed and handed to the party manager, and then the stored callback receives the code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class PartyNetworkLayer 
{
	/// <summary>
	/// SUCCESS means status 200, values 1 to 8 match server error numbers 14000 to 14007, and
	/// UNKNOWN covers every other failure.
	/// </summary>
	public enum PartyServerErrorCode
	{
		SUCCESS				            = 0,
		PARTY_INTERNAL_EXCEPTION 		= 1,
		PARTY_NOT_FOUND 				= 2,
		PARTY_IS_FULL	 				= 3,
		HOST_ACTION_ONLY				= 4,
		PARTY_HAS_EXPIRED				= 5,
		INVALID_PROGRESS				= 6,
		HOUSE_HAS_PARTY					= 7,
		NOT_A_GUEST						= 8,
		UNKNOWN							= 9,
	}
	
	/// <summary>
	/// Each constant is passed to Send by exactly one request method below.
	/// </summary>
	private const string SaltStartParty		    	= "SALT_START_PARTY_PLACEHOLDER";
	private const string SaltJoinParty		    	= "SALT_JOIN_PARTY_PLACEHOLDER";
	private const string SaltGetFriendParties   	= "SALT_GET_FRIEND_PARTIES_PLACEHOLDER";
	private const string SaltFinishParty		    = "SALT_FINISH_PARTY_PLACEHOLDER";
	private const string SaltIncPartyProgress	    = "SALT_INC_PARTY_PROGRESS_PLACEHOLDER";
	private const string SaltGetPartyProgress	    = "SALT_GET_PARTY_PROGRESS_PLACEHOLDER";

	private PartyManager partyManager;
	/// <summary>
	/// Set once in the constructor and used in the start, finish and increment paths, so a later
	/// change of the player's id is not picked up here.
	/// </summary>
	private string playerId = string.Empty;

    /// <summary>
    /// GameManager.Instance and its Player component must already exist, because the player id is
    /// read here.
    /// </summary>
    public PartyNetworkLayer(PartyManager partyManager) 
	{
		this.partyManager = partyManager;
		playerId = GameManager.Instance.GetGtComponent<Player>().PlayerId;
	}
	
	/// <summary>
	/// homeData.LocationIds needs at least one entry, since only the first one is sent as the
	/// house.
	/// </summary>
	public void StartParty(HomeManager.PlayerHomeData homeData, 
		int duration, List<string> furnitureList, int maxProgress, int hostPoints, int guestPoints, string gvgEventId = "", Action<PartyServerErrorCode> responseCallback = null)
	{
		pellaNo.Web.gtRequest request = pellaNo.Web.gtRequest.GetRequestGameObject("StartPartyRequest");
		
		string endPoint = string.Format("/start_party/{0}", playerId);
		Dictionary<string,object> partyDataDict = new Dictionary<string,object>();
		partyDataDict["house"] =  homeData.LocationIds[0];
		partyDataDict["min_guests"] = homeData.MinGuests;
		partyDataDict["max_guests"] = homeData.MaxGuests;
		partyDataDict["duration"] = duration;
		partyDataDict["furniture_list"] = furnitureList;
		partyDataDict["max_progress"] = maxProgress;
		partyDataDict["host_points"] = hostPoints;
		partyDataDict["guest_points"] = guestPoints;

		// The event id key is added only when a non-empty id is given, so ordinary parties send no
		// such key.
		if(!string.IsNullOrEmpty(gvgEventId))
		{
			partyDataDict["gvg_event_id"] = gvgEventId;
		}

		string jsonStr = string.Empty;
		
		// If serialization throws, the error is logged and jsonStr stays empty. The check below
		// then sends nothing, and responseCallback is never called.
		try
		{
			jsonStr = Json.Serialize(partyDataDict, false);
		} 
		catch (Exception exception)
		{
			gtLogger.LogError(string.Format("PartyNetworkLayer.StartParty - data was not parsed - {0}", exception.Message));
		}

		if (!string.IsNullOrEmpty(jsonStr))
		{
			request.Init(-1, true, true);
			request.SetEndpoint( endPoint, true);
			request.BodyData = jsonStr;
			request.Method = pellaNo.Web.gtRequest.RequestMethod.Post;
			// OnPartyUpdateComplete reads the UserData set on the next line back as the callback,
			// so the two are set together.
			request.CallOnComplete += this.OnPartyUpdateComplete;
			request.UserData = responseCallback;
			request.Send(SaltStartParty);
		}
	}

	/// <summary>
	/// The playerId parameter hides the field, so this path uses the id the caller passes and not
	/// the cached one.
	/// </summary>
	public void JoinParty(string partyId, string playerId, Action<PartyServerErrorCode> responseCallback = null)
	{
		pellaNo.Web.gtRequest request = pellaNo.Web.gtRequest.GetRequestGameObject("JoinParty");

		string endPoint = string.Format("/party_rsvp/{0}/{1}", playerId, partyId);
				
		request.Init(-1, true, true);
		request.SetEndpoint( endPoint, true);
		request.Method = pellaNo.Web.gtRequest.RequestMethod.Post;
		request.UserData = responseCallback;
		request.CallOnComplete += this.OnPartyUpdateComplete;
		request.Send(SaltJoinParty);
	}

	/// <summary>
	/// No UserData is set, so HandleGetPlayerParties finds no callback, and the result reaches only
	/// PartyManager.UpdateFriendParty.
	/// </summary>
	public void GetFriendParties(string friendId)
	{
		pellaNo.Web.gtRequest request = pellaNo.Web.gtRequest.GetRequestGameObject("GetPlayerParties");
		
		string endPoint = string.Format("/party_by_player/{0}", friendId);
		
		request.Init(-1, true, true);
		request.SetEndpoint(endPoint, true);
		request.Method = pellaNo.Web.gtRequest.RequestMethod.Get;
		request.CallOnComplete += this.HandleGetPlayerParties;
		request.Send(SaltGetFriendParties);
	}

	public void FinishParty(string partyId, Action<PartyServerErrorCode> responseCallback = null)
	{
		pellaNo.Web.gtRequest request = pellaNo.Web.gtRequest.GetRequestGameObject("FinishPartyRequest");
		
		string endPoint = string.Format("/finish_party/{0}/{1}", playerId, partyId);
		
		request.Init(-1, true, true);
		request.SetEndpoint( endPoint, false);
		request.Method = pellaNo.Web.gtRequest.RequestMethod.Post;
		request.CallOnComplete += this.OnPartyUpdateComplete;
		request.UserData = responseCallback;
		request.Send(SaltFinishParty);
	}

	public void IncrementPartyProgress(string partyId, int amount, Action<PartyServerErrorCode> responseCallback = null)
	{
		pellaNo.Web.gtRequest request = pellaNo.Web.gtRequest.GetRequestGameObject("IncrementPartyProgress");
		
		// The amount is written into the path. For example, party "p1" with amount 3 gives
		// "/inc_party_prog/<player>/p1/3".
		string endPoint = string.Format("/inc_party_prog/{0}/{1}/{2}", playerId, partyId, amount);
		
		request.Init(-1, true, true);
		request.SetEndpoint( endPoint, true);
		request.Method = pellaNo.Web.gtRequest.RequestMethod.Post;
		request.CallOnComplete += this.OnPartyUpdateComplete;
		request.UserData = responseCallback;
		request.Send(SaltIncPartyProgress);
	}

	public void GetPartyProgress(string partyId)
	{
		pellaNo.Web.gtRequest request = pellaNo.Web.gtRequest.GetRequestGameObject("GetPartyProgress");
		
		// No callback is attached, so this reply only updates the party manager through
		// OnPartyUpdateComplete.
		string endPoint = string.Format("/party/{0}?furniture=true", partyId);
		
		request.Init(-1, true, true);
		request.SetEndpoint(endPoint, true);
		request.Method = pellaNo.Web.gtRequest.RequestMethod.Get;
		request.CallOnComplete += this.OnPartyUpdateComplete;
		request.Send(SaltGetPartyProgress);
	}
	
	/// <summary>
	/// Status 200 counts as success whatever the body holds. For any other status, a server error
	/// 14002 maps to PARTY_IS_FULL, while a missing error or a number outside 14000 to 14007 gives
	/// UNKNOWN.
	/// </summary>
	private PartyServerErrorCode GetServerErrorCode(pellaNo.Web.gtResponse response)
	{
		if (response.StatusCode == 200)
		{
			return PartyServerErrorCode.SUCCESS;
		}
		else
		{
			PartyServerErrorCode errorCode = PartyServerErrorCode.UNKNOWN;
			
			if (response.Error != null)
			{
                switch (response.Error.ErrorCode)
                {
                    case 14000:
                        errorCode = PartyServerErrorCode.PARTY_INTERNAL_EXCEPTION;
                        break;
                    case 14001:
                        errorCode = PartyServerErrorCode.PARTY_NOT_FOUND;
                        break;
                    case 14002:
                        errorCode = PartyServerErrorCode.PARTY_IS_FULL;
                        break;
                    case 14003:
                        errorCode = PartyServerErrorCode.HOST_ACTION_ONLY;
                        break;
                    case 14004:
                        errorCode = PartyServerErrorCode.PARTY_HAS_EXPIRED;
                        break;
                    case 14005:
                        errorCode = PartyServerErrorCode.INVALID_PROGRESS;
                        break;
                    case 14006:
                        errorCode = PartyServerErrorCode.HOUSE_HAS_PARTY;
                        break;
                    case 14007:
                        errorCode = PartyServerErrorCode.NOT_A_GUEST;
                        break;
                    default:
                        break;
                }
			}
			
			return errorCode;
		}
	}

	private void HandleGetPlayerParties(pellaNo.Web.gtResponse response)
	{
		// While the game is loading, the reply is dropped entirely, including any callback.
		if (GameManager.Instance.IsLoading)
		{
			return;
		}

		PartyServerErrorCode errorCode = GetServerErrorCode(response);

		if (errorCode == PartyServerErrorCode.SUCCESS)
		{
			// A body that does not parse to an object is logged, and the result step below is
			// skipped.
			Dictionary<string,object> responseDict = Json.Deserialize(response.ResponseString) as Dictionary<string,object>;

			if (responseDict == null)
			{
				gtLogger.LogError("PartyNetwork", "Failed to parse json: {0}",response.ResponseString);
			}

			const string ResultStr = "result";
			if (responseDict != null && responseDict.ContainsKey(ResultStr))
			{
				// Only the first non-null entry in the result list is parsed and sent to
				// UpdateFriendParty. The loop breaks after it, so any further parties are ignored.
				foreach (Dictionary<string,object> resultDict in responseDict[ResultStr] as IEnumerable)
				{
					if(resultDict != null)
					{
						PartyManager.Party party = ParseServerResponseAsParty(resultDict);
						this.partyManager.UpdateFriendParty(party);
						break;
					}
				}
			}
		}

		// The callback runs after the friend party is updated and receives the error code on
		// failure as well.
		if (response.UserData != null && response.UserData is Action<PartyServerErrorCode>)
		{
			((Action<PartyServerErrorCode>)response.UserData)(errorCode);
		}
	}
	
	private void OnPartyUpdateComplete(pellaNo.Web.gtResponse response)
	{
		// With a null response there is no UserData to read, so the caller's callback is not
		// invoked.
		if (response == null)
		{
			gtCrittercism.LogHandledException("PartyNetworkLayer.OnPartyUpdateComplete - response was null.");
			return;
		}

		gtLogger.Log(response.ResponseString);

		PartyServerErrorCode errorCode = GetServerErrorCode(response);

		if (errorCode == PartyServerErrorCode.SUCCESS)
		{
			// If the body lacks a result object, an empty dictionary comes back, and a Party built
			// from default values is still passed to UpdateParty.
			Dictionary<string, object> resultDict = GetResultDictionary(response.ResponseString);
			// This handler looks up PartyManager through GameManager, while the friend-party
			// handler uses the partyManager field.
			GameManager.Instance.GetGtComponent<PartyManager>().UpdateParty(ParseServerResponseAsParty(resultDict));
		}
		
		// Runs for both success and failure, after the party has been updated on success.
		if (response.UserData != null && response.UserData is Action<PartyServerErrorCode>)
		{
			((Action<PartyServerErrorCode>)response.UserData)(errorCode);
		}
	}

	/// <summary>
	/// Every field starts with a default: empty ids and lists, zero progress and times, and active
	/// set to true. A key that is missing or has the wrong type leaves its default in the Party.
	/// </summary>
	private PartyManager.Party ParseServerResponseAsParty(Dictionary<string, object> resultDict)
	{
		string staticId = string.Empty;
		List<string> attendees = new List<string>();
		string hostId = string.Empty;
		string houseLocationId = string.Empty;
		int progress = 0;
		uint startTimeSeconds = 0;
		uint expirySeconds = 0;
		List<string> furniture = new List<string>();
		
        bool active = true;
        string partyState;

		const string StaticIdStr = "party_id";
		if (resultDict.ContainsKey(StaticIdStr) && resultDict[StaticIdStr] is string)
		{
			staticId = resultDict[StaticIdStr] as string;
		}
		
		const string AttendingIdStr = "attendee_list";
		if (resultDict.ContainsKey(AttendingIdStr) && resultDict[AttendingIdStr] is IEnumerable)
		{
			// Each entry is cast to string while iterating, and the list keeps the server's order.
			foreach(string playerId in resultDict[AttendingIdStr] as IEnumerable)
			{
				attendees.Add(playerId);
			}
		}
		
		const string HostIdStr = "host_id";
		if (resultDict.ContainsKey(HostIdStr) && resultDict[HostIdStr] is string)
		{
			hostId = resultDict[HostIdStr] as string;
		}
		
		const string HouseLocationIdStr = "house";
		if (resultDict.ContainsKey(HouseLocationIdStr) && resultDict[HouseLocationIdStr] is string)
		{
			houseLocationId = resultDict[HouseLocationIdStr] as string;
		}
		
		const string ProgressStr = "progress";
		if (resultDict.ContainsKey(ProgressStr))
		{
			try 
			{
				// Convert accepts the numeric types MiniJSON produces. A fractional value is
				// rounded to the nearest integer, with ties going to the even one, so 2.5 becomes
				// 2 and 3.5 becomes 4. A failure is logged and progress stays 0.
				progress = Convert.ToInt32(resultDict[ProgressStr]);
			} 
			catch (Exception)
			{
				gtCrittercism.LogHandledException(string.Format("PartyNetwork - progress could not be parsed as uint: {0}", resultDict[ProgressStr].ToString()));
			}
		}
		
		const string StartTimeStr = "start_time";
		if (resultDict.ContainsKey(StartTimeStr))
		{
			try 
			{
				// A negative or out-of-range value throws OverflowException, which is caught, so
				// for example -5 leaves startTimeSeconds at 0.
				startTimeSeconds = Convert.ToUInt32(resultDict[StartTimeStr]);
			} 
			catch (Exception)
			{
				gtCrittercism.LogHandledException(string.Format("PartyNetwork - start_time could not be parsed as uint: {0}", resultDict[StartTimeStr].ToString()));
			}
		}
		
		const string ExpiryStr = "expiry";
		if (resultDict.ContainsKey(ExpiryStr))
		{
			try 
			{
				// Parsed the same way as start_time, and a failure leaves 0.
				expirySeconds = Convert.ToUInt32(resultDict[ExpiryStr]);
			} 
			catch (Exception)
			{
				gtCrittercism.LogHandledException(string.Format("PartyNetwork - expiry could not be parsed as uint: {0}", resultDict[ExpiryStr].ToString()));
			}
		}
		
		const string FurnitureStr = "furniture";
		if (resultDict.ContainsKey(FurnitureStr) && resultDict[FurnitureStr] is IEnumerable)
		{
			foreach(string furnitureId in resultDict[FurnitureStr] as IEnumerable)
			{
				// Null or empty furniture ids are dropped, so the list holds only real ids.
				if (!string.IsNullOrEmpty(furnitureId))
				{
					furniture.Add(furnitureId);
				}
			}
		}

        const string StateStr = "state";
        if (resultDict.ContainsKey(StateStr) && resultDict[StateStr] is string)
        {
            partyState = resultDict[StateStr] as string;
            // Only the exact string "active" keeps the party active. For example, "finished" gives
            // false, while a missing or non-string state leaves the default true.
            active = partyState == "active";
        }

        PartyManager.Party party = new PartyManager.Party(staticId, hostId, houseLocationId, startTimeSeconds, expirySeconds, furniture, attendees, active, progress);
		return party;
	}

	/// <summary>
	/// Never returns null. A parse failure or a missing or non-object result gives an empty
	/// dictionary, which ParseServerResponseAsParty turns into a default Party.
	/// </summary>
	private Dictionary<string, object> GetResultDictionary(string responseString)
	{
		Dictionary<string, object> resultDict = new Dictionary<string, object>();

		Dictionary<string,object> responseDict = Json.Deserialize(responseString) as Dictionary<string,object>;
		
		if (responseDict == null)
		{
			gtLogger.LogError("PartyNetwork", "Failed to parse json: {0}",responseString);
		}
		else
		{
			const string ResultStr = "result";
			if (responseDict.ContainsKey(ResultStr) && responseDict[ResultStr] is Dictionary<string, object>)
			{
				resultDict = responseDict[ResultStr] as Dictionary<string, object>;
			}
		}
		
		return resultDict;
	}
}
