/*
 * Immutable description of one managed sound: its file name, its priority, and whether playing it
 * interrupts background music.
 */
using UnityEngine;

namespace pellaNo.Manager
{
	public class AudioTrack
	{
		public string Name { get; private set; }
		public TrackPriority Priority { get; private set; }
		public bool IsInterrupting { get; private set; }

		public AudioTrack( string name, TrackPriority priority, bool isInterrupting )
		{
			this.Name = name;
			this.Priority = priority;
			this.IsInterrupting = isInterrupting;
		}
	}
}
