/*
 * Fetches and uploads selfie images and sends player reports, passing results back through
 * callbacks given to the constructor. A selfie fetch first reads the local temp cache. If the file
 * is missing or unreadable, it asks the server for a download URL, downloads from that URL, saves
 * the bytes and hands them to the get callback. Uploads post raw bytes and pass the returned image
 * id to the post callback. Reports post JSON and, on status 200, mark the friend as reported in
 * the chat manager. Each request is its own request object whose completion handler captures the
 * arguments of that call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using pellaNo.Web;
using MiniJSON;
using UnityEngine;

public class ChatNetworkLayer
{
	public delegate void SelfieGetResponseDelegate(string friendId, string selfieId, byte[] imageData, SelfieTextureDelegate selfieTexCb);

	public delegate void SelfiePostResponseDelegate(string imageId);

	public delegate void SelfieTextureDelegate(Texture2D selfieTex);

	private const string SaltPost = "SALT_POST_PLACEHOLDER";

	private const string SaltGet = "SALT_GET_PLACEHOLDER";

	private const string SaltReport = "SALT_REPORT_PLACEHOLDER";

	private ChatManager chatManager;

	private Player player;

	private SelfieEngine selfieEngine;

	private const string resultKey = "result";

	private const string imageIdKey = "image_id";

	/// <summary>
	/// No-op defaults; the constructor replaces both with its arguments.
	/// </summary>
	private ChatNetworkLayer.SelfiePostResponseDelegate onSelfiePostResponse = (string imageId) => { };

	private ChatNetworkLayer.SelfieGetResponseDelegate onSelfieGetResponse = delegate(string friendId, string selfieId, byte[] imageData, ChatNetworkLayer.SelfieTextureDelegate selfieTexCb)
	{
	};

	public ChatNetworkLayer(ChatManager chatManager, Player player, ChatNetworkLayer.SelfiePostResponseDelegate onSelfiePostResponse, ChatNetworkLayer.SelfieGetResponseDelegate onSelfieGetResponse)
	{
		this.chatManager = chatManager;
		this.player = player;
		this.onSelfiePostResponse = onSelfiePostResponse;
		this.onSelfieGetResponse = onSelfieGetResponse;
		// Used only on the server download path, to write the fetched bytes to a file before they
		// are handed on.
		selfieEngine = GameManager.Instance.GetGtComponent<SelfieEngine>();
	}

	/// <summary>
	/// Serves a selfie from the temp cache when the file exists, otherwise falls back to the
	/// server. On every successful path the bytes reach the caller through onSelfieGetResponse,
	/// which also receives selfieTexCallback to pass along.
	/// </summary>
	public void GetSelfiePost(string friendId, string selfieId, ChatNetworkLayer.SelfieTextureDelegate selfieTexCallback)
	{
		string path = SelfieCache.GetTempSelfieCachePath() + SelfieEngine.GetSelfieFilename(selfieId);
		if (File.Exists(path))
		{
			byte[] array = File.ReadAllBytes(path);
			if (array != null)
			{
				onSelfieGetResponse(friendId, selfieId, array, selfieTexCallback);
			}
			else
			{
				string text = string.Format("Image data could not be loaded from path: {0}", path);
				gtLogger.LogError("ChatNetwork", text);
				CrittercismIOS.LogHandledException(new Exception(text));
				// The unreadable file is removed before falling back to the server fetch.
				File.Delete(path);
				GetSelfiePostFromServer(friendId, selfieId, selfieTexCallback);
			}
		}
		else
		{
			string text2 = string.Format("Image file could not be found at path: {0}", path);
			gtLogger.LogWarning("ChatNetwork", text2);
			CrittercismIOS.LeaveBreadcrumb(text2);
			GetSelfiePostFromServer(friendId, selfieId, selfieTexCallback);
		}
	}

	/// <summary>
	/// First of two requests: the /image_noredirect endpoint answers with the URL to download from,
	/// which onSelfieRedirectGetResponse then requests.
	/// </summary>
	private void GetSelfiePostFromServer(string friendId, string selfieId, ChatNetworkLayer.SelfieTextureDelegate selfieTexCallback)
	{
		gtRequest requestGameObject = gtRequest.GetRequestGameObject("GetSelfieRequest");
		string endpoint = string.Format("/image_noredirect/{0}/{1}", friendId, selfieId);
		requestGameObject.Init(-1f, true, true);
		requestGameObject.SetEndpoint(endpoint, false);
		requestGameObject.Method = gtRequest.RequestMethod.Get;
		requestGameObject.CallOnComplete = delegate(gtResponse response)
		{
			onSelfieRedirectGetResponse(friendId, selfieId, response, selfieTexCallback);
		};
		requestGameObject.Send(SaltGet);
	}

	/// <summary>
	/// Second step of a server fetch: on status 200 the response body is used as a URL for a plain
	/// GET. When that also returns 200, the bytes are saved to file first and then passed to
	/// onSelfieGetResponse. A non-200 status at either step is only logged, so onSelfieGetResponse
	/// is not called and selfieTexCb never fires.
	/// </summary>
	public void onSelfieRedirectGetResponse(string friendId, string selfieId, gtResponse response, ChatNetworkLayer.SelfieTextureDelegate selfieTexCb)
	{
		if (response.StatusCode == 200)
		{
			gtRequest gtRequest = null;
			gtRequest = gtRequest.GetRequestGameObject("GetSelfieRequest");
			gtRequest.Init(-1f, true, true);
			gtRequest.SetUrl(response.ResponseString, false);
			gtRequest.Method = gtRequest.RequestMethod.Get;
			gtRequest.CallOnComplete += delegate(gtResponse responseRedirect)
			{
				if (responseRedirect.StatusCode != 200)
				{
					gtLogger.LogError("selfie cache", "Selfie download did not work. Error code is --> " + responseRedirect.StatusCode);
					return;
				}
				string text;
				// Writes the bytes before the callback runs; the out text is not used here.
				selfieEngine.SaveSelfieToFile(responseRedirect.ResponseBytes, selfieId, out text, false);
				onSelfieGetResponse(friendId, selfieId, responseRedirect.ResponseBytes, selfieTexCb);
			};
			gtRequest.Send(SaltGet);
		}
		else
		{
			gtLogger.LogError("selfie cache", "Selfie noredirect did not work. Error code is --> " + response.StatusCode);
			gtLogger.Log("SelfieDebug", "response status code is not 200");
		}
	}

	/// <summary>
	/// Uploads the raw bytes as a binary POST to /image/{playerId}?id={guid}; the reply is parsed
	/// in OnSelfiePostComplete.
	/// </summary>
	public void MakeSelfiePost(byte[] imageData, string guid)
	{
		gtRequest requestGameObject = gtRequest.GetRequestGameObject("PostSelfieRequest");
		string endpoint = string.Format("/image/{0}?id={1}", player.PlayerId, guid);
		requestGameObject.Init(-1f, true, true);
		requestGameObject.SetEndpoint(endpoint, false);
		requestGameObject.Method = gtRequest.RequestMethod.Post;
		requestGameObject.ByteData = imageData;
		requestGameObject.CallOnComplete = delegate(gtResponse response)
		{
			OnSelfiePostComplete(response, imageData);
		};
		requestGameObject.SendBinaryFile(SaltPost);
	}

	/// <summary>
	/// Posts a JSON body naming the reported friend and the reason to /report_user/{playerId}. For
	/// example, friendId "f1" and text "spam" give {"reported_player":"f1","reason":"spam"}.
	/// </summary>
	public void ReportPlayer(string friendId, string messageText)
	{
		gtRequest requestGameObject = gtRequest.GetRequestGameObject("PostSelfieRequest");
		string endpoint = string.Format("/report_user/{0}", player.PlayerId);
		Dictionary<string, string> value = new Dictionary<string, string>
		{
			{
				"reported_player",
				friendId
			},
			{
				"reason",
				messageText
			}
		};
		string jsonString = Json.Serialize(value, false);
		requestGameObject.Init(-1f, true, true);
		requestGameObject.SetEndpoint(endpoint, false);
		requestGameObject.Method = gtRequest.RequestMethod.Post;
		requestGameObject.BodyData = jsonString;
		requestGameObject.CallOnComplete = delegate(gtResponse response)
		{
			OnReportPlayerComplete(response, friendId);
		};
		requestGameObject.Send(SaltReport);
	}

	/// <summary>
	/// Only status 200 marks the friend as reported in ChatManager; any other status is logged as a
	/// handled exception with its code and status text.
	/// </summary>
	private void OnReportPlayerComplete(gtResponse response, string friendId)
	{
		if (response.StatusCode == 200)
		{
			chatManager.MarkPlayerReported(friendId);
		}
		else
		{
			gtCrittercism.LogHandledException(string.Format("Report player failed {0} {1}", response.StatusCode, response.GetStatusString()));
		}
	}

	/// <summary>
	/// Looks for a body shaped like {"result":{"image_id":"..."}} and fires the post callback only
	/// when that nested id is a non-empty string. The status code is not checked; an empty body or
	/// any other shape ends without a callback.
	/// </summary>
	private void OnSelfiePostComplete(gtResponse response, byte[] imageData)
	{
		if (!string.IsNullOrEmpty(response.ResponseString))
		{
			Dictionary<string, object> dictionary = Json.Deserialize(response.ResponseString) as Dictionary<string, object>;
			if (dictionary != null && dictionary.ContainsKey("result") && dictionary["result"] is Dictionary<string, object>)
			{
				Dictionary<string, object> dictionary2 = dictionary["result"] as Dictionary<string, object>;
				if (dictionary2 != null && dictionary2.ContainsKey("image_id") && dictionary2["image_id"] is string)
				{
					string text = dictionary2["image_id"] as string;
					if (!string.IsNullOrEmpty(text))
					{
						onSelfiePostResponse(text);
					}
				}
			}
		}
	}
}
