using UnityEngine;

namespace pellaNo.Objects
{
	/// <summary>
	/// Plays a character's named animations through the Animator on the same object. While the
	/// component is disabled, requests are ignored and others may drive the Animator directly.
	/// </summary>
	public class gtCharacterAnimator : MonoBehaviour
	{
		private Animator animator;

		private void Awake()
		{
			animator = GetComponent<Animator>();
		}

		/// <summary>
		/// Plays the named animation state; returns false when disabled, without an Animator, or
		/// when no name is given.
		/// </summary>
		public bool PlayAnimation(string animName)
		{
			if (!enabled || string.IsNullOrEmpty(animName))
			{
				return false;
			}

			if (animator == null)
			{
				animator = GetComponent<Animator>();
				if (animator == null)
				{
					gtLogger.LogWarning("animation", "No Animator to play {0} on {1}.", animName, gameObject.name);
					return false;
				}
			}

			animator.Play(animName);
			return true;
		}
	}
}
