/*
 * Delegate signature for a function that takes one string and returns a string.
 */
namespace BriroRex.UnityMocks
{
	public delegate string WWWEscapeUrlDelegate(string s);
}
