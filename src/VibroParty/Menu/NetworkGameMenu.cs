/*
 * Lists network sessions as menu entries: each found session becomes an item that joins it, and a
 * leading Host item is always present. UpdateAvailableGames shows a placeholder list and starts an
 * asynchronous search from a thread-pool thread. SearchDone receives the result and rebuilds the
 * list through SetAvailableGames. Because that callback can rebuild Items off the drawing thread,
 * the rebuilding methods and Draw all lock Items. While Searching is true, the menu cannot be
 * closed and the Create new session entry is left out.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using VibroParty.Player;

namespace VibroParty.Menu
{
    class NetworkGameMenuItem : MenuItem
    {
        private Game1 Game;
        private AvailableNetworkSession Session;

        public NetworkGameMenuItem(AvailableNetworkSession session, Game1 game, SpriteFont font)
            : base(session == null ? "Host" : session.HostGamertag, null, font)
        {
            Game = game;
            Session = session;
            // Only real sessions get a selection action; the Host entry has none, so its null game
            // is never used by JoinGame.
            SelectionDelegate = Session == null ? null : (MenuItemSelected)JoinGame;
            if (Game1.AdminMode && session != null)
            { 
                Text += " (";
                // Slot 0 of the session properties holds the privacy value written by
                // BeginSearchThread; e.g. a public session with two gamers shows the host gamertag
                // followed by "(public 2)".
                Text += session.SessionProperties[0] == (int)NetworkGameSession.SessionPrivacy.Public ? "public" : " private";
                Text += " " + session.CurrentGamerCount + ")";
            }
        }

        protected void JoinGame()
        {
            Game.JoinNetworkSession(Session);
        }
    }

    class NetworkGameSelectMenu : MenuSystem
    {
        /// <summary>
        /// Sets the list length before the two trailing action entries; the Host item counts toward
        /// it.
        /// </summary>
        protected static int MaxItems = 10;

        protected Game1 Game;

        protected bool Searching;

        public NetworkGameSelectMenu(Game1 game, InputManager inputManager, SpriteFont font, Rectangle position, MenuAborted abortMethod)
            : base(inputManager, font, position, abortMethod)
        {
            Game = game;
            Searching = false;
        }

        protected override void CloseMenu()
        {
            if (!Searching) base.CloseMenu();
        }

        public void UpdateAvailableGames()
        {
            lock (Items)
            {
                Searching = true;
                ActiveItem = 0;
                Items.Clear();
                AddItem(new NetworkGameMenuItem(null, null, Font));
                AddItem("Searching...", null);
                AddTypicalItems();
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.BeginSearchThread));
            }
        }

        protected void BeginSearchThread(object threadContext)
        {
            NetworkSessionProperties sessionProperties = new NetworkSessionProperties();
            sessionProperties[0] = (int)NetworkGameSession.SessionPrivacy.Public;
            // In admin mode no property filter is passed, so private sessions are listed too;
            // otherwise only sessions whose slot 0 equals Public match.
            NetworkSessionManager.BeginGameSearch(1, Game1.AdminMode ? null : sessionProperties, SearchDone);
        }

        protected void SearchDone(IAsyncResult result)
        {
            AvailableNetworkSessionCollection SearchResult;
            try
            {
                SearchResult = NetworkSessionManager.EndGameSearch(result);
            }
            catch (Exception)
            {
                Searching = false;
                Game.ReturnToMainMenu();
                Game.ShowDismissableMessage("Unable to search for sessions.");
                return;
            }
            // Searching is cleared before rebuilding so that AddTypicalItems includes the Create
            // new session entry.
            Searching = false;
            SetAvailableGames(SearchResult);
        }

        public void SetAvailableGames(AvailableNetworkSessionCollection sessions)
        {
            lock (Items)
            {
                ActiveItem = 0;
                Items.Clear();
                AddItem(new NetworkGameMenuItem(null, null, Font));
                foreach (AvailableNetworkSession session in sessions)
                {
                    // Stops at MaxItems including the Host item, so at most nine sessions show;
                    // twelve found sessions yield Host plus nine.
                    if (Items.Count == MaxItems) break;
                    AddItem(new NetworkGameMenuItem(session, Game, Font));
                }
                if (sessions.Count == 0)
                {
                    AddItem("No sessions found.", null);
                }
                AddTypicalItems();
            }
        }

        protected void AddTypicalItems()
        {
            // Pads with '---' rows passed false up to MaxItems, so the action entries stay in a
            // fixed place; with no sessions, Host and 'No sessions found.' get eight padding rows.
            for (int i = Items.Count; i < MaxItems; i++)
            {
                AddItem("---", null, false);
            }
            if (!Searching) AddItem("Create new session", new MenuItemSelected(Game.NewPublicNetworkSession));
            AddItem("Back to Main Menu", new MenuItemSelected(Game.ReturnToMainMenu));
        }

        public override void Draw(GraphicsDevice graphicsDevice)
        {
            lock (Items)
            {
                if (Items.Count > 0)
                {
                    // Moves ActiveItem forward past non-selectable rows; on reaching the end, it
                    // returns to 0 and stops without checking that item again.
                    while (!Items[ActiveItem].Selectable)
                    {
                        ActiveItem++;
                        if (ActiveItem == Items.Count)
                        {
                            ActiveItem = 0;
                            break;
                        }
                    }
                }
                // A SpriteBatch is created and disposed on every call; the stretched pixel
                // texture, tinted black at alpha 220, darkens the menu area before the items are
                // drawn over it.
                SpriteBatch spriteBatch = new SpriteBatch(graphicsDevice);
                spriteBatch.Begin();

                Color TrueBlack = Color.Black;
                TrueBlack.A = 220;
                spriteBatch.Draw(VibroPlayer.PixelTexture, Position, TrueBlack);
                Draw(spriteBatch);
                spriteBatch.End();
                spriteBatch.Dispose();
            }
        }
    }
}
