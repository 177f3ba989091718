using System;

namespace Zenmetor.AsyncOperations
{
	/// <summary>
	/// Runs callbacks, handed in from any thread, on the main thread.
	/// </summary>
	public interface IMainThreadCallbackPump
	{
		void CallOnMainThread(Action callback);
	}
}
