using UnityEngine;

namespace pellaNo
{

	/// <summary>
	/// Base class for all Events processed by the game engine. Game-specific event types (i.e. ApplicationEvent)
	/// will derive from this base.
	/// </summary>
	public class gtEvent
	{

		//-------------------------------------
		// Member Variables
		//-------------------------------------
		public GameObject	Target;
		/// <summary>
		/// Any enum can be the type, so events of different enum types share one handler; matching
		/// checks both enum type and value.
		/// </summary>
		public System.Enum	Type;
		/// <summary>
		/// Handlers may overwrite this with their own registered data before each call.
		/// </summary>
		public System.Object	UserData;
		
		//-------------------------------------
		// Member Functions
		//-------------------------------------

		/// <summary>
		/// Initializes a new instance of the <see cref="pellaNo.gtEvent"/> class.
		/// </summary>
		/// <param name="type"><see cref="System.Enum"/>Specifies the type of the event.</param>
		/// <param name="userData">
		/// <see cref="System.Object"/>An optional object to be passed along as data associated with this event.
		/// </param>
		public gtEvent(System.Enum type, System.Object userData)
		{
			Type = type;
			UserData = userData;
			Target = null;
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="pellaNo.gtEvent"/> class.
		/// </summary>
		/// <param name="type"><see cref="System.Enum"/>Specifies the type of the event.</param>
		/// <param name="target">
		/// A <see cref="GameObject"/>Specifies the target of the event.
		/// </param>
		/// <param name="userData">
		/// <see cref="object"/>An optional object to be passed along as data associated with this event.
		/// </param>
		public gtEvent(System.Enum type, GameObject target, System.Object userData)
		{
			Type = type;
			UserData = userData;
			Target = target;
		}
		
	} // class gtEvent

} // namespace pellaNo
