/*
 * Builds the test harness: a loopback game server on a free port and a freshly booted device with
 * its own data folder. By default it also points the app at that server and launches it, and
 * Dispose shuts both down.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using com.evrenia.roedroid;
using GameServer;
using StandIn;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace ROEDroid.Tests
{
	/// <summary>The stand-in device with the app in a fresh data folder, and a game server on loopback.</summary>
	public sealed class Phone : IDisposable
	{
		public readonly Device Device;
		public readonly Server Server;
		public readonly string HostPort;

		public Phone (bool local = true, bool launch = true)
		{
			// Port 0 lets the system pick a free port, which is read and then released for the
			// server to take.
			var listener = new TcpListener (IPAddress.Loopback, 0);
			listener.Start ();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop ();
			Server = new Server (port);
			HostPort = "127.0.0.1:" + port;
			Device = Device.Boot (typeof (Settings).Assembly, Path.Combine (Path.GetTempPath (), "roedroid-test-" + Guid.NewGuid ().ToString ("N")));
			if (local) {
				Settings.Target = Settings.TargetEnum.Local;
				Settings.LocalUrl = HostPort;
			}
			if (launch) Launch ();
		}

		public void Launch ()
		{
			Device.Launch ();
			Device.Idle ();
		}

		public ROEWebView Main { get { return (ROEWebView)Device.Find ("_mainwebview"); } }

		/// <summary>
		/// The list is copied under its own lock, giving the test a snapshot to check.
		/// </summary>
		public string[] Requests { get { lock (Server.Requests) return Server.Requests.ToArray (); } }

		public bool Logged (string text) { lock (Device.Logcat) return Device.Logcat.Any (l => l.Contains (text)); }

		public void Dispose ()
		{
			Device.Shutdown ();
			Server.Stop ();
		}
	}
}
