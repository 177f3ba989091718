/*
 * Holds one background category: its music tracks with a rotating current index, plus an ambient
 * track that can be null.
 */
using UnityEngine;

namespace pellaNo.Manager
{
	public class BackgroundAudioTrack
	{
		public string Name { get; private set; }
		public AudioTrack CurrentMusicTrack { get { return this.musicTracks[this.currentMusicIndex]; } }
		public AudioTrack AmbientTrack { get; private set; }

		private AudioTrack[] musicTracks;
		private int currentMusicIndex;

		public BackgroundAudioTrack( string name, AudioTrack[] musicTracks, AudioTrack ambientTrack )
		{
			this.Name = name;
			this.musicTracks = musicTracks;
			this.AmbientTrack = ambientTrack;
		}

		public void Use()
		{
			// Advances to the next music track and wraps around, so with three tracks the index
			// goes 0, 1, 2, 0.
			this.currentMusicIndex = (this.currentMusicIndex + 1) % this.musicTracks.Length;
		}
	}
}
