/*
 * Lists store items as customization entries. For each item that is not null and has a matching
 * customization in the avatar data, it instantiates a CustItem under the list, sets it up and sets
 * its store icon. The wardrobe button opens the Customization screen.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustPopup : SimplePopup {
	[SerializeField] private CustItem custItemPrefab;
	[SerializeField] private Transform contentsList;

	public void SetStoreItems(List<StoreItem> storeItems) {
		var player = GameManager.Instance.GetGtComponent<Player>();

		foreach (var storeItem in storeItems) {
			// Null items and items without a matching customization are skipped without creating
			// an entry.
			if (storeItem == null) { continue; }
			var cust = player.GetAvatarFlashSceneData().GetCustomization(storeItem.Name);
			if (cust == null) { continue; }

			var newCustItem = Instantiate(custItemPrefab) as CustItem;
			newCustItem.transform.SetParent(contentsList);
			newCustItem.Setup(cust, storeItem, false, player.CustomizationHandler, player, null, true);

			var recycledCustIcon = newCustItem.GetComponent<CustItemIcon>() as CustItemIcon;
			recycledCustIcon.SetUpStoreIcon(storeItem, cust, default(Color));
		}
	}

	public void OnWardrobeButton() {
		var uiManager = GameManager.Instance.GetGtComponent<UIManager>();
		uiManager.OpenScreen("Customization", null);
	}
}
