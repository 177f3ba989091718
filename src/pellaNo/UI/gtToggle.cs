/*
 * Extends Unity's Toggle so its on and off states can be shown by two GameObjects instead of a
 * checkmark graphic. Every value change raises an OnToggle event, and each click plays an optional
 * sound through the game's audio manager. Awake hooks onValueChanged to OnToggleSwitched, turns
 * off keyboard and gamepad navigation, syncs the two state objects, and swaps in 2x sprites when
 * gtScreen asks for them. MakeUIToggle builds a ready-made toggle from two images in code.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using pellaNo.Manager;
using UnityEngine.EventSystems;

namespace pellaNo.UI
{
	[AddComponentMenu ("UI/Toggle", 30)]
	public class gtToggle : Toggle, IGtTweenable
	{
		public delegate void ToggleCallback(bool toggleState);
		/// <summary>
		/// Starts with an empty handler so OnToggleSwitched can raise the event without checking
		/// for subscribers.
		/// </summary>
		public event ToggleCallback OnToggle = delegate(bool a){};

		public enum ToggleType {
			Graphic = 0,
			GameObject
		}
		/// <summary>
		/// In GameObject mode Awake clears `graphic`, and the on and off objects alone show the
		/// state. In Graphic mode the standard Toggle graphic is kept.
		/// </summary>
		public ToggleType toggleType = ToggleType.GameObject;
		public AudioClip buttonSound;
		public GameObject onGameObject;
		public GameObject offGameObject;
		
		/// <summary>
		/// Size given to toggles built by MakeUIToggle.
		/// </summary>
		private static Vector2 defaultSize = new Vector2 (160f, 30f);

		public virtual RectTransform rectTransform
		{
			get {
				return ((RectTransform)transform);
			}
		}
		/// <summary>
		/// Reads or writes only the alpha of the Selectable's image. Color is a struct, so it is
		/// copied, changed and assigned back.
		/// </summary>
		public virtual float Alpha {
			get {
				return image.color.a;
			}
			set {
				Color col = image.color;
				col.a = value;
				image.color = col;
			}
		}
		public virtual Color Colour {
			get {
				return image.color;
			}
			set {
				image.color = value;
			}
		}
		/// <summary>
		/// Same value as SizeDelta; both read and write the RectTransform's sizeDelta.
		/// </summary>
		public virtual Vector2 Dimensions {
			get {
				return rectTransform.sizeDelta;
			}
			set {
				rectTransform.sizeDelta = value;
			}
		}
		public virtual Vector3 LocalScale {
			get {
				return rectTransform.localScale;
			}
			set {
				rectTransform.localScale = value;
			}
		}
		public virtual Vector3 LocalPosition {
			get {
				return rectTransform.localPosition;
			}
			set {
				rectTransform.localPosition = value;
			}
		}
		public virtual Vector3 Position {
			get {
				return rectTransform.position;
			}
			set {
				rectTransform.position = value;
			}
		}
		public virtual Vector2 AnchoredPosition {
			get {
				return rectTransform.anchoredPosition;
			}
			set {
				rectTransform.anchoredPosition = value;
			}
		}
		public virtual Vector2 SizeDelta {
			get {
				return rectTransform.sizeDelta;
			}
			set {
				rectTransform.sizeDelta = value;
			}
		}

		//new function to create a toggle based on resizable images
		public static gtToggle MakeUIToggle(string name = "Toggle", bool ignoreHeirarchy = true)
		{
			// The off image becomes targetGraphic for transitions, and each image is activated to
			// match the current isOn. ignoreHeirarchy is passed unchanged to AttachToHierarchy.
			GameObject gameObject = new GameObject (name, typeof(RectTransform), typeof(gtToggle));

			gtToggle toggle = gameObject.GetComponent<gtToggle> ();
			toggle.rectTransform.sizeDelta = defaultSize;

			gtImage offState = gtImage.CreateUIImage("toggle-img-off");
			((RectTransform)offState.rectTransform).SetParent (toggle.rectTransform);
			gtImage onState = gtImage.CreateUIImage("toggle-img-on");
			((RectTransform)onState.rectTransform).SetParent (toggle.rectTransform);
			toggle.targetGraphic = offState;
			toggle.onGameObject = onState.gameObject;
			toggle.offGameObject = offState.gameObject;
			toggle.onGameObject.SetActive (toggle.isOn);
			toggle.offGameObject.SetActive (!toggle.isOn);

			gtUIObject.AttachToHierarchy(toggle.transform, ignoreHeirarchy);

			return toggle;
		}
		
		/// <summary>
		/// Ignored outside play mode. Subscribers are notified before the state objects are
		/// updated, and SetActive is called only when an object's active state actually differs.
		/// </summary>
		public void OnToggleSwitched(bool toggleState){
			if(!Application.isPlaying){
				return;
			}

			OnToggle(toggleState);
			if (toggleType == ToggleType.GameObject) {
				if (onGameObject && onGameObject.activeSelf != toggleState) {
					onGameObject.SetActive (toggleState);
				}
				if (offGameObject && offGameObject.activeSelf != !toggleState) {
					offGameObject.SetActive (!toggleState);
				}
			}
		}

		/// <summary>
		/// The sound plays after the base click handling. With no clip only a warning is logged,
		/// and with no audio manager nothing happens.
		/// </summary>
		public override void OnPointerClick (PointerEventData eventData)
		{
			base.OnPointerClick (eventData);
			gtAudioManager audioManager = gtGameManager.Instance.GetGtComponent<gtAudioManager> ();

			if (audioManager != null)
			{
				if (buttonSound != null)
				{
					audioManager.PlaySound(buttonSound, true);
				}
				else
					gtLogger.LogWarning ("audio missing on toggle: " + gameObject.name);
			}
		}
		
		// Tweenable stuff
		public virtual void OnFadeTween (float val)
		{
		}
		public virtual void OnChildAlphaTween (float val1, float val2)
		{
		}
		public virtual void AddDestroyListener (object listener, gtEventHandler.CallbackFunction callback)
		{
		}
		public virtual void RemoveDestroyListener (object listener, gtEventHandler.CallbackFunction callback)
		{
		}
		GameObject IGtTweenable.gameObject {
			get {
				return gameObject;
			}
		}

		/// <summary>
		/// The listener is added before base.Awake. Navigation is set to None so keyboard or
		/// gamepad navigation never selects this toggle. Navigation is a struct, so it is copied,
		/// changed and reassigned.
		/// </summary>
		protected override void Awake ()
		{
			onValueChanged.AddListener(new UnityAction<bool>(this.OnToggleSwitched));
			UnityEngine.UI.Navigation nav = this.navigation;
			nav.mode = UnityEngine.UI.Navigation.Mode.None;
			this.navigation = nav;

			if(toggleType == ToggleType.GameObject)
			{
				graphic = null;
				if (onGameObject && onGameObject.activeSelf != isOn) {
					onGameObject.SetActive (isOn);
				}
				if (offGameObject && offGameObject.activeSelf != !isOn) {
					offGameObject.SetActive (!isOn);
				}
			}

			// Each non-null sprite is replaced by the cache lookup under its own name, and a null
			// result leaves that sprite null. A warning appears only when the transition is
			// SpriteSwap. SpriteState is a struct, so it is written back afterward. Without a
			// cache the sprites stay unchanged.
			if (gtScreen.Use2xAssets() == true)
			{
				SpriteState spriteState = this.spriteState;
				string heirarchyName = gtHelpers.GetHierarchyDirectory(gameObject);
				CustIconCache cache = GameManager.Instance.GetGtComponent<CustIconCache>();
				
				if (cache != null)
				{
					if (spriteState.highlightedSprite != null)
					{
						spriteState.highlightedSprite = cache.GetIconFromCache(spriteState.highlightedSprite.name, true);
						if (transition == Selectable.Transition.SpriteSwap && spriteState.highlightedSprite == null)
							gtLogger.LogWarning("gui", "Missing 2x highlighted sprite for button object " + heirarchyName + ".");
					}
					if (spriteState.pressedSprite != null)
					{
						spriteState.pressedSprite = cache.GetIconFromCache(spriteState.pressedSprite.name, true);
						if (transition == Selectable.Transition.SpriteSwap && spriteState.pressedSprite == null)
							gtLogger.LogWarning("gui", "Missing 2x pressed sprite for button object " + heirarchyName + ".");
					}
					if (spriteState.disabledSprite != null)
					{
						spriteState.disabledSprite = cache.GetIconFromCache(spriteState.disabledSprite.name, true);
						if (transition == Selectable.Transition.SpriteSwap && spriteState.disabledSprite == null)
							gtLogger.LogWarning("gui", "Missing 2x disabled sprite for button object " + heirarchyName + ".");
					}
				}
				
				this.spriteState = spriteState;
			}

			base.Awake ();
		}

		/// <summary>
		/// Editor variant that passes false for ignoreHeirarchy.
		/// </summary>
		private static gtToggle CreateUIToggle_Editor()
		{
			return MakeUIToggle ("Toggle", false);
		}
	}
}
