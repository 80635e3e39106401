using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using VibroParty.Player;

namespace VibroParty
{
	/// <summary>
	/// This is a somewhat custom NetworkSession for xna, designed so that an "admin"
	/// player can go through and see at his/her leisure other players who join.
	/// </summary>
	class AdminGameSession : GameSession
	{
		List<string> GamersSeen;
		NetworkSession Session;

		StorageDevice Device;


		/// <summary>
		/// Seconds until the seen list is next written to storage. Update counts it down and resets
		/// it to 60 after each write.
		/// </summary>
		double StorageCountDown = 60;

		public AdminGameSession(Game1 game)
			: base(game, 1)
		{
			GamersSeen = new List<string>();
			NetworkSessionProperties props = new NetworkSessionProperties();
			// NetworkGameSession.SessionPrivacy only uses 0 and 1 for property 0, so 2 marks an
			// admin session. NetworkSessionManager's background search looks for exactly this
			// value.
			props[0] = 2;

			// One local gamer, and room for up to 31 gamers in all.
			Session = NetworkSession.Create(Game1.NetworkType, 1, 31, 0, props);
			Session.AllowJoinInProgress = true;
			Session.AllowHostMigration = false;

			Session.GamerJoined += new EventHandler<GamerJoinedEventArgs>(session_GamerJoined);

			// The selector completes on another thread. Until StorageSelected sets Device,
			// AttemptStorage writes nothing.
			Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, 
				StorageSelected, null);
		}

		protected void StorageSelected(IAsyncResult result)
		{
			Device = Guide.EndShowStorageDeviceSelector(result);
			if (Device == null)
				return;

			// Locking Device keeps this load from overlapping a periodic save, since both use the
			// same file.
			lock (Device)
			{
				StorageContainer Container = Device.OpenContainer("RemoteMasseuse");
				string path = Path.Combine(Container.Path, "gamersseen.txt");
				if (File.Exists(path))
				{
					FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read);
					StreamReader reader = new StreamReader(stream);
					while (!reader.EndOfStream)
					{
						string readln = reader.ReadLine();
						// GamerJoined can add tags while this callback runs, so both take this
						// lock. Duplicates are skipped, so each gamertag appears once.
						lock (GamersSeen)
							if (!GamersSeen.Contains(readln))
								GamersSeen.Add(readln);
					}
					stream.Close();
				}
				Container.Dispose();
			}
		}

		/// <summary>
		/// Stores our current know list of seen players, if we've already
		/// retrieved the storage device.
		/// This will enable us at some point in the future to bring who
		/// we've seen back up.
		/// </summary>
		protected void AttemptStorage()
		{
			if (Device != null)
			{
				lock (Device)
				{
					StorageContainer Container = Device.OpenContainer("RemoteMasseuse");
					string path = Path.Combine(Container.Path, "gamersseen.txt");

					FileStream stream;
					// Truncate replaces the previous list, so the file always holds the whole
					// current list.
					if (File.Exists(path))
						stream = File.Open(path, FileMode.Truncate, FileAccess.Write);
					else
						stream = File.Create(path);

					StreamWriter writer = new StreamWriter(stream);
					foreach (string readln in GamersSeen)
					{
						writer.WriteLine(readln);
					}

					// Closing the writer flushes its buffered lines before the container is
					// disposed.
					writer.Close();
					stream.Close();
					Container.Dispose();
				}
			}
		}

		/// <summary>
		/// This is the real goodness of this class - to show us who's seeing
		/// us (even when no players are on).  Most of player aspect of the
		/// class is vestigal.
		/// </summary>
		protected void session_GamerJoined(object sender, GamerJoinedEventArgs e)
		{
			// The local gamer also raises GamerJoined, so the host's own gamertag is counted.
			lock (GamersSeen)
				if (!GamersSeen.Contains(e.Gamer.Gamertag))
					GamersSeen.Add(e.Gamer.Gamertag);
		}

		public override void Update(GameTime gameTime)
		{
			//Update the network session
			if (Session != null)
				Session.Update();

			// This uses elapsed game time, so a write happens about every 60 seconds whatever the
			// frame rate.
			StorageCountDown -= gameTime.ElapsedGameTime.TotalSeconds;
			if (StorageCountDown <= 0)
			{
				AttemptStorage();
				StorageCountDown = 60;
			}

			base.Update(gameTime);
		}

		public override void Draw(GraphicsDevice device)
		{
			// The batch is created and disposed within this call, so none outlives the frame.
			SpriteBatch batch = new SpriteBatch(device);
			batch.Begin();
			batch.DrawString(Player.VibroPlayer.NameFont, "Gamertags seen: " + GamersSeen.Count,
				new Vector2(300, 300), Color.White);
			batch.End();
			batch.Dispose();
		}
	}
}
