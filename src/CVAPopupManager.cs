/*
 * Loads per-currency popup rules and texts from two CSV text assets into dictionaries keyed by
 * currency name, then uses them to decide whether a popup offering more of a currency may be shown
 * and to fill that popup. SetupCVASettings must run before the other methods; those that read the
 * dictionaries return -1 or false, or do nothing, for a currency that was not loaded.
 * CanSeeCVAPopup combines the row's active flag with its balance, level, conversion, session,
 * impression and cooldown rules. SetupCVAPopup picks an in-app product, builds the main button
 * action and restarts the cooldown. The impression, watch and display counters and the cooldown
 * start exist only in memory, on the settings objects.
 */
using System;
using pellaNo;
using pellaNo.Utilities;
using pellaNo.Manager;
using System.Collections.Generic;
using UnityEngine;

public class CVAPopupManager {
	/// <summary>
	/// One row of the settings CSV in column order, plus runtime state (the impression, watch and
	/// display counters and the cooldown start) that parsing leaves at zero.
	/// </summary>
	public class CVAPopupSettings {
		public string currencyName;
		public int platform;
		public int active;
		public int getMoreRedirect;
		public int currencyRemaining;
		public int playerLevel;
		public int playerConverted;
		public int playerSessions;
		public int maxImpressions;
		/// <summary>
		/// Compared with maxImpressions in CanSeeCVAPopup, and changed only through the increment
		/// and reset methods.
		/// </summary>
		public int impresssionCounter;
		/// <summary>
		/// Seconds that must pass after cooldownStartTime before the popup may show again.
		/// </summary>
		public uint cooldown;
		/// <summary>
		/// Unix seconds of the last unforced SetupCVAPopup call. It is zero until then, so the
		/// first check only needs the current time to exceed the cooldown itself.
		/// </summary>
		public uint cooldownStartTime;
		public int watchCounter;
		public int displayCounter;
	}
	
	/// <summary>
	/// One row of the text CSV, whose header and body SetupCVAPopup shows.
	/// </summary>
	public class CVAPopupContent {
		public string currencyName;
		public string header;
		public string body;
		public int factor;
	}
	

	/// <summary>
	/// Both maps use the first CSV column as a case-sensitive key, and SetupCVAPopup needs the key
	/// in each of them.
	/// </summary>
	private Dictionary<string, CVAPopupSettings> cvaSettings;
	private Dictionary<string, CVAPopupContent> cvaContents;

	private static Dictionary<string,int> vg;

	public CVAPopupManager() {
		cvaSettings = new Dictionary<string, CVAPopupSettings>();
		cvaContents = new Dictionary<string, CVAPopupContent>();
	}

	/// <summary>
	/// -1 marks an unknown currency, so callers can tell it apart from a loaded currency whose
	/// count is still 0.
	/// </summary>
	public int GetWatchCounter(string currencyName) {
		if((cvaSettings != null) && cvaSettings.ContainsKey(currencyName)) {
			return cvaSettings[currencyName].watchCounter;
		}

		return -1;
	}

	/// <summary>
	/// An unknown currency is ignored silently rather than added.
	/// </summary>
	public void IncrementWatchCounter(string currencyName) {
		if((cvaSettings != null) && cvaSettings.ContainsKey(currencyName)) {
			cvaSettings[currencyName].watchCounter++;
		}
	}
	
	public int GetDisplayCounter(string currencyName) {
		if((cvaSettings != null) && cvaSettings.ContainsKey(currencyName)) {
			return cvaSettings[currencyName].displayCounter;
		}

		return -1;
	}

	public void IncrementDisplayCounter(string currencyName) {
		if((cvaSettings != null) && cvaSettings.ContainsKey(currencyName)) {
			cvaSettings[currencyName].displayCounter++;
		}
	}

	public void IncrementImpressionCounter(string currencyName) {
		if((cvaSettings != null) && cvaSettings.ContainsKey(currencyName)) {
			cvaSettings[currencyName].impresssionCounter++;
		}
	}

	public void ResetImpressionCounter(string currencyName) {
		if((cvaSettings != null) && cvaSettings.ContainsKey(currencyName)) {
			cvaSettings[currencyName].impresssionCounter = 0;
		}
	}

	/// <summary>
	/// Only fields of the stored objects change, not the dictionary itself, so enumerating it while
	/// resetting does not invalidate the enumerator.
	/// </summary>
	public void ResetImpressionCounters() {
		if((cvaSettings == null) || (cvaSettings.Count == 0)) {
			return;
		}

		foreach(KeyValuePair<string, CVAPopupSettings> pair in cvaSettings) {
			ResetImpressionCounter(pair.Key);
		}
	}

	/// <summary>
	/// Only the exact value 1 enables the redirect; 0, any other number, or a failed parse (stored
	/// as 0) gives false.
	/// </summary>
	public bool ShouldRedirect(string currencyName) {
		if((cvaSettings != null) && cvaSettings.ContainsKey(currencyName)) {
			return cvaSettings[currencyName].getMoreRedirect == 1;
		}

		return false;
	}
	
	/// <summary>
	/// Needs platform 0 or 2 and active equal to 1 together; an unknown currency stays false.
	/// </summary>
	public bool IsActiveForCurrency(string currencyName) {
		bool canSee = false;
		if((cvaSettings != null) && cvaSettings.ContainsKey(currencyName)) {
			canSee = ((cvaSettings[currencyName].platform == 2) || (cvaSettings[currencyName].platform == 0));
			canSee = canSee && (cvaSettings[currencyName].active == 1);
		}
		return canSee;
	}

	/// <summary>
	/// Parses the settings asset, then the text asset, reading each row by walking mapCounter
	/// across its columns and resetting it to 0 for the next row. A failed TryParse only logs a
	/// warning and leaves the field at 0. Dictionary.Add throws on a repeated currency name, so a
	/// duplicate row, or a second call with the same data, stops loading at that row.
	/// </summary>
	public void SetupCVASettings(TextAsset cvaPopupSettingsTextAsset, TextAsset cvaTextTextAsset) {
		

		if (cvaPopupSettingsTextAsset == null)
		{
			gtLogger.LogError("CVA", "cvaPopupSettings csv is missing");
			return;
		}

		List<List<string>> csvDataIn = gtCSV.GetCSVDataFromTextAsset(cvaPopupSettingsTextAsset);
		if (csvDataIn != null)
		{
			int dataIter = 0; // for data entries
			int mapCounter = 0; // for 1 map entry
			while (dataIter < csvDataIn.Count)
			{
				CVAPopupSettings s = new CVAPopupSettings();
				List<string> entry = csvDataIn[dataIter];
				// Rows whose first cell starts with '#' are comments and skipped, as are rows with
				// an empty first cell.
				if (entry.Count <= mapCounter || string.IsNullOrEmpty(entry[mapCounter]) || entry[mapCounter][0] == '#')
				{
					dataIter++;
				}
				else
				{
					// The log reads columns 0 to 9 directly, so each kept row must have at least
					// ten cells.
					gtLogger.Log("CVA", " Reading from Csv :  currencyName = " + entry[0]  
					              + " platform = " + entry[1]
					              + " active = " + entry[2]
					              + " get_more_redirect= " + entry[3]
					              + " energy_remaining= " + entry[4]
					              + " player_level= " + entry[5]
					              + " player_converted= " + entry[6]
					              + " player_sessions= " + entry[7]
					              + " max_impressions= " + entry[8]
					              + " cooldown= " + entry[9]);
					// Columns in order: name, platform, active, redirect, currency threshold,
					// level, conversion mode, sessions, max impressions, cooldown.
					s.currencyName = entry[mapCounter];
					++mapCounter;
					if (!int.TryParse(entry[mapCounter], out s.platform))
					{
						gtLogger.LogWarning("CVA", "Failed to parse platform in: {0}, line {1}", cvaPopupSettingsTextAsset.name, mapCounter);
					}
					++mapCounter;
					if (!int.TryParse(entry[mapCounter], out s.active))
					{
						gtLogger.LogWarning("CVA", "Failed to parse active in: {0}, line {1}", cvaPopupSettingsTextAsset.name, mapCounter);
					}
					++mapCounter;
					if (!int.TryParse(entry[mapCounter], out s.getMoreRedirect))
					{
						gtLogger.LogWarning("CVA", "Failed to parse getMoreRedirect in: {0}, line {1}", cvaPopupSettingsTextAsset.name, mapCounter);
					}
					++mapCounter;
					if (!int.TryParse(entry[mapCounter], out s.currencyRemaining))
					{
						gtLogger.LogWarning("CVA", "Failed to parse currencyRemaining in: {0}, line {1}", cvaPopupSettingsTextAsset.name, mapCounter);
					}
					++mapCounter;
					if (!int.TryParse(entry[mapCounter], out s.playerLevel))
					{
						gtLogger.LogWarning("CVA", "Failed to parse playerLevel in: {0}, line {1}", cvaPopupSettingsTextAsset.name, mapCounter);
					}
					++mapCounter;
					if (!int.TryParse(entry[mapCounter], out s.playerConverted))
					{
						gtLogger.LogWarning("CVA", "Failed to parse playerConverted in: {0}, line {1}", cvaPopupSettingsTextAsset.name, mapCounter);
					}
					++mapCounter;
					if (!int.TryParse(entry[mapCounter], out s.playerSessions))
					{
						gtLogger.LogWarning("CVA", "Failed to parse playerSessions in: {0}, line {1}", cvaPopupSettingsTextAsset.name, mapCounter);
					}
					++mapCounter;
					if (!int.TryParse(entry[mapCounter], out s.maxImpressions))
					{
						gtLogger.LogWarning("CVA", "Failed to parse max_impressions in: {0}, line {1}", cvaPopupSettingsTextAsset.name, mapCounter);
					}
					++mapCounter;
					if (!uint.TryParse(entry[mapCounter], out s.cooldown))
					{
						gtLogger.LogWarning("CVA", "Failed to parse cooldown in: {0}, line {1}", cvaPopupSettingsTextAsset.name, mapCounter);
					}

					// Resetting here makes the next row's skip test look at its first cell again.
					mapCounter = 0;
					dataIter++;
					cvaSettings.Add(s.currencyName, s);
				}
			}
		}

		if (cvaPopupSettingsTextAsset == null)
		{
			gtLogger.LogError("CVA", "cvaPopupSettings csv is missing");
			return;
		}

		// The second table's columns are name, header, body and factor; header and body are stored
		// as raw strings, and the log line below needs four cells.
		csvDataIn = gtCSV.GetCSVDataFromTextAsset(cvaTextTextAsset);
		if (csvDataIn != null)
		{
			int dataIter = 0; // for data entries
			int mapCounter = 0; // for 1 map entry
			while (dataIter < csvDataIn.Count)
			{
				CVAPopupContent c = new CVAPopupContent();
				List<string> entry = csvDataIn[dataIter];
				if (entry.Count <= mapCounter || string.IsNullOrEmpty(entry[mapCounter]) || entry[mapCounter][0] == '#')
				{
					dataIter++;
				}
				else
				{
					gtLogger.Log("CVA", " Reading from Csv :  currencyName = " + entry[0]  
					              + " header = " + entry[1]
					              + " bocy = " + entry[2]
					              + " factor= " + entry[3]);
					c.currencyName = entry[mapCounter];
					++mapCounter;
					c.header = entry[mapCounter];
					++mapCounter;
					c.body = entry[mapCounter];
					++mapCounter;
					if (!int.TryParse(entry[mapCounter], out c.factor))
					{
						gtLogger.LogWarning("CVA", "Failed to parse factor in: {0}, line {1}", cvaTextTextAsset.name, mapCounter);
					}

					mapCounter = 0;
					dataIter++;
					cvaContents.Add(c.currencyName, c);
				}
			}
		}
	}

	/// <summary>
	/// For each input asset, loads an asset with the same name through gtAssetBundleManager and
	/// returns it if found, or else returns the input unchanged. This lets a bundle copy take
	/// precedence over the passed asset before SetupCVASettings runs. Both inputs are dereferenced
	/// for their name, so neither may be null.
	/// </summary>
	public void UpdateCVATextAssets(TextAsset cvaPopupSettingsTextAssetIn, out TextAsset cvaPopupSettingsTextAssetOut, TextAsset cvaTextAssetIn, out TextAsset cvaTextAssetOut){
		TextAsset a = null;

		a = pellaNo.Manager.gtAssetBundleManager.LoadFile<TextAsset>(cvaPopupSettingsTextAssetIn.name);
		if (a != null){
			cvaPopupSettingsTextAssetOut = a;
		}else{
			cvaPopupSettingsTextAssetOut = cvaPopupSettingsTextAssetIn;
		}
		
		a = null;
		a = pellaNo.Manager.gtAssetBundleManager.LoadFile<TextAsset>(cvaTextAssetIn.name);
		if (a != null){
			cvaTextAssetOut = a;
		}else{
			cvaTextAssetOut = cvaTextAssetIn;
		}
	}

	///
	/// Setup CVA Popup
	///
	/// <param name="cvaPopup">CVA popup</param>
	/// <param name="currencyName">Currency name</param>
	/// <param name="force">If true, popup will show 
	/// regardless of restrictions and will reactivate the restrictions</param>
	/// <param name="currencyLeftInTask">last time a player tried to do a task requiring more currency than
	/// they had, this is how much more they needed</param>
	/// <param name="customText">custom text not from the csv</param>
	public void SetupCVAPopup(CVAPopup cvaPopup, string currencyName, int currencyLeftInTask = 0, bool force = false, string customText = "", CVAPopup.NoThanksDelegate onClickCallback = null, Action onOverride = null) {
		gtLogger.Log("CVAPopupManager", "SetupCVAPopup(...., {0}, {1}, {2})", currencyName, currencyLeftInTask, force);

		// Returns silently when any needed game component is absent, leaving the popup
		// uninitialized.
		if(cvaPopup == null || GameManager.Instance == null || GameManager.Instance.GetGtComponent<Player>() == null ||
		   GameManager.Instance.GetGtComponent<PromoManager>() == null ||
		   GameManager.Instance.GetGtComponent<PopupManager>() == null ||
		   GameManager.Instance.GetGtComponent<VariableTable>() == null) {
			return;
		}

		// Both the rules row and the text row must exist for the currency.
		if(!cvaSettings.ContainsKey(currencyName) || !cvaContents.ContainsKey(currencyName)) {
			gtLogger.Log("CVAPopupManager", "(!cvaSettings.ContainsKey(currencyName) || !cvaContents.ContainsKey(currencyName)) = " + false);

			return;
		}

		if (cvaContents.ContainsKey(currencyName) == false) {
			return;
		}
		
		bool showVideoButton = GameManager.Instance.GetGtComponent<PromoManager>().CanSeeFreeVideoOffers(currencyName) && GameManager.Instance.GetGtComponent<PromoManager>().MeetsVideoButtonLevelReq(currencyName);

		string headerText = cvaContents[currencyName].header;

		string bodyText = cvaContents[currencyName].body;

		// The text is null when the promo manager denies either check, and cvaPopup.Init receives
		// that null.
		string videoButtonText = showVideoButton ? "watch video" : null;

		// Determine CVA product and cost
		IAPProduct product = GetCVAProduct(currencyName, currencyLeftInTask);

		Action buttonOneAction;
		
		// Code to fire to open the target "Get More" page.
		if(onOverride != null) {
			// An override replaces the whole purchase flow; the product then only supplies the
			// amount and cost that are displayed.
			buttonOneAction = onOverride;
		}else{
			// This lambda runs later, on click, so it checks GameManager and its components again
			// rather than relying on the earlier guard. The product chosen above is captured by
			// the closure and may be null.
			buttonOneAction = () => {
				if(product == null) {
					return;
				}
				// Energy is bought with gems inside the game. With a cost of 30 and 20 gems, the
				// not-enough popup opens, and its callback opens the IAP screen filtered to
				// K-Gems. With 30 or more gems, the player confirms and Redeem runs. The cost is
				// cast to int, so any fraction is dropped.
				if(product.Product == IAPProduct.ProductType.Energy) {
					if(GameManager.Instance == null ||
					   GameManager.Instance.GetGtComponent<Player>() == null ||
					   GameManager.Instance.GetGtComponent<PopupManager>() == null) {
						return;
					}

					Player player = GameManager.Instance.GetGtComponent<Player>();
					PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
				
					if(player.Data.GetValue("gems") < (int)product.Cost) {
						popupManager.PopupNotEnoughCurrency("gems", (int)product.Cost, string.Empty, null, 
						                                    null, () => {
								// pop up a shop for the player
								if(GameManager.Instance == null ||
								   GameManager.Instance.GetGtComponent<UIManager>() == null) {
									return;
								}

								GameManager.Instance.GetGtComponent<UIManager>().OpenScreen(
									"IAP", IAPScreen.FilterType.KGems, string.Empty);
							});
					}else{
						string alertMessage = string.Format(
							"Would you like to spend {0} K-Gems for {1} Energy?",
							(int)product.Cost, product.Amount);
						popupManager.PopupAlert(
							"Purchase", alertMessage, "yes", "no", (Alert popup) => {
								product.Redeem(player);
						}, null, "popup_generic", string.Empty, true, false, 0);
					}
				}else{
					// Any other product type goes through IAPManager's store purchase flow.
					if(GameManager.Instance == null ||
					   GameManager.Instance.GetGtComponent<IAPManager>() == null) {
						return;
					}

					GameManager.Instance.GetGtComponent<IAPManager>().BeginPurchase(product);
				}
			};
		}

		// The popup receives an amount and cost of zero when no product matched.
		int amt = 0;
		double cst = 0;
		if (product != null) {
			amt = product.Amount;
			cst = product.Cost;
		}

		// Restarting the cooldown makes CanSeeCVAPopup return false for this currency, unless
		// forced, until cooldown seconds have passed. Forced shows keep the previous start time.
		if (force == false) {
			gtLogger.Log("CVAPopupManager", "force = " + force + " So Reset the timer ");
			
			cvaSettings[currencyName].cooldownStartTime = gtTime.SecondsSince1970(false);
		}else{
			gtLogger.Log("CVAPopupManager", "force = " + force + " So Do not Reset the timer ");
		}

		cvaPopup.Init(currencyName, headerText, bodyText, videoButtonText,
					  amt, cst, buttonOneAction, onClickCallback);
	}

	/// <summary>
	/// Only energy maps to a product. A shortfall of up to 5 (including 0 or a negative value) gets
	/// energy_1, 6 to 10 gets energy_2 and 11 to 20 gets energy_3. Anything above 20, and every
	/// other currency, returns null. For example, a task needing 12 more energy yields energy_3.
	/// </summary>
	public IAPProduct GetCVAProduct(string currencyName, int currencyLeftInTask) {
		IAPProduct product = null;
		if(GameManager.Instance == null || GameManager.Instance.GetGtComponent<Player>() == null) {
			return product;
		}

		IAPManager iapManager = GameManager.Instance.GetGtComponent<IAPManager>();

		switch(currencyName) {
			case "energy":
				if(currencyLeftInTask <= 5) {
					product = iapManager.GetIAPProduct("energy_1");
				}else if(currencyLeftInTask <= 10 && currencyLeftInTask > 5) {
					product = iapManager.GetIAPProduct("energy_2");
				}else if(currencyLeftInTask <= 20 && currencyLeftInTask > 10) {
					product = iapManager.GetIAPProduct("energy_3");
				}
				break;
			case "cash":
				break;
			case "gems":
				break;
			default:
				break;
		}

		return product;
	}

	/*
	* Player conversion status based on Segment
	* This is a cva table stored property
	* */
	private bool PlayerConversionForCurrency(string currencyName){
		// Conversion mode 1 passes for players whose has_purchased_iap variable is 0, mode 2 for
		// non-paying players and mode 3 for paying players. Any other value passes everyone, while
		// an unknown currency or a missing component fails.
		if(GameManager.Instance == null ||
		   GameManager.Instance.GetGtComponent<Player>() == null ||
		   GameManager.Instance.GetGtComponent<VariableTable>() == null) 
		{	
			return false;
		}
		if(cvaSettings.ContainsKey(currencyName)){
			switch(cvaSettings[currencyName].playerConverted) {
				case 1:
					return(GameManager.Instance.GetGtComponent<VariableTable>().GetValue("has_purchased_iap") == 0);
				case 2:
					return(GameManager.Instance.GetGtComponent<Player>().IsNonPaying);
				case 3:
					return(!GameManager.Instance.GetGtComponent<Player>().IsNonPaying);
				default:
					return true;
			}
		}

		return false;

	}
	
	/// <summary>
	/// Passes once the player reaches the row's level: a row level of 5 passes at level 5 and
	/// above.
	/// </summary>
	private bool PlayerLevelForCurrency(string currencyName){
		if(!cvaSettings.ContainsKey(currencyName) ||
		   GameManager.Instance == null ||
		   GameManager.Instance.GetGtComponent<Player>() == null || 
		   GameManager.Instance.GetGtComponent<Player>().Data == null){
			return false;
		}
		
		Player player = GameManager.Instance.GetGtComponent<Player>();

		return(cvaSettings[currencyName].playerLevel <= player.Data.CurrentLevel);
	}

	/// <summary>
	/// Passes when the player's balance, read with the currency name as the data key, is at or
	/// below the threshold. A threshold of 10 passes with 7 held and fails with 11.
	/// </summary>
	private bool PlayerCurrencyRemaining(string currencyName){
		if(!cvaSettings.ContainsKey(currencyName) ||
		   GameManager.Instance == null ||
		   GameManager.Instance.GetGtComponent<Player>() == null ||
		   GameManager.Instance.GetGtComponent<Player>().Data == null){
			return false;
		}
		
		Player player = GameManager.Instance.GetGtComponent<Player>();
		
		return(cvaSettings[currencyName].currencyRemaining >= player.Data.GetValue(currencyName));
	}

	
	///
	/// Determine if the player should see the CVA popup
	///
	public bool CanSeeCVAPopup(string currencyName, int currencyAmount = 0, bool force = false) {
		// This key and player-data guard applies even when forced; force then skips every other
		// rule.
		if(!cvaSettings.ContainsKey(currencyName) ||
		   GameManager.Instance == null ||
		   GameManager.Instance.GetGtComponent<Player>() == null || 
		   GameManager.Instance.GetGtComponent<Player>().Data == null) {
			return false;
		}

		Player player = GameManager.Instance.GetGtComponent<Player>();

		// Every rule must hold and is evaluated left to right, stopping at the first failure.
		// maxImpressions 0 means no limit; with a limit of 3, the rule passes while the counter is
		// 0 to 3. With a start of 1000 and a cooldown of 300, the cooldown rule passes from 1300
		// on.
		bool canSee = (force || ((null != player) && 
		    IsActiveForCurrency(currencyName) && 	// active for that store
		    PlayerCurrencyRemaining(currencyName) && 	// currency check
			PlayerLevelForCurrency(currencyName) &&	// player level check
			PlayerConversionForCurrency(currencyName) && // player conversion check
		    cvaSettings[currencyName].playerSessions <= GameManager.Instance.Sessions && 	// player sessions (session # at which to start showing CVA)
		    (cvaSettings[currencyName].maxImpressions == 0 || cvaSettings[currencyName].maxImpressions >= cvaSettings[currencyName].impresssionCounter) &&
		    gtTime.SecondsSince1970(false) >= (cvaSettings[currencyName].cooldownStartTime + cvaSettings[currencyName].cooldown)));

		// On failure, each rule is evaluated again just for logging, so the helper methods run a
		// second time.
		if(!canSee) {
			gtLogger.Log("CVAPopupManager", "!canSee, PlayerCurrencyRemaining(currencyName) = " + (PlayerCurrencyRemaining(currencyName)));
			gtLogger.Log("CVAPopupManager", "!canSee, PlayerLevelForCurrency(currencyName) = " + (PlayerLevelForCurrency(currencyName)));
			gtLogger.Log("CVAPopupManager", "!canSee, PlayerConversionForCurrency(currencyName) = " + (PlayerConversionForCurrency(currencyName)));
			gtLogger.Log("CVAPopupManager", "!canSee, (cvaSettings[currencyName].playerSessions <= GameManager.Instance.Sessions) = " + (cvaSettings[currencyName].playerSessions <= GameManager.Instance.Sessions));
			gtLogger.Log("CVAPopupManager", "!canSee, (cvaSettings[currencyName].maxImpressions == 0) = " + (cvaSettings[currencyName].maxImpressions == 0));
			gtLogger.Log("CVAPopupManager", "!canSee, (cvaSettings[currencyName].maxImpressions >= cvaSettings[currencyName].impresssionCounter) = " + (cvaSettings[currencyName].maxImpressions >= cvaSettings[currencyName].impresssionCounter));
			gtLogger.Log("CVAPopupManager", "!canSee, force = " + (force));
			gtLogger.Log("CVAPopupManager", "!canSee, (gtTime.SecondsSince1970 () >= (cvaSettings[currencyName].cooldownStartTime + cvaSettings[currencyName].cooldown) = " + (gtTime.SecondsSince1970(false) >= (cvaSettings[currencyName].cooldownStartTime + cvaSettings[currencyName].cooldown)));
		}

		return canSee;
	}
}
