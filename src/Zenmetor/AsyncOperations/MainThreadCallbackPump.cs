/*
 * Lets other threads queue callbacks to run on the thread that built the pump. The constructor
 * records that thread and starts a coroutine that runs once per frame. Each frame it moves the
 * queued callbacks out under the lock, then runs them outside it, dropping any exception so the
 * remaining callbacks still run. Calls made on the main thread run immediately.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using Zenmetor.AsyncOperations.Coroutines;

namespace Zenmetor.AsyncOperations
{
	public class MainThreadCallbackPump : IMainThreadCallbackPump
	{
		private Thread _mainThread;

		private IList<Action> _callbacks = new List<Action>();
		private IList<Action> _callbacksInProgress = new List<Action>();
		
		public MainThreadCallbackPump(ICoroutineStarter host)
		{
			_mainThread = Thread.CurrentThread;
			host.StartCoroutine( CallbackPump() );
		}
		
		private IEnumerator CallbackPump()
		{
			while( true )
			{
				// Make a local copy so we don't hold lock during calls.
				lock( _callbacks )
				{
					for( int i = 0; i < _callbacks.Count; ++i )
					{
						_callbacksInProgress.Add( _callbacks[i] );
					}
					_callbacks.Clear();
				}
				for( int i = 0; i < _callbacksInProgress.Count; ++i )
				{
					try
					{
						_callbacksInProgress[i]();
					} catch (Exception e) {
					}
				}
				_callbacksInProgress.Clear();
				
				yield return null;
			}
		}
		
		public void CallOnMainThread( Action callback )
		{
			if( _mainThread == Thread.CurrentThread )
			{
				callback();
			}
			else
			{
				lock( _callbacks )
				{
					if( callback != null )
					{
						_callbacks.Add( callback );
					}
				}
			}
		}
	}
}
