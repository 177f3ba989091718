/*
 * Keeps one selfie backdrop's image and lock overlay, letting callers set the sprite, the locked
 * flag and a tint.
 */
using UnityEngine;
using pellaNo.UI;

public class SelfieBackdrop : MonoBehaviour {

	[SerializeField]
	gtImage backdropImage = null;

	[SerializeField]
	GameObject lockImage = null;

	public ISelfieCustData data;

	public void SetBackdrop(Sprite sprite) {
		this.backdropImage.sprite = sprite;
	}

	public void SetLockedState(bool isLocked,Color tintColour) {
		this.lockImage.SetActive(isLocked);
		this.backdropImage.color = tintColour;
	}
}
