/*
 * Contract for an event router. Callbacks are registered per enum value, either as a delegate or
 * as a reflected method with user data, and can be removed; events are passed in through Raise.
 */
using System;
using System.Reflection;

namespace pellaNo
{
	public interface IGtEventHandler
	{
		gtEventHandler EventHandler { get; }

		void AddCallback(Enum type, gtEventHandler.CallbackFunction func, object userData);

		void AddCallback(Enum type, MethodInfo method, object userData);

		void RemoveCallbacks(Enum type);

		void RemoveCallbacks(Enum type, gtEventHandler.CallbackFunction func);

		void Raise(gtEvent pEvent);
	}
}
