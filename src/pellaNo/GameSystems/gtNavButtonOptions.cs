using UnityEngine;

using pellaNo.Objects;
using pellaNo.Manager;
using pellaNo.Utilities;

namespace pellaNo.GameSystems
{
    /// <summary>
    /// The base class used for the advanced navigation buttons that can change icons or popup to give
    /// multiple choices for each location they navigate to.
    /// </summary>
    
    [RequireComponent(typeof(gtNavigationButton))]
    public abstract class gtNavButtonOptions : MonoBehaviour
    {
		/// <summary>
		/// Allows the app to completely ignore the variable requirements for the locations attached.
		/// </summary>
        public bool IgnoreCosts;
		
        /// <summary>
        /// Cached in Awake; RequireComponent guarantees a gtNavigationButton exists on the same
        /// object, so derived classes can use this without a null check.
        /// </summary>
        protected gtNavigationButton navButton;
		protected bool isShowingOptions;
		
        /// <summary>
        /// Analye the buttons while the program is running.
        /// </summary>
		public abstract void SetupLocationChoices();
		
        /// <summary>
        /// Open up the options to navigate to.
        /// </summary>
		public abstract void OpenLocationChoices();
		
        /// <summary>
        /// Find out if the location has a project that is expired or uncompleted.
        /// </summary>
		public abstract int CheckLocationForProject();
		
        /// <summary>
        /// Close the location choices.
        /// </summary>
		public abstract void CloseLocationChoices(gtEvent pEvent);


		/// <summary>
		/// Remove the usual gtTween that pops these buttons in and out.
		/// </summary>
		public abstract void RemoveOptionButton(gtTweenEvent pEvent);


		/// <summary>
		/// Public and non-virtual, so a derived class that declares its own Awake hides this one
		/// and navButton stays unset.
		/// </summary>
		public void Awake()
        {
            navButton = gameObject.GetComponent<gtNavigationButton>();
        }
    }
}
