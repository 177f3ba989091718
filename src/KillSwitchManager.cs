/*
 * Answers feature and SDK kill-switch questions by reading integer remote constants, keyed by the
 * string constants declared here, from the network manager's remote constant manager. IsKilled and
 * IsEnabled each treat a different value as the switched state and fall back to different
 * defaults. Both return false whenever the game manager, network manager or remote constant
 * manager is not available. SetKillSwitch writes a switch back through the same remote constant
 * manager.
 */
using pellaNo.Manager;

public static class KillSwitchManager
{
    public const string HEADSHOTS_SAVE = "headshots_save";
    public const string HEADSHOTS_LOAD = "headshots_load";
    public const string SOCIAL_POST_UPLOAD = "social_post_upload";
    public const string FEED = "feed";
    public const string SAVING = "saving";
    public const string GETFRIENDS_RESUME = "get_friends_on_resume";
    public const string HELPSHIFT = "sdk_helpshift";
    public const string UPSIGHT = "sdk_upsight";
    public const string CRITTERCISM = "sdk_crittercism";
    public const string FACEBOOK = "sdk_facebook";
    public const string ADCOLONY = "sdk_adcolony";
    public const string FYBER = "sdk_fyber";
    public const string ADJUST = "sdk_adjust";
    public const string UNITY_ADS = "sdk_unity_ads";
    public const string MOPUB = "sdk_mopub";
    public const string ZENMETOR_ANALYTICS = "sdk_zenmetor_analytics";
    public const string ZENMETOR_GVS = "zenmetor_gvs";
    public const string ZENMETOR_IOS10Popup = "ios10adspopup";
    public const string CIDS = "cids_kill";
    public const string CIDS_FACEBOOK = "cids_facebook";
    public const string DELETE_OLD_SAVES = "delete_old_saves";
    public const string EVENT_HACK = "event_hack";
    public const string NONCE = "nonce_hack";
    public const string URLONREQUEST = "url_request";
    public const string RANDOM_PROJECT_SAFEGUARD = "random_project_safeguard";
    public const string KANDKHEADSHOTS = "kandk_headshots";
    public const string OLD_1970TIME = "bring_old_time_back";
    public const string ALWAYSHOWNPC = "always_show_project_npc";
    public const string KONTAGENT = "sdk_kontagent";
    public const string ANDROID_CHEATER = "android_cheater";
    public const string GACHA = "gacha";
    public const string CLOCK_CHEATING = "clock_cheating";
    public const string CHEATER_POPUP = "cheater_popup";
    public const string REMOVE_DUPE_GOALS = "remove_dupe_goals";
    public const string RANDOMIZE_PROFS = "randomize_profs";
    public const string DISPLAY_FACEBOOK_NAMES = "display_fb_names";
    public const string ASSET_NULL_CHECKS = "asset_null_checks";
    public const string AUTO_SHARE_TEXT = "auto_share_text";
    public const string GROUP_CHEAT_POPUP = "group_cheat_popup";
    public const string KICK_GROUP_CHEATERS = "kick_group_cheaters";
    public const string IGNORE_FAILED_EMOJI = "ignore_failed_emoji";
    public const string GROUP_CHAT_SELFIES = "group_chat_selfies";
    public const string GROUP_CHAT_REACTIONS = "group_chat_reactions";
    public const string GROUP_CHAT_STICKERS = "group_chat_stickers";
    public const string GROUP_RESTART_CHECK = "group_restart_check";
    public const string PROJECT_AUDITION_FIX = "project_audition_fix";
    public const string NEW_COMPRESSION_CODE = "new_compression_code";
    public const string GVG_ERROR_POPUPS = "gvg_error_popups";
    

    //NativeSDK kill switch
    public const string NATIVE_SDK_APPLOVIN = "sdk_applovin";
    public const string NATIVE_SDK_APPLOVIN_LOAD = "sdk_applovin_load";
    public const string NATIVE_SDK_INMOBI = "sdk_inmobi";
    public const string NATIVE_SDK_INMOBI_LOAD = "sdk_inmobi_load";

    /// <summary>
    /// Returns true only when the constant is exactly 1. A missing key reads as the default 0, so
    /// switches that the server does not send count as not killed.
    /// </summary>
    public static bool IsKilled(string s)
    {
        if (GameManager.Instance != null && GameManager.Instance.GetGtComponent<NetworkManager>() != null && GameManager.Instance.GetGtComponent<NetworkManager>().RemoteConstantManager != null)
        {
			// Any stored value other than 1, such as 2 or -1, also gives false.
			return GameManager.Instance.GetGtComponent<NetworkManager>().RemoteConstantManager.Get<int>(s, 0) == 1; 

        }
	
		return false;
    }

    /// <summary>
    /// Returns true only when the constant is exactly 0. The default here is 1, so a missing key
    /// counts as not enabled.
    /// </summary>
    public static bool IsEnabled(string s)
    {
        if (GameManager.Instance != null && GameManager.Instance.GetGtComponent<NetworkManager>() != null && GameManager.Instance.GetGtComponent<NetworkManager>().RemoteConstantManager != null)
        {
            return GameManager.Instance.GetGtComponent<NetworkManager>().RemoteConstantManager.Get<int>(s, 1) == 0;
        }

        // Returns false when the managers are missing, the same as for a missing key.
        return false;
    }

    /// <summary>
    /// Stores 1 for dead and 0 otherwise. A later IsKilled returns dead and IsEnabled returns its
    /// opposite. Unlike the readers, this needs the game manager, network manager and remote
    /// constant manager to exist.
    /// </summary>
    public static void SetKillSwitch(string s, bool dead)
    {
        GameManager.Instance.GetGtComponent<NetworkManager>().RemoteConstantManager.Set(s, dead ? 1 : 0);
    }

    public static bool Native_SDKIsKilled( string sdk )
    {
        return false;
    }

    public static void Native_KillSDK( string sdk, bool dead )
    {
        return;
	}
}
