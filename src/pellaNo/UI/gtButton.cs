using UnityEngine;
using System;
using pellaNo;
using pellaNo.Manager;
using pellaNo.Objects;
#if UNITY_EDITOR
using UnityEditor;
using UnityEditor.Callbacks;
#endif
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace pellaNo.UI
{
    [AddComponentMenu ("UI/Button", 30)]
	public class gtButton : Button, IGtTweenable
	{
		public delegate void PressCallback();
        public event PressCallback OnPress = new PressCallback(() =>{});
        public AudioClip buttonSound;

        public void SetButtonText( string text )
        {
            for( int i = 0; i < transform.childCount; i++ )
            {
                var child = transform.GetChild(i);
                for (int j = 0; j < child.childCount; j++)
                {
                    var childofchild = child.GetChild( j );
                    if (childofchild != null)
                    {
                        var t = childofchild.GetComponent<gtUIText>();
                        if (t != null)
                        {
                            t.text = text;
                        }
                    }
                }
            }
        }

		static Vector2 defaultSize = new Vector2(160, 30);

        public virtual RectTransform rectTransform
        {
            get
            {
                return transform as RectTransform;
            }
        }

        public virtual float Alpha
        {
            get
            {
                if( image )
                {
                    return image.color.a;
                }
                else
                {
                    return 1.0f;
                }
            }
            set
            {
                if( image )
                {
                    Color c = image.color;
                    c.a = value;
                    image.color = c;
                }
            }
        }
        public virtual Color Colour
        {
            get
            {
                if( image )
                {
                    return image.color;
                }
                else
                {
                    return Color.white;
                }
            }
            set
            {
                if( image )
                {
                    image.color = value;
                }
            }
        }
        public virtual Vector2 Dimensions
        {
            get
            {
                return rectTransform.sizeDelta;
            }
            set
            {
                rectTransform.sizeDelta = value;
            }
        }
        public virtual Vector3 LocalScale
        {
            get
            {
                return rectTransform.localScale;
            }
            set
            {
                rectTransform.localScale = value;
            }
        }
        public virtual Vector3 LocalPosition
        {
            get
            {
                return rectTransform.localPosition;
            }
            set
            {
                rectTransform.localPosition = value;
            }
        }
        public virtual Vector3 Position
        {
            get
            {
                return rectTransform.position;
            }
            set
            {
                rectTransform.position = value;
            }
        }
        public virtual Vector2 AnchoredPosition
        {
            get
            {
                return rectTransform.anchoredPosition;
            }
            set
            {
                rectTransform.anchoredPosition = value;
            }
        }
        public virtual Vector2 SizeDelta
        {
            get
            {
                return rectTransform.sizeDelta;
            }
            set
            {
                rectTransform.sizeDelta = value;
            }
        }
        
        // -- Scene Object Creation -- //
        public static gtButton CreateUIButton(gtButton obj)
        {
            GameObject selectedGameObject = gtAssetBundleManager.LoadFile<GameObject>(obj.name);

            if (selectedGameObject == null)
            {
                selectedGameObject = obj.gameObject;
            }

            GameObject gobj = Instantiate(selectedGameObject);
            return gobj.GetComponent<gtButton>();
        }
		public static gtButton CreateUIButton(string name = "Button", bool ignoreHierarchy = true)
		{
			GameObject gobj = new GameObject(name, typeof(RectTransform), typeof(gtButton));
			gtButton newButton = gobj.GetComponent<gtButton>();
            newButton.rectTransform.sizeDelta = defaultSize;

            gtImage newOffImage = gtImage.CreateUIImage("button-img-off");
            newOffImage.rectTransform.SetParent(newButton.rectTransform);

            gtImage newOnImage = gtImage.CreateUIImage("button-img-on");
            newOnImage.rectTransform.SetParent(newButton.rectTransform);

			gtUIObject.AttachToHierarchy(newButton.transform, ignoreHierarchy);
			
			return newButton;
		}
		
        public void OnButtonTouchUp()
        {
            OnPress();
            return;
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);

            if (gtGameManager.Instance != null) {
                gtAudioManager am = gtGameManager.Instance.GetGtComponent<gtAudioManager>();
                if (am != null) {
                    if( buttonSound != null )
                    {
                        am.PlaySound( buttonSound , true );
                    }
                    else
                    {
                        gtLogger.LogWarning("audio missing on button: " + gameObject.name);
                    }
                }
            }
        }
		public virtual void OnFadeTween(float val)
		{}
		
		public virtual void OnChildAlphaTween(float val1, float val2)
		{}
		
		public virtual void AddDestroyListener(object listener, gtEventHandler.CallbackFunction callback)
		{}
		
		public virtual void RemoveDestroyListener(object listener, gtEventHandler.CallbackFunction callback)
		{}
		
		protected override void Awake()
		{
            onClick.AddListener(OnButtonTouchUp);
		    Navigation nav = navigation;
		    nav.mode = Navigation.Mode.None;
		    navigation = nav;
			
		    if (gtScreen.Use2xAssets())
		    {
		        SpriteState spriteState = this.spriteState;
		        string buildHierarchy = gtHelpers.GetHierarchyDirectory(gameObject);
#pragma warning disable 0618
		        CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
#pragma warning restore 0618
		        if (iconCache != null)
		        {
		            if (spriteState.highlightedSprite != null)
		            {
		                spriteState.highlightedSprite = iconCache.GetIconFromCache(spriteState.highlightedSprite.name, true);
		                if (transition == Transition.SpriteSwap && spriteState.highlightedSprite == null)
		                {
		                    gtLogger.LogWarning("gui", "Missing 2x highlighted sprite for button object " + buildHierarchy + ".");
		                }
		            }
					
		            if (spriteState.pressedSprite != null)
		            {
		                spriteState.pressedSprite = iconCache.GetIconFromCache(spriteState.pressedSprite.name, true);
		                if (transition == Transition.SpriteSwap && spriteState.pressedSprite == null)
		                {
		                    gtLogger.LogWarning("gui", "Missing 2x pressed sprite for button object " + buildHierarchy + ".");
		                }
		            }

		            if (spriteState.disabledSprite != null)
		            {
		                spriteState.disabledSprite = iconCache.GetIconFromCache(spriteState.disabledSprite.name, true);
		                if (transition == Transition.SpriteSwap && spriteState.disabledSprite == null)
		                {
		                    gtLogger.LogWarning("gui", "Missing 2x disabled sprite for button object " + buildHierarchy + ".");
		                }
		            }
		        }
		        this.spriteState = spriteState;
		    }

			base.Awake();
		}

		protected override void OnEnable()
		{
			base.OnEnable();

	 	}

		// -- Editor ONLY -- //
#if UNITY_EDITOR
		[MenuItem("Custom UI/gtButton", false, 11)]
#endif
		private static gtButton CreateUIButton_Editor()
		{
			return CreateUIButton("Button", false);
		}

        GameObject IGtTweenable.gameObject
        {
            get { return this.gameObject;}
        }
	}
}
