/*
 * Three request progress states, in order: waiting, reading, then done.
 */
namespace HTTP
{
	public enum RequestState
	{
		Waiting,
		Reading,
		Done
	}
}
