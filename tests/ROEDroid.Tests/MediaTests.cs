/*
 * Checks the app's sound through the bridge names the page calls via Device.Js: the music and
 * effects switches, the effects volume, and what pausing, resuming and leaving do to the player
 * and sound pool. Choices made here must survive closing and relaunching.
 */
using System.Linq;
using com.evrenia.roedroid;
using Xunit;

namespace ROEDroid.Tests
{
	public class MediaTests
	{
		[Fact]
		public void MusicFollowsThePagesChoiceAndTheNextLaunchRemembersIt ()
		{
			using (var phone = new Phone ()) {
				Assert.Equal (true, phone.Device.Js ("isMusicPlaying"));
				phone.Device.Js ("playMusic", "false");
				Assert.Equal (false, phone.Device.Js ("isMusicPlaying"));
				Assert.Null (phone.Device.Music);
				// Closing and launching again shows that the off switch was stored, not just
				// applied.
				phone.Device.OptionsMenu ("close");
				phone.Launch ();
				Assert.Null (phone.Device.Music);
				phone.Device.Js ("playMusic", "true");
				Assert.Equal (true, phone.Device.Js ("isMusicPlaying"));
				Assert.True (phone.Device.Music.Looping);
				phone.Device.OptionsMenu ("close");
				phone.Launch ();
				Assert.Equal ("m_01A_underscore_loop", phone.Device.Music.Name);
			}
		}

		[Fact]
		public void EffectsPlayByIdOnlyInRangeAndOnlyWhileOn ()
		{
			using (var phone = new Phone ()) {
				// Sounds are recorded as "sound id name volume:left/right"; id 3 plays at full
				// volume, while 0 and 12 fall outside the accepted ids and add nothing, and only
				// 12 is logged.
				phone.Device.Js ("playSFX", "3");
				Assert.Equal ("sound 3 sfx_event_levelup volume:1.00/1.00", phone.Device.Sounds.Single ());
				phone.Device.Js ("playSFX", "0");
				phone.Device.Js ("playSFX", "12");
				Assert.True (phone.Logged ("PlaySFX: invalid id:12"));
				Assert.Single (phone.Device.Sounds);
				phone.Device.Js ("sfx", "false");
				Assert.Equal (false, phone.Device.Js ("isSFXOn"));
				phone.Device.Js ("playSFX", "1");
				Assert.Single (phone.Device.Sounds);
			}
		}

		[Fact]
		public void VolumeKeysStepTheEffectsVolumeWithinZeroAndOne ()
		{
			using (var phone = new Phone ()) {
				// One step takes 1.00 to 0.95; two steps up from there stop at 1.0, and 21 steps
				// down from 1.0 go 20 steps to 0.0 plus one more that must keep it there.
				phone.Device.Key ("VolumeDown");
				phone.Device.Js ("playSFX", "11");
				Assert.Equal ("sound 11 sfx_ui_action_open volume:0.95/0.95", phone.Device.Sounds.Last ());
				phone.Device.Key ("VolumeUp");
				phone.Device.Key ("VolumeUp");
				Assert.Equal (1.0f, Settings.Volume);
				for (var i = 0; i < 21; i++) phone.Device.Key ("VolumeDown");
				Assert.Equal (0.0f, Settings.Volume);
				phone.Device.Js ("playSFX", "1");
				Assert.EndsWith ("volume:0.00/0.00", phone.Device.Sounds.Last ());
			}
		}

		[Fact]
		public void PauseStopsTheMusicAndResumeStartsItOnce ()
		{
			using (var phone = new Phone ()) {
				phone.Device.Pause ();
				Assert.Null (phone.Device.Music);
				phone.Device.Resume ();
				Assert.True (phone.Device.Music.IsPlaying);
				// Playing is logged at launch and on the first resume; after this pause one resume
				// logs a third time and the extra resume logs nothing, giving 3.
				phone.Device.Pause ();
				phone.Device.Resume ();
				phone.Device.Resume ();
				Assert.Equal (3, phone.Device.Logcat.Count (l => l.Contains ("MediaPlayer: playing")));
			}
		}

		[Fact]
		public void LeavingTheAppStopsTheMusicAndReleasesTheSoundPool ()
		{
			using (var phone = new Phone ()) {
				phone.Device.OptionsMenu ("close");
				Assert.Empty (phone.Device.Stack);
				Assert.Null (phone.Device.Music);
				Assert.True (phone.Logged ("SoundPool: released"));
				// Leaving stops the music without turning the stored music switch off.
				Assert.True (Settings.Music);
			}
		}
	}
}
