/*
 * Plays short sound effects through a SoundPool and one looping background track through a
 * MediaPlayer, reading and writing the on/off and volume settings in Settings. The constructor
 * maps each Sfxs id to a raw resource and loads every effect into the pool, and PlaySFX looks up
 * the pool's sound id for an effect. Music is created when it starts and released when it stops.
 * PauseMusic and ResumeMusic share a flag, so a resume restarts only music that a pause stopped.
 * Dispose releases the pool; StopMusic releases the music player.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Media;
using Java.IO;

namespace com.evrenia.roedroid
{
	/// <summary>
	/// Sound effect ids as the pages pass them to PlaySFX, from 1.
	/// </summary>
	public enum Sfxs
	{
		/// <summary>
		/// The values run from 1 to 11 without gaps, and PlaySFX's range check relies on that; a
		/// new effect needs the next number and an entry in the Media constructor.
		/// </summary>
		UI_ACTIO_CLICK = 1, EVENT_DEATH, EVENT_LEVELUP, EVENT_REWARD, EVENT_SPELL, EVENT_VICTORY,
		MENUEXIT, BUILDING_ENTER, UI_ACTION_SWIPE, UI_ACTION_SCROLL, UI_ACTION_OPEN
	}

	class Media : IDisposable
	{
        private class SoundEffect
        {
            #region Variables Declaration

            /// <summary>
            /// Starts at 0 and is replaced by the id that SoundPool.Load returns.
            /// </summary>
            public int SoundId { get; set; }
            public int ResourceId { get; set; }
            public string Description { get; set; }

            #endregion
        }

		#region Variable Declaration

		public const float RATE = 1.0f;
		public const float MAXVOLUME = 1.0f;
		public const float MINVOLUME = 0.0f;
		/// <summary>
		/// The volume step per key press, so 20 presses cover the whole range from 0 to 1.
		/// </summary>
		public const float VOLUMEINC = 0.05f;

		Context _ctx;

		SoundPool _soundPool;
        Dictionary<int, SoundEffect> _sfxs;

        MediaPlayer _music;
		/// <summary>
		/// Set only when PauseMusic stops music that was playing, so ResumeMusic does not start
		/// music that was already off.
		/// </summary>
		bool _resumeMusic = false;

		#endregion

		#region Constructor,Dispose

		public Media(Context ctx)
		{
            _sfxs = new Dictionary<int, SoundEffect>
                {
                    // UI ACTION CLICK
                    {(int)Sfxs.UI_ACTIO_CLICK,  new SoundEffect(){ SoundId = 0, ResourceId = Resource.Raw.sfx_ui_action_click, Description = "sfx_ui_action_click.ogg" }},
                    {(int)Sfxs.EVENT_DEATH,     new SoundEffect(){ SoundId = 0, ResourceId = Resource.Raw.sfx_event_defeat, Description = "sfx_event_defeat.ogg" }},
                    {(int)Sfxs.EVENT_LEVELUP,   new SoundEffect(){ SoundId=0, ResourceId=Resource.Raw.sfx_event_levelup, Description="sfx_event_levelup.ogg" }},
                    {(int)Sfxs.EVENT_REWARD,    new SoundEffect(){ SoundId=0, ResourceId=Resource.Raw.sfx_event_reward, Description="sfx_event_reward.ogg" }},
                    {(int)Sfxs.EVENT_SPELL,     new SoundEffect(){ SoundId = 0, ResourceId = Resource.Raw.sfx_event_spell, Description = "sfx_event_spell.ogg" }},
                    {(int)Sfxs.EVENT_VICTORY,   new SoundEffect(){ SoundId = 0, ResourceId = Resource.Raw.sfx_event_victory, Description = "sfx_event_victory.ogg" }},
                    {(int)Sfxs.MENUEXIT,        new SoundEffect(){ SoundId = 0, ResourceId = Resource.Raw.sfx_menu_exit, Description = "sfx_menu_exit.ogg" }},
                    {(int)Sfxs.BUILDING_ENTER,  new SoundEffect(){ SoundId = 0, ResourceId = Resource.Raw.sfx_building_enter, Description = "sfx_building_enter.ogg" }},
                    {(int)Sfxs.UI_ACTION_SWIPE, new SoundEffect(){ SoundId=0, ResourceId=Resource.Raw.sfx_ui_action_swipe, Description="sfx_ui_action_swipe.ogg" }},
                    {(int)Sfxs.UI_ACTION_SCROLL,new SoundEffect(){ SoundId=0, ResourceId=Resource.Raw.sfx_ui_action_scroll, Description="sfx_ui_action_scroll.ogg" }},
                    {(int)Sfxs.UI_ACTION_OPEN,  new SoundEffect(){ SoundId=0, ResourceId=Resource.Raw.sfx_ui_action_open, Description="sfx_ui_action_open.ogg" }},
                };
            
            _ctx = ctx;

			this.InitSFX(ctx);
		}

		public void Dispose()
		{
			this.UninitSFX();
		}

		#endregion

		#region Properties

		public float Volume { get; private set; }

		#endregion

		#region SFX

		private void InitSFX(Context ctx)
		{
			Log.Info(this, "InitSFX");
            // The pool's stream limit equals the number of effects, so up to 11 effects can sound
            // at the same time.
            _soundPool = new SoundPool(_sfxs.Count, Android.Media.Stream.Music, 0);

            foreach (KeyValuePair<int, SoundEffect> sfx in _sfxs)
			{
                // Loading is asynchronous, so a Play call made before an effect finishes loading
                // may give no sound.
                sfx.Value.SoundId = _soundPool.Load(ctx, sfx.Value.ResourceId, 1);
			}

			// The cached Volume starts from the stored setting, and VolumeUp and VolumeDown keep
			// it in step with that setting.
			this.Volume = Settings.Volume;
		}

		private void UninitSFX()
		{
			Log.Info(this, "UninitSFX");
			if (_soundPool != null)
			{
				_soundPool.Release();
				_soundPool = null;
			}
		}

		public void SFX(bool on)
		{
			Settings.SFX = on;
		}
	
		public void PlaySFX(int sfx)
		{
			if (Settings.SFX)
			{
                // Rejects ids outside 1..Count: for example, 0 or 12 is logged and ignored.
                if(sfx <= 0 || sfx > _sfxs.Count) {
					Log.Info(this, string.Format("PlaySFX: invalid id:{0}", sfx));
                    return;
                }

                Log.Info(this, string.Format("PlaySFX: id:{0} nm:{1}", sfx, _sfxs[sfx].Description));
				try
				{
					// Left and right both use Volume; priority 1 and loop 0 play the effect once
					// at normal rate.
					if (_soundPool != null) _soundPool.Play(_sfxs[sfx].SoundId, Volume, Volume, 1, 0, RATE);
				}
				catch (System.Exception ex)
				{
					Log.Error(Log.ErrorClassEnum.NONFATAL, this, string.Format("PlaySFX: {0}", sfx), ex);
				}
			}
		}

		#endregion

		#region Sound Controls

		public void VolumeUp()
		{
			Log.Info(this, "OnKeyDown: VolumeUp");
			// Example: 0.95 + 0.05 gives about 1.0, and any overshoot past MAXVOLUME is clamped
			// back to 1.0.
			Settings.Volume += VOLUMEINC;
			if (Settings.Volume > MAXVOLUME)
			{
				Settings.Volume = MAXVOLUME;
			}
			this.Volume = Settings.Volume;
			Log.Info(this, "Volume Up: new volume: " + Settings.Volume.ToString());
		}

		public void VolumeDown()
		{
			Log.Info(this, "OnKeyDown: VolumeDown");
			Settings.Volume -= VOLUMEINC;
			if (Settings.Volume < MINVOLUME)
			{
				Settings.Volume = MINVOLUME;
			}
			this.Volume = Settings.Volume;
			Log.Info(this, "Volume down: new volume: " + Settings.Volume.ToString());
		}

		#endregion

		#region MEDIA
		
		/// <summary>
		/// Saves the choice in Settings before acting and returns the requested state, not whether
		/// playback actually started.
		/// </summary>
		public bool PlayMusic(bool play)
		{
			Log.Info(this, "PlayMusic: play: " + play.ToString());
            Settings.Music = play;

			if (play)
            {
                StartMusic();
            }
			else
			{
				StopMusic();
			}
			return play;
		}

		public bool isMusicPlaying()
		{
			Log.Info(this, "isMusicPlaying");
			return (_music != null && _music.IsPlaying);
		}

		void StartMusic()
		{
			Log.Info(this, "StartMusic");
			try
			{
				// An existing player is left alone, so a second start neither restarts nor
				// duplicates the track.
				if (_music == null)
				{
					_music = MediaPlayer.Create(_ctx, Resource.Raw.m_01A_underscore_loop);
					_music.SetAudioStreamType(Android.Media.Stream.Music);
					_music.Looping=true;
                    _music.Start();
				}
			}
			catch (System.Exception ex)
			{
				Log.Error(Log.ErrorClassEnum.NONFATAL, this, "StartMusic", ex);
			}
		}

		public void PauseMusic()
		{
			Log.Info(this, "PauseMusic");
			try
			{
				if ((_music != null) && (_music.IsPlaying))
				{
					// Because StopMusic releases the player, ResumeMusic later creates a new one,
					// and the track plays again from its beginning.
					_resumeMusic = true;
					this.StopMusic();
				}
			}
			catch (System.Exception ex)
			{
				Log.Error(Log.ErrorClassEnum.NONFATAL, this, "PauseMusic", ex);
			}
		}

		public void ResumeMusic()
        {
			Log.Info(this, "ResumeMusic");
			try
			{
				if (_resumeMusic)
				{
					_resumeMusic = false;
					this.StartMusic();
				}
			}
			catch (System.Exception ex)
			{
				Log.Error(Log.ErrorClassEnum.NONFATAL, this, "ResumeMusic", ex);
			}
		}

		/// <summary>
		/// Stop then Release frees the player, and setting the field to null lets StartMusic create
		/// a fresh one.
		/// </summary>
		public void StopMusic()
		{
			Log.Info(this, "StopMusic");
			try
            {
				if (_music != null)
				{
					_music.Stop();
					_music.Release();
					_music = null;
				}
			}
			catch (System.Exception ex)
			{
				Log.Error(Log.ErrorClassEnum.NONFATAL, this, "StopMusic", ex);
			}
		}

		#endregion
	}
}
