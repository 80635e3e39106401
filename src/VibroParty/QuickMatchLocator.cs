/*
 * Searches for public two-player sessions on a thread-pool thread, then tries to join one of the
 * results. The constructor queues the search, LookupDone copies the found sessions into
 * AvailableSessions, TryToJoinSession picks and removes one candidate, and JoinDone either wraps
 * the joined session in a NetworkGameSession for the game or goes back to TryToJoinSession.
 * Game.QuickMatchLookupDone receives null when no candidate fits or the retries run out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

namespace VibroParty
{
	/// <summary>
	/// Start locating the two best quick matches, in a separate thread
	/// Join them and see if we're compatable.
	/// </summary>
	class QuickMatchLocator
	{
		/// <summary>
		/// Candidates not yet tried; each attempted session is removed, so a retry never picks the
		/// same one again.
		/// </summary>
		public List<AvailableNetworkSession> AvailableSessions;

		private Game1 Game;
		private int RetryCount;

		public QuickMatchLocator(Game1 game)
		{
			Game = game;
			System.Threading.ThreadPool.QueueUserWorkItem(
				new WaitCallback(BeginSearchThread));
		}

		protected void BeginSearchThread(object threadContext)
		{
			NetworkSessionProperties searchProperties = new NetworkSessionProperties();

			searchProperties[0] = (int)NetworkGameSession.SessionPrivacy.Public;
			NetworkSessionManager.BeginGameSearch(2, searchProperties, LookupDone);
		}

		public void JoinSession(AvailableNetworkSession session)
		{
			NetworkSessionManager.BeginJoinSession(session, JoinDone);
		}

		protected void LookupDone(IAsyncResult result)
		{
			AvailableNetworkSessionCollection availableSessions;
			try
			{
				availableSessions = NetworkSessionManager.EndGameSearch(result);
			}
			catch (Exception)
			{
				Game.ShowDismissableMessage("Unable to search for sessions.");
				return;
			}

			AvailableSessions = new List<AvailableNetworkSession>();

			foreach (AvailableNetworkSession session in availableSessions)
			{
				AvailableSessions.Add(session);
			}

			// Reset for each completed search, so every lookup gets its own retry allowance.
			RetryCount = 0;

			TryToJoinSession();
		}

		protected void TryToJoinSession()
		{
			AvailableNetworkSession proposedSession = null;
			foreach (AvailableNetworkSession session in AvailableSessions)
			{
				// A session qualifies only if its open public slots can hold every locally
				// signed-in gamer.
				if (session.OpenPublicGamerSlots >= Gamer.SignedInGamers.Count)
				{
					if (proposedSession == null)
						proposedSession = session;
					else if (proposedSession.OpenPublicGamerSlots < session.OpenPublicGamerSlots)
						proposedSession = session;
					else if (proposedSession.QualityOfService.AverageRoundtripTime
						> session.QualityOfService.AverageRoundtripTime)
						proposedSession = session;
				}
			}
			if (proposedSession == null)
			{
				Game.QuickMatchLookupDone(null);
				return;
			}
			AvailableSessions.Remove(proposedSession);
			JoinSession(proposedSession);
		}

		protected void JoinDone(IAsyncResult result)
		{
			try
			{
				NetworkSession session = NetworkSessionManager.EndJoinSession(result);

				NetworkGameSession game = new NetworkGameSession(Game, session);
				Game.QuickMatchLookupDone(game);
			}
			catch (NetworkSessionJoinException)
			{
				// After the first failed join, up to three more candidates are tried, so at most
				// four joins per search; exceptions other than NetworkSessionJoinException are not
				// caught here.
				if (RetryCount < 3)
				{
					RetryCount++;
					TryToJoinSession();
				}
				else
					Game.QuickMatchLookupDone(null);
			}
		}
	}
}
