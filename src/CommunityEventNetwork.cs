/*
 * Sends the two community event requests and turns their JSON replies into a progress count and a
 * goal array for a ServerResponseDelegate. GetCommunityProgress reads an event's total with a GET,
 * and IncrementCommunityProgress posts the player's contribution. Each kind of request stores its
 * callback in a field, so a reply goes to the callback of that kind that was stored last. A status
 * other than 200, unparsable JSON, or a missing count or goals ends without a callback.
 */
using pellaNo;
using pellaNo.Web;
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;

public class CommunityEventNetwork
{
	private CommunityEventManager.ServerResponseDelegate communityProgressCallback;

	private CommunityEventManager.ServerResponseDelegate playerProgressCallback;

	/// <summary>
	/// Stores the callback before sending so GCPCallback can read it when the reply arrives; a Send
	/// error is only logged.
	/// </summary>
	public void GetCommunityProgress(string eventId, CommunityEventManager.ServerResponseDelegate callback)
	{
		this.communityProgressCallback = callback;
		gtRequest requestGameObject = gtRequest.GetRequestGameObject("community_event_community");
		requestGameObject.Init(-1f, true, true);
		requestGameObject.SetEndpoint(string.Format("/green_lantern/{0}", eventId), false);
		requestGameObject.Method = gtRequest.RequestMethod.Get;
		requestGameObject.CallOnComplete += new gtRequest.CompletionCallback(this.GCPCallback);
		gtRequest.ErrorType error = requestGameObject.Send("SALT_COMMUNITY_GET_PLACEHOLDER");
		if (error != gtRequest.ErrorType.NoError)
		{
			gtLogger.LogError("CommunityEventNetwork", "GetCommunityProgress failed");
		}
	}

	/// <summary>
	/// Builds a body holding a one-element event array. For example, event "e1" with 25 droplets
	/// gives {"event":[{"name":"e1","val":25}]}.
	/// </summary>
	public void IncrementCommunityProgress(string eventId, int playerProgress, CommunityEventManager.ServerResponseDelegate callback)
	{
		this.playerProgressCallback = callback;
		Dictionary<string, object> body = new Dictionary<string, object>();
		Dictionary<string, object> eventEntry = new Dictionary<string, object>();
		eventEntry.Add("name", eventId);
		eventEntry.Add("val", playerProgress);
		object[] events = new object[]
		{
			eventEntry
		};
		body.Add("event", events);
		string json = Json.Serialize(body, false);
		// When serialization yields an empty string, nothing is sent and the stored callback is
		// not called.
		if (!string.IsNullOrEmpty(json))
		{
			gtRequest requestGameObject = gtRequest.GetRequestGameObject("community_event_player");
			requestGameObject.Init(-1f, true, true);
			requestGameObject.SetEndpoint("/green_lanternv2", false);
			requestGameObject.Method = gtRequest.RequestMethod.Post;
			requestGameObject.BodyData = json;
			requestGameObject.CallOnComplete += new gtRequest.CompletionCallback(this.ICPCallback);
			gtRequest.ErrorType error = requestGameObject.Send("SALT_COMMUNITY_POST_PLACEHOLDER");
			if (error != gtRequest.ErrorType.NoError)
			{
				gtLogger.LogError("CommunityEventNetwork", "IncrementCommunityProgress failed");
			}
		}
	}

	private void GCPCallback(gtResponse response)
	{
		if (response.StatusCode != 200)
		{
			gtLogger.LogError("CommunityEventNetwork", string.Format("GetCommunityProgress failed with status code {0}:{1}", response.StatusCode, response.GetStatusString()));
			return;
		}
		if (this.communityProgressCallback != null)
		{
			this.ParseResponseJson(response.ResponseString, this.communityProgressCallback);
		}
	}

	private void ICPCallback(gtResponse response)
	{
		if (response.StatusCode != 200)
		{
			gtLogger.LogError("CommunityEventNetwork", string.Format("IncrementCommunityProgress failed with status code {0}:{1}", response.StatusCode, response.GetStatusString()));
			return;
		}
		if (this.playerProgressCallback != null)
		{
			this.ParseResponseJson(response.ResponseString, this.playerProgressCallback);
		}
	}

	/// <summary>
	/// Expects {"count":n,"goals":[...]} and converts each goal with Convert.ToInt32. For example,
	/// {"count":600,"goals":[100,500,1000]} calls back with 600 and [100,500,1000]. A conversion
	/// failure is logged as a handled exception and no callback is made.
	/// </summary>
	private void ParseResponseJson(string json, CommunityEventManager.ServerResponseDelegate callback)
	{
		Dictionary<string, object> dictionary = Json.Deserialize(json) as Dictionary<string, object>;
		if (dictionary == null)
		{
			gtLogger.LogError("CommunityEventNetwork", "Failed to parse progress json: {0}", new object[]
			{
				json
			});
			return;
		}
		if (dictionary.ContainsKey("count"))
		{
			try
			{
				int progress = Convert.ToInt32(dictionary["count"]);
				if (dictionary.ContainsKey("goals"))
				{
					IEnumerable goalValues = dictionary["goals"] as IEnumerable;
					if (goalValues != null)
					{
						List<int> goals = new List<int>();
						foreach (object goal in goalValues)
						{
							goals.Add(Convert.ToInt32(goal));
						}
						callback(progress, goals.ToArray());
					}
				}
			}
			catch (Exception ex)
			{
				gtCrittercism.LogHandledException(ex);
			}
		}
	}
}
