using System;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace VibroParty
{
	/// <summary>
	/// XNA GS still has lots of little traps and race conditions that make
	/// managing network sessions difficult.  This class keeps track of what's
	/// going on to keep things from colliding.
	/// </summary>
	static class NetworkSessionManager
	{
		/// <summary>
		/// This object is used for locking access to the CurrentSession.
		/// 
		/// Several multithreaded routines here can shift around the
		/// CurrentSession object, and cause null reference errors if they hit
		/// at the wrong time.  So it has to lock with a common object, to
		/// ensure when something is accessing the CurrentSession object no
		/// other thread can attempt it.
		/// </summary>
		static object CurrentSessionLock = new object();
		/// <summary>
		/// True between a Begin call and its End. While it is set, BeginGameSearch,
		/// BeginJoinSession and BeginCreate do nothing, and their callbacks never run.
		/// BeginJoinInvited ignores the flag.
		/// </summary>
		static bool SearchOrJoinOn = false;
		static public NetworkSession CurrentSession = null;
		/// <summary>
		/// Stops BackgroundThread. Every Begin call sets it, so any session action ends the
		/// background visit.
		/// </summary>
		static public bool BackgroundDone = false;

		/// <summary>
		/// Look for games that are currently running on the network.
		/// This is primarily needed to deal with the "canceled search" problem
		/// noted on the XNA SDK page, but it's also necessary if some non-game
		/// player on the network ends up setting up a game that needs an
		/// admin before that player can do so.
		/// </summary>
		static public void DoBackgroundSession()
		{
			System.Threading.ThreadPool.QueueUserWorkItem(
				new WaitCallback(BackgroundThread)
				);
		}

		static void BackgroundThread(object threadContext)
		{
			// Retries once a second until a session exists or one attempt has been made.
			while (!BackgroundDone)
			{
				lock (CurrentSessionLock)
				{
					if (CurrentSession != null)
					{
						BackgroundDone = true;
					}
					else
					{
						bool success = false;
						// Succeeds only if at least one gamer is signed in and every signed-in
						// gamer may play online. With no gamers signed in it retries next second.
						foreach (SignedInGamer g in Gamer.SignedInGamers)
						{
							if (g.Privileges.AllowOnlineSessions)
								success = true;
							else
							{
								success = false;
								break;
							}
						}
						if (success)
						{
							try
							{
								NetworkSessionProperties np = new NetworkSessionProperties();
								// Property 0 equal to 2 finds only admin sessions.
								np[0] = 2;

								AvailableNetworkSessionCollection sessions =
									NetworkSession.Find(Game1.NetworkType, 1, np);
								// Set before joining, so there is exactly one attempt whether or
								// not a session is found.
								BackgroundDone = true;
								if (sessions.Count > 0)
								{
									// Joining and disposing at once is enough for the admin
									// session to record the visiting gamertags.
									NetworkSession session = NetworkSession.Join(sessions[0]);
									session.Dispose();
									session = null;
									BackgroundDone = true;
								}
							}
							catch (Exception)
							{
								// A failed find or join also ends the visit, with no retry.
								BackgroundDone = true;
							}
						}
					}
				}
				// Sleeps outside the lock, so Begin calls can take it between attempts.
				System.Threading.Thread.Sleep(1000);
			}
		}

		static public void BeginGameSearch(int numPlayers, NetworkSessionProperties searchProperties,
			AsyncCallback callback)
		{
			// A Begin call can still wait on the lock while the background thread is inside a
			// blocking Find or Join.
			BackgroundDone = true;
			lock (CurrentSessionLock)
			{
				// Any existing session is disposed first, so callers must not keep using
				// CurrentSession after this.
				ClearExistingSession();
				if (!SearchOrJoinOn)
				{
					SearchOrJoinOn = true;
					NetworkSession.BeginFind(Game1.NetworkType, numPlayers, searchProperties,
						callback, null);
				}
			}
		}

		static public AvailableNetworkSessionCollection EndGameSearch(IAsyncResult result)
		{
			AvailableNetworkSessionCollection ret = null;
			lock (CurrentSessionLock)
			{
				ClearExistingSession();
				// Cleared before EndFind, so a search that throws does not block later Begin
				// calls.
				SearchOrJoinOn = false;
				ret = NetworkSession.EndFind(result);
			}
			return ret;
		}

		static public void BeginJoinSession(AvailableNetworkSession session, AsyncCallback callback)
		{
			BackgroundDone = true;
			lock (CurrentSessionLock)
			{
				ClearExistingSession();
				if (!SearchOrJoinOn)
				{
					SearchOrJoinOn = true;
					NetworkSession.BeginJoin(session, callback, null);
				}
			}
		}

		static public NetworkSession EndJoinSession(IAsyncResult result)
		{
			lock (CurrentSessionLock)
			{
				ClearExistingSession();
				SearchOrJoinOn = false;
				CurrentSession = NetworkSession.EndJoin(result);
			}
			return CurrentSession;
		}

		static public void BeginJoinInvited(AsyncCallback callback)
		{
			BackgroundDone = true;
			lock (CurrentSessionLock)
			{
				ClearExistingSession();
				SearchOrJoinOn = true;
				NetworkSession.BeginJoinInvited(1, callback, null);
			}
		}

		static public NetworkSession EndJoinInvited(IAsyncResult result)
		{
			lock (CurrentSessionLock)
			{
				ClearExistingSession();
				SearchOrJoinOn = false;
				CurrentSession = NetworkSession.EndJoinInvited(result);
			}
			return CurrentSession;
		}

		static public void BeginCreate(NetworkSessionType type, int localPlayers, int maxPlayers,
			NetworkSessionProperties sessionProperties, AsyncCallback callback)
		{
			BackgroundDone = true;
			lock (CurrentSessionLock)
			{
				ClearExistingSession();
				if (!SearchOrJoinOn)
				{
					// If BeginCreate throws, the flag stays clear. The held lock makes EndCreate
					// wait until the flag is set.
					NetworkSession.BeginCreate(type, localPlayers, maxPlayers,
						0, sessionProperties, callback, null);
					SearchOrJoinOn = true;
				}
			}
		}

		static public NetworkSession EndCreate(IAsyncResult result)
		{
			lock (CurrentSessionLock)
			{
				ClearExistingSession();
				SearchOrJoinOn = false;
				CurrentSession = NetworkSession.EndCreate(result);
			}
			return CurrentSession;
		}

		/// <summary>
		/// Just dispose of the session, but do it safely in a multithreaded
		/// environment.  (CurrentSessionLock must be acquired first)
		/// </summary>
		static private void ClearExistingSession()
		{
			// Clearing also ends the background visit.
			BackgroundDone = true;
			if (CurrentSession != null)
			{
				CurrentSession.Dispose();
				CurrentSession = null;
			}
		}
	}
}
