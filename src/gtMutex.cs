/*
 * Defines a class whose constructor accepts a name but stores nothing.
 */
using pellaNo;

public class gtMutex
{
	public gtMutex(string mutexName)
	{
	}
}
