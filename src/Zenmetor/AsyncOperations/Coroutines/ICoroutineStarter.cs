using System.Collections;

namespace Zenmetor.AsyncOperations.Coroutines
{
	/// <summary>
	/// Something that can run a coroutine; returns what a coroutine yields to wait for it.
	/// </summary>
	public interface ICoroutineStarter
	{
		object StartCoroutine(IEnumerator enumerator);
	}
}
