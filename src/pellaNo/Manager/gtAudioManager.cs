/*
 * Reads two CSV tables at awake. The first defines every managed sound (file name, priority,
 * interrupt flag, id) and an id-to-file schema; the second groups those ids into background
 * categories of music and ambient tracks. One-shot sounds load asynchronously and play on pooled
 * controllers, which are kept in playingControllers by clip name and released when they finish or
 * are stopped. Interrupting sounds use a dedicated controller that stops the background music and
 * restarts it afterwards. A second dedicated controller plays a category's current music once,
 * then loops either its ambient track or the music. OnAwake must run before any play, pause or
 * mute call.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using pellaNo.Objects;
using pellaNo.Manager;
using pellaNo.Utilities;

namespace pellaNo.Manager
{
	public class gtAudioManager : gtComponent
	{
		/// <summary>
		/// Column positions in the global sounds CSV; the five members also set the minimum number
		/// of cells a row needs.
		/// </summary>
		private enum GlobalSoundsDataCols
		{
			Command,
			Filename,
			Priority,
			Interrupt,
			Id
		}
		
		/// <summary>
		/// Column positions in the sound categories CSV; the three members set the minimum row
		/// width, and the SoundId cell holds a schema id, not a file name.
		/// </summary>
		private enum SoundCatDatacols
		{
			Command,
			CategoryName,
			SoundId
		}

		/// <summary>
		/// Folder given to every AssetPath used to load clips; each CSV file name is split into
		/// name and extension under it.
		/// </summary>
		[SerializeField] private string audioDirectory = string.Empty;
		[SerializeField] private GameObject audioControllerPrefab;
		[SerializeField] private TextAsset globalSoundsCsv;	// List of sounds to be player from Grid
		[SerializeField] private TextAsset soundCategoriesCsv;	// Categories of background music

		/// <summary>
		/// Mute flag set by Mute; IsMuted combines it with the debug switch.
		/// </summary>
		private bool muted;
		/// <summary>
		/// Every sound from the global CSV, keyed by its Filename cell exactly as written,
		/// extension included.
		/// </summary>
		private Dictionary<string, AudioTrack> audioTracks = new Dictionary<string, AudioTrack>();
		private Dictionary<string, BackgroundAudioTrack> bgTracks = new Dictionary<string, BackgroundAudioTrack>();
		/// <summary>
		/// Pooled controllers currently holding a one-shot sound, keyed by clip name, so each clip
		/// name has at most one controller and a sound already playing is not started a second
		/// time.
		/// </summary>
		private Dictionary<string, gtAudioController> playingControllers = new Dictionary<string, gtAudioController>();

		private gtObjectPooler audioControllerPool;

		/// <summary>
		/// Both dedicated controllers are taken from the pool in OnAwake, and this class never
		/// deactivates them.
		/// </summary>
		private gtAudioController interruptTrackController;
		private gtAudioController bgmController;
		private BackgroundAudioTrack currentBgTrack;
		/// <summary>
		/// Whether background music ought to be running; it decides whether the music restarts
		/// after an interrupt and whether PlayBGM restarts an already loaded clip.
		/// </summary>
		private bool wasBGMPlaying;

		/// <summary>
		/// Maps the Id cell of the global CSV to its Filename; the first row with a given id wins.
		/// </summary>
		private Dictionary< string, string > soundSchema = new Dictionary< string, string >();

		protected gtSceneManager sceneManager;
		/// <summary>
		/// Set once the BGM volume has been halved, so the halving happens only for the first
		/// loaded music clip.
		/// </summary>
		private bool bgMusicVolume = false;


		/// <summary>
		/// An unknown id logs one warning and plays nothing; a known id resolves to its file name
		/// and goes through the name-based PlaySound.
		/// </summary>
		public void PlaySoundById( string soundId, bool stopIfPlaying = false )
		{
			if( this.soundSchema.ContainsKey( soundId ) == false )
			{
				gtLogger.LogWarningOnce( "audio", "Tried to play sound id {0} but is not in the schema.", soundId );
				return;
			}
			
			this.PlaySound( this.soundSchema[ soundId ], stopIfPlaying );
		}

		public void PlaySound( string soundName, bool stopIfPlaying = false )		
		{
			if( string.IsNullOrEmpty( soundName ) )
			{
				gtLogger.LogError( "audio", "Cannot play audio with null or empty name!" );
				return;
			}
			
			gtAudioController controller;
			// A name already in playingControllers reuses that controller's clip instead of
			// loading the file again.
			if( this.playingControllers.TryGetValue( soundName, out controller ) )
			{
				this.PlaySound( controller.Clip, stopIfPlaying );
			}
			else
			{
				// Otherwise the clip loads asynchronously; stopIfPlaying travels as the boxed
				// callback data and comes back in OnPlayAudioClipLoaded.
				gtFileManager.LoadResourceAsync<AudioClip>( 	this.OnPlayAudioClipLoaded, 
															new AssetPath( this.audioDirectory, 
															Path.GetFileNameWithoutExtension( soundName ), 
															Path.GetExtension( soundName ) ),
															stopIfPlaying );
			}
		}
		
		/// <summary>
		/// A null clip is dropped without a message, and null data means stopIfPlaying is false.
		/// </summary>
		void OnPlayAudioClipLoaded( AudioClip clip, object data )
		{			
			if( clip != null )
			{
				bool stopIfPlaying = false;
				if( data != null )
								{
									 stopIfPlaying = (bool)data;
				}
				this.PlaySound( clip, stopIfPlaying );
			}
		}
		
		/// <summary>
		/// Scans every key and matches it either as is or without its extension, so a clip named
		/// "audio_greatJob" finds the key "audio_greatJob.mp3". A null or empty name returns null.
		/// </summary>
		private AudioTrack TrackCheckHelper(string clipName)
		{
			if (string.IsNullOrEmpty(clipName))
				return null;
			
			foreach (KeyValuePair<string, AudioTrack> t in this.audioTracks)
			{
				if ((t.Key == clipName) || (Path.GetFileNameWithoutExtension(t.Key) == clipName))
				{
					return t.Value;
				}
			}
			return null;
		}

		/// <summary>
		/// Only a clip whose name maps to a managed track plays. Interrupting tracks go to
		/// PlayInterrupt and ignore stopIfPlaying.
		/// </summary>
		public void PlaySound( AudioClip clip, bool stopIfPlaying = false )
		{
			var clipName = (clip == null) ? null : clip.name;
			AudioTrack track = TrackCheckHelper( clipName );
			if( clip == null || track == null )
			{
				gtLogger.LogError( "audio", "Audio Track of name \"{0}\" not managed by gtAudioManager!", clipName );
				return;
			}
			
			if( track.IsInterrupting )
			{
				this.PlayInterrupt( clip );
				return;
			}
			
			// Stopping first releases the old controller, so the lookup below misses and the sound
			// starts again from zero; without stopIfPlaying, a sound already playing is left as it
			// is.
			if( stopIfPlaying )
			{
				this.StopSound( clip );
			}
			
			if( this.playingControllers.ContainsKey( clipName ) == false )
			{
				gtAudioController controller = this.GetPooledController();
				// When the pool has no free controller, the sound is skipped without a message.
				if( controller != null )
				{
					controller.Clip = clip;
					controller.IsMuted = this.IsMuted();
					// The finish callback deactivates the controller and frees its entry in
					// playingControllers through CleanUpController.
					controller.OnFinish = ( gtAudioController source ) =>
					{
						this.CleanUpController( source );
					};
					
					this.playingControllers[ clipName ] = controller;
					controller.Play();
				}
			}
		}

		public void PlayBGM( string bgmName )
		{
			BackgroundAudioTrack track = null;
			if( bgmName == null || this.bgTracks.TryGetValue( bgmName, out track) == false )
			{
				gtLogger.LogError( "audio", "Background Audio Track of name \"{0}\" not managed by gtAudioManager!", bgmName );
				return;
			}

			// Switching from one category to another first calls Use on the old one, so the next
			// time that category plays it starts with its following music track.
			if( this.currentBgTrack != null && this.currentBgTrack != track )
			{
				this.currentBgTrack.Use();
			}
			
			this.currentBgTrack = track;

			// When the same clip is already loaded, it is not reloaded; it is only restarted if the music was stopped.
			if( this.bgmController.Clip && this.bgmController.Clip.name == Path.GetFileNameWithoutExtension( this.currentBgTrack.CurrentMusicTrack.Name ) )
			{
				// If an interrupt is playing, only the flag is set, and the interrupt's finish
				// callback starts the music later.
				if( this.wasBGMPlaying == false )
				{
					this.wasBGMPlaying = true;
					if( this.interruptTrackController.IsPlaying == false )
					{
						this.bgmController.IsMuted = this.IsMuted();
						this.bgmController.Play();
					}
				}
				return;
			}

			// A different clip loads asynchronously; the current music keeps playing until
			// OnBgmClipLoaded stops it.
			gtFileManager.LoadResourceAsync<AudioClip>( this.OnBgmClipLoaded, new AssetPath( this.audioDirectory, Path.GetFileNameWithoutExtension( this.currentBgTrack.CurrentMusicTrack.Name ), Path.GetExtension( this.currentBgTrack.CurrentMusicTrack.Name ) ), null );
		}

		/// <summary>
		/// Music is set not to loop, so the controller's wait coroutine runs and raises OnFinish
		/// when the clip ends.
		/// </summary>
		void OnBgmClipLoaded( AudioClip clip, object data = null )
		{
			// StopBGM stops the old clip and its wait coroutine, so a pending finish check for the
			// old clip cannot trigger the new callback.
			StopBGM();

			this.bgmController.Clip = clip;
			this.bgmController.IsLoop = false;
			this.bgmController.IsMuted = this.IsMuted();
			this.bgmController.OnFinish = (gtAudioController controller) =>
			{				
				// When the music ends, a distinct ambient track is loaded and looped; with no
				// ambient track, or one naming the same file, the music itself loops.
				// currentBgTrack is read when the music ends, not when the clip was loaded.
				if( this.currentBgTrack.AmbientTrack != null 
				 && this.currentBgTrack.AmbientTrack.Name != this.currentBgTrack.CurrentMusicTrack.Name )
				{
					gtFileManager.LoadResourceAsync<AudioClip>( this.OnBgmAmbientLoaded, new AssetPath( this.audioDirectory, Path.GetFileNameWithoutExtension( this.currentBgTrack.AmbientTrack.Name ), Path.GetExtension( this.currentBgTrack.AmbientTrack.Name ) ), null );
				}
				else
				{
					this.bgmController.IsLoop = true;
					this.bgmController.IsMuted = this.IsMuted();
					this.bgmController.Play();
				}
			};
			// While an interrupt plays, the music waits; setting wasBGMPlaying below lets the
			// interrupt's callback start it.
			if( this.interruptTrackController.IsPlaying == false )
			{	
				this.bgmController.Play();
			}
			
			this.wasBGMPlaying = true;
			// DecreaseVolume halves the source volume, and the flag limits this to once: a volume
			// of 1 becomes 0.5 on the first load and stays 0.5 after later loads.
			if (bgMusicVolume == false)
			{
				this.bgmController.DecreaseVolume();
				bgMusicVolume = true;
			}
		}
		
		/// <summary>
		/// A looping clip starts no wait coroutine in gtAudioController, so the ambient track plays
		/// until it is stopped or replaced.
		/// </summary>
		void OnBgmAmbientLoaded( AudioClip clip, object data = null )
		{
			this.bgmController.Clip = clip;
			this.bgmController.IsLoop = true;
			this.bgmController.IsMuted = this.IsMuted();
			this.bgmController.Play();
		}

		/// <summary>
		/// Clearing wasBGMPlaying keeps a running interrupt from restarting the music and lets
		/// PlayBGM restart the same clip later.
		/// </summary>
		public void StopBGM()
		{
			if( this.bgmController != null )
			{
				this.bgmController.Stop();
			}
			
			this.wasBGMPlaying = false;
		}

		/// <summary>
		/// Pausing leaves the wait coroutine alive: the source is not playing, but its time stays
		/// above zero, so no finish is raised while paused.
		/// </summary>
		public void PauseBGM() { this.bgmController.Pause(); }
		public void ResumeBGM() { this.bgmController.UnPause(); }

		/// <summary>
		/// The state is applied to the one-shot controllers and to both dedicated ones; controllers
		/// started later read IsMuted when they play.
		/// </summary>
		public void Mute( bool mute )
		{
			this.muted = mute;

			foreach( var kvp in this.playingControllers )
			{
				kvp.Value.IsMuted = this.IsMuted();
			}
			
			this.bgmController.IsMuted = this.IsMuted();
			this.interruptTrackController.IsMuted = this.IsMuted();
		}

		/// <summary>
		/// Debug builds also honour the game manager's disableAudio switch; other builds use only
		/// the Mute flag.
		/// </summary>
		public bool IsMuted()
		{
			bool debugMute = false;
			if (gtApplication.IsDebugBuild())
			{
				debugMute = gtGameManager.Instance.disableAudio;
			}
			return this.muted || debugMute;
		}
		
		#region gtComponent034
		/// <summary>
		/// Creates the pool and the two dedicated controllers, then parses the track data once.
		/// </summary>
		protected override void OnAwake()
		{			
			base.OnAwake();
			this.audioControllerPool = new gtObjectPooler( 5, this.audioControllerPrefab, true, true, false );
			
			this.bgmController = this.GetPooledController();
			if( this.bgmController != null )
			{
				this.bgmController.gameObject.name = "BGM Controller";
			}
			
			this.interruptTrackController = this.GetPooledController();
			if( this.interruptTrackController != null )
			{
				this.interruptTrackController.gameObject.name = "Interrupt Track Controller";
			}

			// Override Inspector-referenced files, if we have the equivalents in the APK.
			var apkTextAsset = gtFileManager.LoadResource<TextAsset>( new AssetPath( string.Empty, this.globalSoundsCsv.name, string.Empty ) );
			// The resource is looked up by the Inspector asset's name alone, so both Inspector
			// fields must be assigned even when a resource replaces them.
			if (apkTextAsset != null) 
			{
				this.globalSoundsCsv = apkTextAsset;
			}

			apkTextAsset = gtFileManager.LoadResource<TextAsset>( new AssetPath( string.Empty, this.soundCategoriesCsv.name, string.Empty ) );
			if (apkTextAsset != null) 
			{
				this.soundCategoriesCsv = apkTextAsset;
			}
			
			// The global sounds must be parsed first, because the category rows resolve their ids
			// through soundSchema and audioTracks.
			this.LoadTrackData( this.globalSoundsCsv, this.soundCategoriesCsv );
		}

		protected void Start()
		{
			this.sceneManager = gtGameManager.Instance.GetGtComponent< gtSceneManager >();
		}
		#endregion //gtComponent034
		
		#region private_functions
		/// <summary>
		/// Only one interrupt plays at a time; a second request made while one is playing is
		/// dropped with a warning.
		/// </summary>
		private void PlayInterrupt( AudioClip clip )
		{
			if( this.interruptTrackController == null || this.bgmController == null || clip == null )
			{
				return;
			}
			
			if( this.interruptTrackController.IsPlaying )
			{
				gtLogger.LogWarning( "audio", "Attempting to play an interrupt track while one is already playing. Ignoring." );
				return;
			}
			
			// The music's playing state is saved before it is stopped. Play restarts from zero, so
			// resumed music begins again from the start rather than where it stopped.
			this.wasBGMPlaying = this.bgmController.IsPlaying;
			this.bgmController.Stop();

			this.interruptTrackController.Clip = clip;
			this.interruptTrackController.IsMuted = this.IsMuted();
			// The flag is read when the interrupt ends, so the music also resumes if PlayBGM or
			// OnBgmClipLoaded set the flag in the meantime.
			this.interruptTrackController.OnFinish = ( gtAudioController source ) =>
			{
				if( this.wasBGMPlaying )
				{
					this.bgmController.Play();
				}
			};
			
			this.interruptTrackController.Play();
		}

		/// <summary>
		/// Helper function to stop a sound that is currently playing.
		/// </summary>
		/// <param name="clip">The AudioClip being stopped.</param>
		private void StopSound( AudioClip clip )
		{
			// Only a clip that has a controller in playingControllers, found by clip name, is
			// stopped.
			gtAudioController controller = null;
			if( clip != null && this.playingControllers.TryGetValue( clip.name, out controller ) )
			{
				controller.Stop();
				this.CleanUpController( controller );
			}
		}

		/// <summary>
		/// Helper function to remove a controller from the pool (deactivating it)
		/// </summary>
		/// <param name="controller">The controller to clean up</param>
		private void CleanUpController( gtAudioController controller )
		{
			// Deactivating runs gtAudioController.OnDisable, which clears OnFinish and stops the
			// wait coroutine; the entry is then removed by the clip name the controller still
			// holds.
			controller.gameObject.SetActive( false );
			this.playingControllers.Remove( controller.Clip.name );
		}

		/// <summary>
		/// Helper function to grab an un-used audio controller.
		/// </summary>
		/// <returns>An unused controller on success, null otherwise.</returns>
		private gtAudioController GetPooledController()
		{
			// The controller is switched on and parented at the manager's origin before use; null
			// means the pool had nothing to give.
			var controllerObj = audioControllerPool.GetPooledObject();
			if( controllerObj != null )
			{
				controllerObj.SetActive( true );
				var controllerTransform = controllerObj.transform;
				controllerTransform.SetParent( this.transform );
				controllerTransform.localPosition = Vector3.zero;
				return controllerObj.GetComponent< gtAudioController >();
			}
			
			return null;
		}

		private void LoadTrackData( TextAsset audioTracksCsv, TextAsset bgmTracksCsv )
		{
			// Load unique tracks
			List< List< string > > csvData = gtCSV.GetCSVDataFromTextAsset( audioTracksCsv );
			// A row with fewer cells than the enum has members stops parsing of the rest of the
			// file instead of being skipped.
			var colCount = System.Enum.GetNames( typeof( GlobalSoundsDataCols ) ).Length;
			for( int row = 0; row < csvData.Count; ++row )
			{
				var trackInfo = csvData[ row ];
				if( trackInfo.Count < colCount )
				{
					gtLogger.LogError( "audio", "Expecting {0} columns, only got {1}. Aborting parse of {2}.", colCount, trackInfo.Count, audioTracksCsv.name );
					break;
				}
				
				string command = trackInfo[ (int)GlobalSoundsDataCols.Command ];
				
				if( command == "load_sound" )
				{
					string filename = trackInfo[ (int)GlobalSoundsDataCols.Filename ];
					// A duplicate file name is logged, but the later row still replaces the
					// earlier track.
					if( audioTracks.ContainsKey( filename ) )
					{
						gtLogger.LogError( "audio", "Already managing a track with name \"{0}\". Duplicate row {1}.", filename, row );
					}
					TrackPriority trackPriority = TrackPriority.Low;
					// Priority text is matched case-sensitively against "high", "music" and "low";
					// anything else logs an error and stays Low.
					string priority = trackInfo[ (int)GlobalSoundsDataCols.Priority ];
					if( priority == "high" )
					{
						trackPriority = TrackPriority.High;
					}
					else if( priority == "music" )
					{
						trackPriority = TrackPriority.Music;
					}
					else if( priority != "low" )
					{
						gtLogger.LogError( "audio", "Cannot identify priority {0} for row {1}! Defaulting priority to Low", priority, row );
					}
					
					// bool.Parse accepts "true" or "false" in any letter case; any other text
					// throws and ends the load.
					bool isInterrupting = bool.Parse( trackInfo[ (int)GlobalSoundsDataCols.Interrupt ] );
					
					this.audioTracks[ filename ] = new AudioTrack( filename, trackPriority, isInterrupting );
					
					// Adding sound to soundSchema in order to play the sound by its ID. Example: ID:"#S001" Filename: audio_greatJob.mp3 at  PlaySoundById(#S001)
					var id = trackInfo[ (int) GlobalSoundsDataCols.Id ];
					if( this.soundSchema.ContainsKey( id ) )
					{
						gtLogger.LogWarningOnce( "audio", "Trying to add key {0} to soundSchema when it has already been added.", id );
					}
					else
					{
						this.soundSchema.Add( id, filename );
					}
				}
				else if( string.IsNullOrEmpty( command ) == false && command.Trim().StartsWith( "#" ) == false ) // We allow the # in the first column to be used as comments
				{
					// Blank commands and those starting with "#" are skipped silently; other
					// unknown commands are reported and skipped.
					gtLogger.LogWarning( "audio", "Ignoring row {0} for bad command: {1}", row, command );
				}
			}
			
			csvData = gtCSV.GetCSVDataFromTextAsset( bgmTracksCsv );
			colCount = System.Enum.GetNames( typeof( SoundCatDatacols ) ).Length;
			// Build BGM tracks
			Dictionary< string, List< AudioTrack > > bgmTracks = new Dictionary< string, List< AudioTrack > >();
			Dictionary< string, AudioTrack > ambientTracks = new Dictionary< string, AudioTrack >();
			for( int row = 0; row < csvData.Count; ++row )
			{
				var trackInfo = csvData[ row ];
				// As in the first table, a short row ends the parse.
				if( trackInfo.Count < colCount )
				{
					gtLogger.LogError( "audio", "Expecting {0} columns, only got {1}. Aborting parse of {2}.", colCount, trackInfo.Count, bgmTracksCsv.name );
					break;
				}
				
				string command = trackInfo[ (int)SoundCatDatacols.Command ];
				string category = trackInfo[ (int)SoundCatDatacols.CategoryName ];
				string filename = trackInfo[ (int)SoundCatDatacols.SoundId ];
				string filenameFromSchema = null;
				// The SoundId cell is an id from the global CSV; filenameFromSchema stays null
				// when no row defined that id.
				this.soundSchema.TryGetValue( filename, out filenameFromSchema );

				if( string.IsNullOrEmpty( command ) )
				{
					continue;
				}

				// A category must be defined by a sound_category row before its music or ambient
				// rows; a duplicate definition keeps the first.
				if( command == "sound_category" )
				{
					if( bgmTracks.ContainsKey( category ) )
					{
						gtLogger.LogWarning( "audio", "Category already defined. Duplicate row: {0}", row );
					}
					else
					{
						// We expect 2 types of rows, 1: definition of categories, 2: definitions of tracks that go under each category.
						bgmTracks[ category ] = new List< AudioTrack >();
						ambientTracks[ category ] = null;
					}
				}
				else if( string.IsNullOrEmpty( filenameFromSchema ) )
				{
					// Every row that is not a category definition and whose id is unknown stops
					// here, before its command is checked.
					gtLogger.LogError( "audio", "Cannot find filename for schema name: {0}", filename );
				}
				else if( command == "sound_cat_addmusic" )
				{
					// Music tracks are appended in row order, which is the order Use rotates
					// through.
					List< AudioTrack > tracks = null;
					if( bgmTracks.TryGetValue( category, out tracks ) == false )
					{
						gtLogger.LogWarning( "audio", "Category \"{0}\" not found. Please use \"sound_category\" to define a category first. Row: {1}", category, row );
					}
					else
					{
						var track = this.TrackCheckHelper( filenameFromSchema );
						
						if( track != null )
						{
							tracks.Add( track );
						}
						else
						{
							gtLogger.LogWarning( "audio", "Cannot find track with name: {0}. Row: {1}", filenameFromSchema, row );
						}
					}
				}
				else if( command == "sound_cat_setambient" )
				{
					// A later ambient row for the same category replaces the earlier one; a
					// category without one keeps null.
					if( ambientTracks.ContainsKey( category ) == false )
					{
						gtLogger.LogWarning( "audio", "Category \"{0}\" not found. Please use \"sound_category\" to define a category first. Row: {1}", category, row );
					}
					else
					{
						var track = this.TrackCheckHelper( filenameFromSchema );
						if( track != null )
						{
							ambientTracks[ category ] = track;
						}
						else
						{
							gtLogger.LogWarning( "audio", "Cannot find track with name: {0}. Row: {1}", filenameFromSchema, row );
						}
					}
				}
				else
				{
					gtLogger.LogWarning( "audio", "Ignoring row {0} for bad command: {1}", row, command );
				}
			}
			
			// Pre-build the object to avoid creating new objects as much as we can during runtime
			foreach( var kvp in bgmTracks )
			{
				// Each category becomes one BackgroundAudioTrack whose music index starts at zero,
				// so its first music row plays first.
				this.bgTracks[ kvp.Key ] = new BackgroundAudioTrack( kvp.Key, kvp.Value.ToArray(), ambientTracks[ kvp.Key ] );
			}
		}
		#endregion //private_functions
	}
}
