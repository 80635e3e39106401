using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using VibroParty.Player;

namespace VibroParty
{
    /// <summary>
    /// A GameSession played over a NetworkSession, where every gamer in the session
    /// is a NetworkVibroPlayer.
    /// </summary>
    public class NetworkGameSession : GameSession
    {
        /// <summary>
        /// Stored as session property 0, so that searches can ask for public sessions only.
        /// </summary>
        public enum SessionPrivacy
        {
            /// <summary>
            /// Public is stored as 0 and Private as 1.
            /// </summary>
            Public,
            Private
        }

        protected NetworkSession Session;

        /// <summary>
        /// Hosts a new session, and tells the game once it is made.
        /// </summary>
        public NetworkGameSession(Game1 game, int maxPlayers, NetworkSessionType sessionType, SessionPrivacy privacy)
            : base(game, maxPlayers)
        {
            NetworkSessionProperties sessionProperties = new NetworkSessionProperties();
            sessionProperties[0] = (int)privacy;
            // Creation finishes on another thread in CreateDone. Until then Session is null, which
            // Update and Dispose check for.
            NetworkSessionManager.BeginCreate(sessionType, 1, maxPlayers, sessionProperties, new AsyncCallback(CreateDone));
        }

        /// <summary>
        /// Plays in a session that was joined.
        /// </summary>
        public NetworkGameSession(Game1 game, NetworkSession session)
            : base(game, session.MaxGamers)
        {
            SetSession(session);
        }

        protected void CreateDone(IAsyncResult result)
        {
            // If EndCreate throws, the player sees a message and SessionCreated is never called.
            try
            {
                SetSession(NetworkSessionManager.EndCreate(result));
            }
            catch (Exception)
            {
                Game.ShowDismissableMessage("Unable to create session.");
                return;
            }
            Game.SessionCreated(this);
        }

        protected void SetSession(NetworkSession session)
        {
            Session = session;
            // XNA raises these events from Session.Update, so attaching them here means no join or
            // leave is missed.
            Session.GamerJoined += new EventHandler<GamerJoinedEventArgs>(session_GamerJoined);
            Session.GamerLeft += new EventHandler<GamerLeftEventArgs>(session_GamerLeft);
        }

        protected void session_GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            AddPlayer(new NetworkVibroPlayer(e.Gamer, Game));
        }

        protected void session_GamerLeft(object sender, GamerLeftEventArgs e)
        {
            // This relies on the gamer's Tag holding its VibroPlayer. The cast throws if Tag holds
            // anything else.
            RemovePlayer((VibroPlayer)e.Gamer.Tag);
        }

        public override void Update(GameTime gameTime)
        {
            if (Session != null)
                Session.Update();

            base.Update(gameTime);
        }

        public override void Dispose()
        {
            // Session is still null if creation failed or never completed.
            if (Session != null)
                Session.Dispose();
            base.Dispose();
        }
    }
}
