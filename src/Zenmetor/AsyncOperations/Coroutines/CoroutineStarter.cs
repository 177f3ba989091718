/*
 * Runs coroutines on one hidden host object shared by every instance. The static host getter
 * creates it on first use, keeps it across scene loads and disables the component. In Unity,
 * disabling a MonoBehaviour does not stop coroutines started on it.
 */
using System;
using System.Collections;

using UnityEngine;

using Zenmetor.AsyncOperations.Coroutines.Internals;

namespace Zenmetor.AsyncOperations.Coroutines
{
	public class CoroutineStarter : ICoroutineStarter
	{
		private static CoroutineHost _host;
		
		private static string hostName = "_Zenmetor.Coroutines.CoroutineStarter";
		private static CoroutineHost host
		{
			get
			{
				if( _host == null )
				{
					var hostObject = new GameObject( hostName );
					UnityEngine.Object.DontDestroyOnLoad( hostObject );

					_host = hostObject.AddComponent<CoroutineHost>();
					_host.enabled = false;
					// not needed, but safeguards against AddComponents from UnityGUI utility classes
					_host.useGUILayout = false;
				}

				return _host;
			}
		}

		public object StartCoroutine( IEnumerator enumerator ) 
		{
			return host.StartCoroutine( enumerator );
		}
	}
}
