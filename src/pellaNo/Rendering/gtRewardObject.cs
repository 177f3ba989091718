/*
 * Drives a reward pickup that launches with a random velocity, falls and bounces within the main
 * scene's floor and side limits, then bobs on the floor. It does this until its lifetime runs out
 * or Trigger is called. Initialize must run before the first Update, otherwise Update destroys the
 * object. Trigger takes a shared animation object from gtRewardManager and runs OnTriggered and
 * the OnRewardTriggered callbacks. The object destroys itself once that animation finishes.
 */
using UnityEngine;
using pellaNo.UI;
using pellaNo.Manager;
using pellaNo.GameSystems;

namespace pellaNo.Rendering
{
	public class gtRewardObject : MonoBehaviour
	{
		public delegate void RewardTriggered( gtRewardObject RewardObject );
		public RewardTriggered OnRewardTriggered;

		private GameObject triggerAnimationInstance;

		private int _rewardValue;
		private string _rewardType;
		private float _rewardLifeTime;

		private bool _isFlying = false;
		private bool _isTriggered = false;
		private bool _isDead = false;

		private bool isInitialized = false;

		private float floorPos;

		private Vector2 currentPosition = Vector2.zero;
		private Vector2 currentVelocity = Vector2.zero;

		private string extraData = string.Empty;

		public int Value {
			get {
				return _rewardValue;
			}
		}
		public string RewardType {
			get {
				return _rewardType;
			}
		}

		public bool IsTriggered {
			get {
				return _isTriggered;
			}
		}
		public bool IsDead {
			get {
				return _isDead;
			}
		}

		public string ExtraData {
			get {
				return extraData;
			}
		}

		public AudioClip TriggerSound;
		
		// TUNING VARIABLES, SET BY PREFAB
		public float MaxXLaunchSpeed = 60f;
		public float MinYLaunchSpeed = 125f;
		public float MaxYLaunchSpeed = 125f;
		
		public float Gravity = 10f;
		public float LifeTime = 16f;
		
		public float BounceStrength = 0.55f;
		public float HoverSize = 5f;
		
		public float FloorOffsetY;
		
		public float xDragGround = 15f;
		public float xDragAir = 6f;
		//------------------------

		public gtImage iconImage;

		#region MonoBehaviour messages

		/// <summary>
		/// With 2x assets, the tuning values in scene units are doubled; Initialize doubles launch
		/// speeds separately. floorPos is the scene's bottom edge plus FloorOffsetY, shifted by
		/// diff. For a 1000-unit-tall scene, orthographic size 384, and scene and camera both at
		/// y=0, diff is (1000-768)/2 = 116 and floorPos = -500 + 116 + FloorOffsetY, the bottom of
		/// the camera view.
		/// </summary>
		public virtual void Awake()
		{
			if ( gtScreen.Use2xAssets() )
			{
				Gravity *= 2f;
				FloorOffsetY *= 2f;
				HoverSize *= 2f;
				
				xDragGround *= 2f;
				xDragAir *= 2f;
			}

			float sizeY = gtLocation.CurrentLocation.mainScene.GetBounds().size.y;
			float diff = ( sizeY - Camera.main.orthographicSize * 2f ) / 2f - ( gtLocation.CurrentLocation.mainScene.Position.y - Camera.main.transform.position.y );

			floorPos = ( sizeY / 2f ) * -1f + FloorOffsetY + diff;
		}
		
		public void Update()
		{
			if ( !isInitialized || gtLocation.CurrentLocation == null || gtLocation.CurrentLocation.mainScene == null )
			{
				gtLogger.LogWarning("game", "Creating a reward on a UI scene. This is not allowed.");

				if (triggerAnimationInstance != null)
				{
					triggerAnimationInstance.SetActive(false);	
				}
				
				Destroy(gameObject);

				return;
			}

			if ( _isTriggered )
			{
				// Waits for layer 0 of the trigger animation to reach its end, then hides the
				// shared object and destroys this one; position is no longer updated.
				Animator anim = triggerAnimationInstance.GetComponent<Animator>();
				AnimatorStateInfo stateInfo = anim.GetCurrentAnimatorStateInfo(0);

				if (stateInfo.normalizedTime > 0.999f)
				{
					triggerAnimationInstance.SetActive(false);
					Destroy(gameObject);	
               	}
           		return;

			}
			_rewardLifeTime += Time.smoothDeltaTime;

			float sizeX = gtLocation.CurrentLocation.mainScene.GetBounds().size.x;

			if ( _isFlying )
			{
				float dt = Time.smoothDeltaTime;
				Vector2 newVelocity = new Vector2();

				// Horizontal drag pulls velocity toward zero without crossing it; air drag applies
				// above floorPos.
				float xDrag = currentPosition.y > floorPos ? xDragAir : xDragGround;
				
				if ( currentVelocity.x > 0f )
					newVelocity.x = Mathf.Max( 0f, currentVelocity.x - xDrag * dt );
				else if ( currentVelocity.x < 0f )
					newVelocity.x = Mathf.Min( 0f, currentVelocity.x + xDrag * dt );

				newVelocity.y = currentVelocity.y - Gravity * dt;
				Vector2 newPosition = currentPosition + newVelocity * dt;

				// A downward move through the floor clamps to it and reverses vertical velocity,
				// scaled by BounceStrength. The side walls at 48% of the scene width reflect
				// horizontal velocity.
				if ( newPosition.y < floorPos && newVelocity.y < 0f )
				{
					newPosition.y = floorPos;
					newVelocity.y *= -BounceStrength;
				}

				if ( newPosition.x < -sizeX * 0.48f )
				{
					newPosition.x = -sizeX * 0.48f;
					newVelocity.x *= -1f;
				}
				else if ( newPosition.x > sizeX * 0.48f )
				{
					newPosition.x = sizeX * 0.48f;
					newVelocity.x *= -1f;
				}
				
				// Flight ends when the squared change in vertical velocity this frame is below
				// HoverSize. That frame returns without moving, and currentVelocity.y is reset to
				// serve as the hover phase.
				float diff = ( newVelocity.y - currentVelocity.y);

				if ( diff * diff < HoverSize )
				{
					_isFlying = false;
					currentVelocity.y = 0f;
					return;
				}
				else
				{
					currentPosition = newPosition;
					currentVelocity = newVelocity;
				}


			}
			else
			{
				// currentVelocity.y is now a phase counter advancing 0.5 per frame, so one bob
				// cycle takes about 126 frames whatever the frame time. x stays where flight
				// ended.
				currentVelocity.y += 0.5f;

				currentPosition.y = Mathf.Sin( currentVelocity.y * 0.1f ) * HoverSize + floorPos;

				if ( _rewardLifeTime >= LifeTime )
					Trigger();
			}

			base.transform.position = currentPosition;
		}
		#endregion

		#region Value manipulation

		/// <summary>
		/// Launch velocity is random within the tuning ranges. The vertical part is doubled when
		/// starting below -0.33 of the scene height, and both axes are doubled again with 2x
		/// assets. Each call adds triggerCallback again, so repeated calls stack callbacks.
		/// </summary>
		public virtual void Initialize( int amount, string type, RewardTriggered triggerCallback = null, string extra = "" )
		{
			if ( gtLocation.CurrentLocation == null || gtLocation.CurrentLocation.mainScene == null )
			{
				gtLogger.LogWarning("game", "Creating a reward on a UI scene. This is not allowed.");

				
				Destroy(gameObject);
				
				return;
			}

			_rewardType = type;
			_rewardValue = amount;
			extraData = extra;

			currentPosition = base.transform.position;

			_isFlying = true;
			_isTriggered = false;

			currentVelocity.x = UnityEngine.Random.Range( -1f * MaxXLaunchSpeed, MaxXLaunchSpeed );
			currentVelocity.y = UnityEngine.Random.Range( MinYLaunchSpeed, MaxYLaunchSpeed );

			float sizeY = gtLocation.CurrentLocation.mainScene.GetBounds().size.y;
			if ( currentPosition.y < -sizeY * 0.33f )
			{
				currentVelocity.y *= 2f;
			}
			
			if( gtScreen.Use2xAssets() )
			{
				currentVelocity *= 2f;
			}
			
			isInitialized = true;

			// Setup callback
			if ( triggerCallback != null )
				OnRewardTriggered += triggerCallback;
		}

		public void SetFloorPosition( GameObject floorObject )
		{
			if ( floorObject != null )
				floorPos = floorObject.transform.position.y;
		}

		/// <summary>
		/// Takes effect once per initialized reward. With no trigger object the reward is destroyed
		/// instead, but OnTriggered and the callbacks still run. Otherwise the first child is
		/// hidden while the animation plays.
		/// </summary>
		public void Trigger()
		{
			if ( _isTriggered || !isInitialized )
				return;
			
			if ( TriggerSound != null )
			{
				gtGameManager.Instance.GetGtComponent<gtAudioManager>().PlaySound(TriggerSound, true);
			}

			GameObject triggerObj = gtGameManager.Instance.GetGtComponent<gtRewardManager>().GetTriggerObject();
			if ( triggerObj != null )
			{
				this.triggerAnimationInstance = triggerObj;

				triggerAnimationInstance.SetActive( true );
				triggerAnimationInstance.transform.position = iconImage.transform.position;

				_isTriggered = true;

				if ( base.transform.childCount > 0 )
					base.transform.GetChild(0).gameObject.SetActive( false );
			}
			else
			{
				Destroy(base.gameObject);
			}
			
			OnTriggered();
			if ( OnRewardTriggered != null )
				OnRewardTriggered(this );
		}

		/// <summary>
		/// Subclasses can override this; the base version moves the player's next energy gain
		/// earlier by DropClickEnergyReduction.
		/// </summary>
		protected virtual void OnTriggered()
		{
			gtPlayer player = gtGameManager.Instance.GetGtComponent<gtPlayer>();
	
			player.Data.NextEnergyGainTime -= player.Data.DropClickEnergyReduction;
		}

		#endregion
	}
}
