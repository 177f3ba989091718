using UnityEngine;

namespace pellaNo.Objects
{
	/// <summary>
	/// Base of the game's managers: the game manager creates them from its component lists, hands them the load and
	/// scene-change callbacks, and drops them from its lists when they raise their Destroyed event.
	/// </summary>
	public class gtComponent : MonoBehaviour, IGtComponent
	{
		private readonly gtEventHandler eventHandler = new gtEventHandler();
		private bool hadFirstPostFadeIn;

		/// <summary>
		/// Set once the game manager has run OnPostLoadInit on this component.
		/// </summary>
		protected bool postLoadInitDone;

		public gtEventHandler EventHandler
		{
			get { return eventHandler; }
		}

		/// <summary>
		/// True once a scene has faded in since the game loaded.
		/// </summary>
		public bool HasFadedIn
		{
			get { return hadFirstPostFadeIn; }
		}

		public virtual void Awake()
		{
			OnAwake();
		}

		protected virtual void OnAwake()
		{
		}

		public virtual void Update()
		{
			OnUpdate();
		}

		protected virtual void OnUpdate()
		{
		}

		public virtual void OnPostLoadInit()
		{
			postLoadInitDone = true;
		}

		public virtual void DestroyComponent()
		{
			Destroy(gameObject);
		}

		public virtual void OnDestroy()
		{
			EventHandler.Raise(new gtEvent(ObjectEventType.Destroyed, this));
			SceneObjectDestroyed();
		}

		/// <summary>
		/// Called once when the component is destroyed, after the Destroyed event has been raised.
		/// </summary>
		public virtual void SceneObjectDestroyed()
		{
		}

		public virtual void OnPreSceneChange(gtLocationData sceneData)
		{
		}

		public virtual void OnPostSceneChange(gtLocationData sceneData)
		{
		}

		public virtual void OnPreFadeIn(gtLocationData sceneData)
		{
		}

		public virtual void OnPostFadeIn(gtLocationData sceneData)
		{
			if (!hadFirstPostFadeIn)
			{
				hadFirstPostFadeIn = true;
				OnFirstPostFadeIn(sceneData);
			}
		}

		/// <summary>
		/// Called on the first fade-in after the game has loaded.
		/// </summary>
		public virtual void OnFirstPostFadeIn(gtLocationData sceneData)
		{
		}
	}

	/// <summary>
	/// A component of which one instance is reached through Instance.
	/// </summary>
	public class gtStaticComponent<T> : gtComponent where T : gtStaticComponent<T>
	{
		protected static T instance;

		public static T Instance
		{
			get { return instance; }
		}

		public static bool Exists()
		{
			return instance != null;
		}

		public override void Awake()
		{
			instance = (T)this;
			base.Awake();
		}

		public override void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
			}
			base.OnDestroy();
		}
	}

	/// <summary>
	/// A settings or data object of which one instance is made on first use.
	/// </summary>
	public class gtScriptableObject<T> : ScriptableObject where T : gtScriptableObject<T>
	{
		protected internal static T instance;

		public static T Instance
		{
			get
			{
				if (instance == null)
				{
					Create();
				}
				return instance;
			}
		}

		public static bool Exists()
		{
			return instance != null;
		}

		/// <summary>
		/// Loads the asset named by GetAssetName from Resources, else keeps a new one, then calls OnCreate.
		/// </summary>
		public static void Create()
		{
			T created = CreateInstance<T>();
			T loaded = Resources.Load<T>(created.GetAssetName());
			if (loaded != null)
			{
				DestroyImmediate(created);
				instance = loaded;
			}
			else
			{
				instance = created;
			}
			instance.OnCreate();
		}

		/// <summary>
		/// Drops the instance (its OnDestroy runs); the next use of Instance makes a new one.
		/// </summary>
		public static void Destroy()
		{
			if (instance == null)
			{
				return;
			}
			T old = instance;
			old.OnDestroy();
			instance = null;
			DestroyImmediate(old);
		}

		/// <summary>
		/// Name of the asset in Resources that holds this object's settings.
		/// </summary>
		protected virtual string GetAssetName()
		{
			return typeof(T).Name;
		}

		protected virtual void OnCreate()
		{
		}

		public virtual void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
			}
		}
	}

	/// <summary>
	/// A plain class of which one instance is made on first use.
	/// </summary>
	public class gtSingleton<T> where T : class, new()
	{
		private static T instance;

		public static T Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new T();
				}
				return instance;
			}
		}
	}
}
