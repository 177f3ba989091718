/*
 * Asks the server whether an app version is current and reports a VersionStatus through a caller's
 * delegate. Check sends a GET request built from the version string, OnCheckComplete parses the
 * JSON reply, and CheckForPopups maps the status before invoking the delegate. Each handled
 * failure (network disabled, a non-200 code, unparsable JSON, missing keys) reports UpToDate so
 * the caller carries on. Unsupported and OutOfDate are logged as warnings and also reported as
 * UpToDate. HandleClickEvent reads instance fields instead of parameters and answers an alert
 * button through onGameVersionCheck.
 */
using System.Collections.Generic;
using MiniJSON;
using Prime31;
using pellaNo.Manager;
using pellaNo.Web;

namespace pellaNo {
    public class gtGameVersionCheck{
       private gtGameVersionCheck.OnGameVersionCheck onGameVersionCheck;
       private string versionCheckSalt = "VERSION_CHECK_SALT_PLACEHOLDER";

		public enum VersionStatus
		{
			/// <summary>
			/// OnCheckComplete casts the server's integer status straight to this enum, so these
			/// values must match the server's codes; any other integer becomes an unnamed value
			/// that the default case passes through.
			/// </summary>
			NotFound = -2,
			Unsupported = -1,
			OutOfDate = 0,
			UpToDate = 1
		}

		public delegate void OnGameVersionCheck(string currentVersion, VersionStatus status);

		private string updateButtonText				 = "Update"; //this won't be displayed to the user, so it doesn't need to be localized.

		private string currentVersionString = string.Empty;
		private VersionStatus currentStatus = VersionStatus.NotFound;

		public void Check(string versionString, OnGameVersionCheck onCheckComplete)
		{
			// No request is made here: the delegate runs at once with the caller's own version
			// string.
			if (gtGameManager.Instance.disableNetwork)
			{
				onCheckComplete(versionString, VersionStatus.UpToDate);
				return;
			}

						gtRequest request = gtRequest.GetRequestGameObject("GameVersionCheck");
						// For "1.2.3" this gives "/version_check/1.2.3".
						string endpoint = string.Format("/version_check/{0}", versionString);

			request.Init(-1f, true, true);
			request.SetEndpoint(endpoint, false);
			// The lambda captures versionString and onCheckComplete so the later response can
			// still report them.
			request.CallOnComplete += (gtResponse response) => {
				OnCheckComplete(response, versionString, onCheckComplete);
			};
		request.Method = gtRequest.RequestMethod.Get;

			request.Send(versionCheckSalt);
		}

		void OnCheckComplete(gtResponse response, string versionString, OnGameVersionCheck onCheckComplete)
		{
			if (response.StatusCode != 200)
			{
				gtLogger.LogError("web", "Server returned code {0} on game version check!", response.StatusCode);
				onCheckComplete(versionString, VersionStatus.UpToDate);
				return;
			}
			var result = Json.Deserialize(response.ResponseString) as Dictionary<string, object>;

			if (result == null)
			{
				gtLogger.LogError("web", "Failed to parse json from server on game version check!\n", response.ResponseString);
				onCheckComplete(versionString, VersionStatus.UpToDate);
				return;
			}

			if(result.ContainsKey("version") && result.ContainsKey("status"))
			{
				var v = (string)result["version"];
				// ToString then int.Parse accepts a number or numeric text, e.g. 0 or "0" gives
				// OutOfDate; non-numeric text makes int.Parse throw.
				var s = (VersionStatus)(int.Parse(result["status"].ToString()));
				// From here on, the version reported is the server's, not the one that was sent.
				CheckForPopups(v, s, onCheckComplete);
			}
			else
			{
				gtLogger.LogError("web", "Failed to parse json from server on game version check!\n", response.ResponseString);
				onCheckComplete(versionString, VersionStatus.UpToDate);
				return;
			}

		}

		void CheckForPopups(string versionString, VersionStatus status, OnGameVersionCheck onCheckComplete)
		{
			switch (status)
			{
					case VersionStatus.NotFound:
						gtLogger.LogError("debug", "Unknown Version {0}! This probably means the version was not added to the server. Proceeding...",gtApplication.GetAppVersion());
						onCheckComplete(versionString, status);
						break;

					case VersionStatus.Unsupported:
                        gtLogger.LogWarning("debug", "Version {0} is Unsupported but since this is the editor, continue anyway. (Latest version is: {1})",gtApplication.GetAppVersion(),versionString);
                        // Callers see UpToDate, so they proceed as normal.
                        onCheckComplete(versionString, VersionStatus.UpToDate);
						break;

					case VersionStatus.OutOfDate:
                        gtLogger.LogWarning("debug", "Version {0} is OutOfDate but since this is the editor, continue anyway. (Latest version is: {1})",gtApplication.GetAppVersion(),versionString);
                        onCheckComplete(versionString, VersionStatus.UpToDate );
						break;

					case VersionStatus.UpToDate:
					default: //If any other Exceptions, proceed
						onCheckComplete(versionString, status);
						break;

			}
		}

		void HandleClickEvent(string buttonTitle)
		{
			// Unsubscribing first means one alert answer runs this handler only once.
			EtceteraManager.alertButtonClickedEvent -= HandleClickEvent;
			if (onGameVersionCheck != null)
			{
				// Only the button titled updateButtonText opens the store page, after the delegate
				// has been told the stored status.
				if (buttonTitle == updateButtonText)
				{
					onGameVersionCheck(currentVersionString, currentStatus);
					gtGameManager.Instance.OpenAppStorePage();
				}
				else
				{
					onGameVersionCheck(currentVersionString, VersionStatus.UpToDate);
				}
			}
		}
    }
}
