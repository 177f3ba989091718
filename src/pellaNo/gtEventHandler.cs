using System;
using System.Collections.Generic;

namespace pellaNo
{
		/// <summary>
		/// Base Event Handler class, provides functionality to register, unregister and call 
		/// callback functions at runtime.
		/// </summary>
		public class gtEventHandler
		{

			//-------------------------------------
			// Definitions
			//-------------------------------------

			/// <summary>
			/// Defines the type of the callback function.
			/// </summary>
			/// <param name="pEvent">A <see cref="gtEvent"/> that contains a reference to the event that generated the callback.</param>
			public delegate void CallbackFunction(gtEvent pEvent);

			//-------------------------------------
			// Local Classes
			//-------------------------------------

			/// <summary>
			/// This class encapsulates the information need to call a callback function.
			/// </summary>
			private class CallbackInfo
			{

					public System.Enum Type;
					public CallbackFunction Func;
					public System.Object UserData;

					/// <summary>
					/// Initializes a new instance of the <see cref="pellaNo.gtEventHandler.CallbackInfo"/> class.
					/// </summary>
					/// <param name="type"><see cref="System.Enum"/>Type of the event assosiated with this callback.</param>
					/// <param name="func"><see cref="pellaNo.gtEventHandler.CallbackFunction"/>Function to call when the event occurs.</param>
					/// <param name="userData"><see cref="System.IntPtr"/>Optional user data to associate with this callback
					/// (i.e. to differentiate this callback from others, or to store context information).</param>
					public CallbackInfo(System.Enum type, CallbackFunction func, System.Object userData)
					{
							Type = type;
							Func = func;
							UserData = userData;
					}

					public void Call(gtEvent pEvent)
					{
							Func(pEvent);
					}
			}

			//-------------------------------------
			// Member Variables
			//-------------------------------------

			List<CallbackInfo>	callbackList;

			//-------------------------------------
			// Functions
			//-------------------------------------

			/// <summary>
			/// Initializes a new instance of the <see cref="pellaNo.gtEventHandler"/> class.
			/// </summary>
			public gtEventHandler()
			{
					callbackList = new List<CallbackInfo>();
			}

			/// <summary>
			/// Adds a callback to the vector.
			/// </summary>
			/// <param name="type"><see cref="System.Enum"/>Type of the event assosiated with this callback.</param>
			/// <param name="func"><see cref="pellaNo.gtEventHandler.CallbackFunction"/>Function to call when the event occurs.</param>
			/// <param name="userData"><see cref="System.IntPtr"/>Optional user data to associate with this callback
			/// (i.e. to differentiate this callback from others, or to store context information).</param>
			/// <param name="replace">If <c>true</c>, will replace a callback that has the same
			/// <paramref name="type"/> and <paramref name="func"/> (using <c>userData</c> instead of the original <c>userData</c> if passed).</param>
			public void AddCallback(System.Enum type, CallbackFunction func, System.Object userData = null, bool replace = true)
			{
					if (replace)
					{
							for (int iCallback = 0; iCallback < callbackList.Count; iCallback++)
							{
								// Matching here uses object.Equals, so the same value from a
								// different enum type does not count as a match.
								if (object.Equals(callbackList[iCallback].Type, type) && object.Equals(func, callbackList[iCallback].Func))
									{
											callbackList[iCallback].UserData = userData;
											return;
									}
							}
					}
			
					CallbackInfo callback = new CallbackInfo(type, func, userData);
					callbackList.Add(callback);
			}


			/// <summary>
			/// Adds a callback to the vector.
			/// </summary>
			/// <param name="type"><see cref="System.Enum"/>Type of the event assosiated with this callback.</param>
			/// <param name="method"><see cref="System.Reflection.MethodInfo"/>Method to call when the event occurs.</param>
			/// <param name="userData"><see cref="System.IntPtr"/>Optional user data to associate with this callback
			/// (i.e. to differentiate this callback from others, or to store context information).</param>
			public void AddCallback(System.Enum type, System.Reflection.MethodInfo method, System.Object userData = null)
			{
					// Throws if method does not fit CallbackFunction or is an instance method,
					// since no target object is given.
					AddCallback(type, (CallbackFunction)System.Delegate.CreateDelegate(typeof(CallbackFunction),method) , userData);
			}


			/// <summary>
			/// Removes the specified callback from the vector.
			/// </summary>
			/// <param name="type"><see cref="System.Enum"/>Type of the event assosiated with this callback.</param>
			public void RemoveCallbacks(System.Enum type)
			{
					callbackList.RemoveAll (delegate(CallbackInfo x) { return object.Equals(x.Type, type); });
			}

			/// <summary>
			/// Removes the specified callback from the vector.
			/// </summary>
			/// <param name="type"><see cref="System.Enum"/>Type of the event assosiated with this callback.</param>
			/// <param name="func"><see cref="pellaNo.gtEventHandler.CallbackFunction"/>Function associated with this callback.</param>
			public void RemoveCallbacks(System.Enum type, CallbackFunction func)
			{
					// Runs backwards so RemoveAt does not skip the item that moves into the freed
					// index.
					for (int iCallback = callbackList.Count - 1; iCallback >= 0; iCallback--)
					{
						if (CompareEventTypes(callbackList[iCallback].Type , type) && object.Equals(callbackList[iCallback].Func, func))
							{
									callbackList.RemoveAt(iCallback);
							}
					}
			}

			/// <summary>
			/// Raises an event, calling all registered callbacks for the given type.
			/// </summary>
			/// <param name="type"><see cref="System.Enum"/>Type of the event assosiated with this callback.</param>
			public void RaiseEvent(System.Enum type)
			{
					// One event object is shared by every matching callback, so changes a callback
					// makes are seen by the ones after it.
					gtEvent pEvent = new gtEvent(type,null);
				
					// Count is read on every pass, so callbacks added during raising are also
					// called in this pass; removals can make it skip one.
					for (int iCallback = 0; iCallback < callbackList.Count; iCallback++)
					{
							if (CompareEventTypes(callbackList[iCallback].Type,pEvent.Type))
							{
									if (callbackList[iCallback].UserData != null)
									{
											pEvent.UserData = callbackList[iCallback].UserData;
									}
									else
									{
											pEvent.UserData = null;
									}
									
									callbackList[iCallback].Call(pEvent);
							}
					}
			}


			/// <summary>
			/// Executes the specified callback with the given event type and event data.
			/// </summary>
			/// <param name="pEvent"><see cref="pellaNo.gtEvent"/>
			/// Event that defines the event type identifier and userdata, passed to the callback.
			/// </param>
			public void Raise(gtEvent pEvent)
			{
					// The caller's data is restored for each callback without its own, so one
					// callback's registered data does not reach the next.
					var previousUserData = pEvent.UserData;
					for (int iCallback = 0; iCallback < callbackList.Count; iCallback++)
					{
							if ( CompareEventTypes(callbackList[iCallback].Type,pEvent.Type))
							{
									if (callbackList[iCallback].UserData != null)
										{
											pEvent.UserData = callbackList[iCallback].UserData;
										}
									else
										{
											pEvent.UserData = previousUserData;
										}
									
									callbackList[iCallback].Call(pEvent);
							}
					}
			}
			

			public override string ToString ()
			{
				return string.Format("[blEventHandler] = {0}",
					callbackList.Count);
			}

			//--------------------------
			// Internal Functions
			//--------------------------

			private bool CompareEventTypes(System.Enum type1, System.Enum type2)
			{
					// Comparing the types first prevents CompareTo from throwing on enums of
					// different types.
					return ((type1.GetType() == type2.GetType()) && (type1.CompareTo(type2) == 0));
			}
		} // class gtEventHandler

} // namespace pellaNo
