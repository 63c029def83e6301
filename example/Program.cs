// The host's part: boots the stand-in device with the app, launches it, then reads one command a
// line from stdin: a person's touches, the page's script and the push server's messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using com.evrenia.roedroid;
using StandIn;

static class Program
{
	static void Main (string[] args)
	{
		// Without --data, each run gets a fresh folder, so the device starts with no saved
		// preferences. Passing the same --data folder again keeps them.
		var data = Path.Combine (Path.GetTempPath (), "roedroid-" + Guid.NewGuid ().ToString ("N"));
		string localUrl = null;
		// Flags are read as name-value pairs. An unknown name is skipped along with its value, a
		// trailing name with no value is ignored, and a repeated flag keeps its last value.
		for (var i = 0; i + 1 < args.Length; i += 2) {
			if (args[i] == "--local-url") localUrl = args[i + 1];
			if (args[i] == "--data") data = args[i + 1];
		}
		var device = Device.Boot (typeof (Settings).Assembly, data);
		// The local target is set after Boot but before Launch, so the app's first activity
		// already sees it.
		if (localUrl != null) {
			Settings.Target = Settings.TargetEnum.Local;
			Settings.LocalUrl = localUrl;
		}
		device.Launch ();
		device.Idle ();
		Console.Write (device.Screen ());
		string line;
		while ((line = Console.ReadLine ()) != null) {
			// A double-quoted run becomes one word without its quotes: type url "a b" gives the
			// three words type, url and a b.
			var words = Regex.Matches (line.Trim (), "\"([^\"]*)\"|(\\S+)").Select (m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray ();
			if (words.Length == 0) continue;
			// Holds the raw text after the command word, with inner spaces kept, for commands that
			// take a whole line such as link and console.
			var rest = line.Trim ().Substring (words[0].Length).Trim ();
			try {
				switch (words[0]) {
				case "screen": Console.Write (device.Screen ()); break;
				case "link": device.Link (rest); break;
				case "open": device.Open (rest); break;
				case "close": device.Close (); break;
				case "js": device.Js (words[1], words.Skip (2).ToArray ()); break;
				case "console": device.PageConsole (rest); break;
				case "quota": device.DatabaseQuota (long.Parse (words[1])); break;
				case "appcache": device.AppCacheQuota (long.Parse (words[1])); break;
				case "tap": device.Tap (); break;
				case "menu": device.OptionsMenu (words.Length > 1 ? words[1] : null); break;
				case "key": device.Key (words[1]); break;
				case "type": device.TypeText (words[1], string.Join (" ", words.Skip (2))); break;
				case "click": device.Click (words[1]); break;
				case "button": device.PressButton (words[1] == "positive"); break;
				case "push": device.Push (Extras (words.Skip (1))); break;
				case "notification": device.TapNotification (int.Parse (words[1])); break;
				case "shortcut": device.Shortcut (); break;
				case "pause": device.Pause (); break;
				case "resume": device.Resume (); break;
				case "online": device.Online = true; break;
				case "offline": device.Online = false; break;
				case "launch": device.Launch (); break;
				case "quit": device.Quit (); return;
				default: Console.WriteLine ("unknown command: " + words[0]); break;
				}
			} catch (Exception e) {
				// A bad or missing argument ends only this command. A missing word, for example,
				// shows up as an index error, and the loop then reads the next line.
				Console.WriteLine ("error: " + e.Message);
			}
			// Waits for queued and worker actions so that the next command sees their effects.
			device.Idle ();
		}
	}

	/// <summary>KEY=VALUE pairs; a word without '=' goes on with the value before it.</summary>
	static Dictionary<string, string> Extras (IEnumerable<string> words)
	{
		// For example, push msg=hello world id=3 gives msg "hello world" and id "3". Words before
		// the first pair are dropped, and a word that starts with '=' counts as a continuation.
		var extras = new Dictionary<string, string> ();
		string key = null;
		foreach (var w in words) {
			var eq = w.IndexOf ('=');
			if (eq > 0) extras[key = w.Substring (0, eq)] = w.Substring (eq + 1);
			else if (key != null) extras[key] += " " + w;
		}
		return extras;
	}
}
