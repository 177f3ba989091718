/*
 * Empty MonoBehaviour that CoroutineStarter adds to its hidden object to run coroutines.
 */
using UnityEngine;

namespace Zenmetor.AsyncOperations.Coroutines.Internals
{
	internal class CoroutineHost : MonoBehaviour
	{
	}
}
