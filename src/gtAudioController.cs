using UnityEngine;
using System.Collections;

/// <summary>
/// Wraps one AudioSource and raises OnFinish once a non-looping clip has played to its end.
/// </summary>
[RequireComponent( typeof( AudioSource ) )]
public class gtAudioController : MonoBehaviour
{
	public delegate void AudioCallback( gtAudioController source );
	public AudioCallback OnFinish { get; set; }

	public AudioClip Clip { get { return this.audioSource.clip; } set { this.audioSource.clip = value; } }
	public bool IsLoop { get { return this.audioSource.loop; } set { this.audioSource.loop = value; } }
	public bool IsMuted { get { return this.audioSource.mute; } set { this.audioSource.mute = value; } }
	
	public bool IsPlaying { get { return this.audioSource.isPlaying; } }

	private AudioSource audioSource;
	private Coroutine waitCoroutine;

	/// <summary>
	/// The source must be cached here before any property or Play call; every member dereferences
	/// it.
	/// </summary>
	void Awake()
	{
		this.audioSource = GetComponent<AudioSource>();
	}

	/// <summary>
	/// Dropping the callback when disabled means a pooled controller that is reused never fires its
	/// previous owner's handler.
	/// </summary>
	void OnDisable()
	{
		this.OnFinish = null;

		if( this.waitCoroutine != null ) 
		{
			StopCoroutine( this.waitCoroutine );
			this.waitCoroutine = null;
		}
	}

	/// <summary>
	/// Restarting from time zero and replacing any running wait keeps a replay from firing OnFinish
	/// twice. Looping clips never report finishing.
	/// </summary>
	public void Play()
	{
		this.audioSource.time = 0;
		this.audioSource.Play();

		if( this.waitCoroutine != null )
		{
			StopCoroutine( this.waitCoroutine );
			this.waitCoroutine = null;
		}

		if( this.IsLoop == false )
		{
			this.waitCoroutine = StartCoroutine( this.WaitForSourceFinished() );
		}
	}

	public void Pause() { this.audioSource.Pause(); }
	public void UnPause() { this.audioSource.UnPause(); }

	public void Stop()
	{
		this.audioSource.Stop();

		// A stopped clip has not played to its end, so its wait ends without raising OnFinish.
		if( this.waitCoroutine != null )
		{
			StopCoroutine( this.waitCoroutine );
			this.waitCoroutine = null;
		}
	}

	/// <summary>
	/// Halves the current volume on each call, so two calls leave 1.0 at 0.25.
	/// </summary>
	public void DecreaseVolume() { this.audioSource.volume = this.audioSource.volume/2; }

	private IEnumerator WaitForSourceFinished()
	{
		if( this.audioSource != null && this.audioSource.clip != null )
		{
			float totalDuration = this.audioSource.clip.length;
			// Finish is detected by polling playback time against clip length every frame, within
			// 1 ms, or by the source no longer playing with its time reset to zero.
			while( ( this.audioSource.isPlaying || this.audioSource.time > 0f ) && ( totalDuration - this.audioSource.time ) > 0.001f )
			{
				yield return null;
			}
		}
		
		// This is cleared before the callback because the callback may call Play again and start a
		// new wait.
		this.waitCoroutine = null;
		
		if( this.OnFinish != null )
		{
			this.OnFinish( this );
		}
	}
}
