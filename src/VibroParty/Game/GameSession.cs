/*
 * Abstract base for a session that holds a fixed number of player slots, lays them out as a grid
 * of screen cells, and passes per-frame Update and Draw to whichever slots are filled. The
 * constructor works out the grid and the cell rectangles once from the slot count, subscribes to
 * the static sign-in and sign-out events, and sets the trial and input-suppression counters.
 * Sign-out frees the slot of the local player on that pad, and sign-in attaches the new gamer to
 * the local player with the same pad index. Dispose unsubscribes both handlers and has to be
 * called when the session ends.
 */
using System;
using System.Collections.Generic;
using VibroParty.Player;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace VibroParty
{
    public abstract class GameSession
    {
        protected int MaxPlayers;
        protected VibroPlayer[] Players;

        protected Int32 GridHeight, GridWidth;
        private List<Rectangle> GridRectangles;
        protected Int32 SquareWidth, SquareHeight;

        protected Game1 Game;

        public GameSession(Game1 game, int maxPlayers)
        {
            this.Game = game;
            this.MaxPlayers = maxPlayers;
            this.Players = new VibroPlayer[maxPlayers];

            //setup grid for drawing messages
            GridHeight = (int)Math.Sqrt(MaxPlayers);
            // The grid is the integer square root by the quotient, so 4 slots give a 2 by 2 grid
            // and 8 slots give height 2 (sqrt 2.83 truncated) and width 4.
            GridWidth = MaxPlayers / GridHeight;

            GridRectangles = new List<Rectangle>();
            // The cells split a 1024 by 550 area whose top-left corner is at (128, 72); with 4
            // slots each cell is 512 by 275.
            SquareWidth = 1024 / GridWidth;
            SquareHeight = 550 / GridHeight;
            for (int i = 0; i < MaxPlayers; i++)
            {
                // Cells are filled row by row: i % GridWidth is the column and i / GridWidth the
                // row, so with width 2, slot 3 lands at column 1, row 1, which is (640, 347).
                GridRectangles.Add(new Rectangle(
                    128 + SquareWidth * (i % GridWidth),
                    72 + SquareHeight * (i / GridWidth),
                    SquareWidth,
                    SquareHeight));
            }

            //setup the events for informing me of signing in/out, which might come as separate requests
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(session_SignedOut);
            // These are static events, so the session stays subscribed, and reachable through
            // them, until Dispose removes the same handlers.
            SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(session_SignedIn);

            //if in trial mode we have 60 vibration seconds
            if (Guide.IsTrialMode)
            {
                Game1.TrialCounter = 60;
            }

            InputManager.SuppressInputCounter = 500;
        }

        public virtual void Dispose()
        {
            SignedInGamer.SignedOut -= new EventHandler<SignedOutEventArgs>(session_SignedOut);
            SignedInGamer.SignedIn -= new EventHandler<SignedInEventArgs>(session_SignedIn);
        }

        /// <summary>
        /// Empty slots are skipped, and each player updates its own input and vibration state.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            for(int i=0; i < MaxPlayers; i++)
            {
                if(Players[i] != null)
                    Players[i].Update(gameTime);
            }
        }

        /// <summary>
        /// A SpriteBatch is created and disposed on every call, and everything is drawn inside one
        /// Begin/End pair: first the grid dividers, then each player in its cell, then the button
        /// hint.
        /// </summary>
        public virtual void Draw(GraphicsDevice device)
        {
            SpriteBatch spriteBatch = new SpriteBatch(device);
            spriteBatch.Begin();
            // Starting at 1 draws only the inner dividers, so a 2-column grid gets one 3-pixel
            // vertical line centred on x = 128 + SquareWidth.
            for(int i=1; i < GridWidth; i++)
            {
                spriteBatch.Draw(VibroPlayer.PixelTexture, new Rectangle(
                    127 + i * SquareWidth, 72,
                    3, 550),
                    Color.LightGray);
            }
            for(int i=1; i < GridHeight; i++)
            {
                spriteBatch.Draw(VibroPlayer.PixelTexture, new Rectangle(
                    128, 71 + i * SquareHeight,
                    1024, 3),
                    Color.LightGray);
            }

            for (int i = 0; i < MaxPlayers; i++)
            {
                // A player's cell is chosen by its slot index, so it keeps the same cell as long
                // as it stays in that slot.
                if(Players[i] != null) Players[i].Draw(spriteBatch, GridRectangles[i], this);
            }

            spriteBatch.DrawString(VibroPlayer.NameFont,
                "A - Change Vibration Type     Start - Open Menu",
                new Vector2(200, 625),
                Color.White);
            
            spriteBatch.End();
            spriteBatch.Dispose();
        }

        /// <summary>
        /// The player goes into the first null slot and the method returns true; when every slot is
        /// filled it returns false and the player is not stored.
        /// </summary>
        public bool AddPlayer(VibroPlayer player)
        {
            for (int i = 0; i < MaxPlayers; i++)
            {
                if (Players[i] == null) 
                {
                    Players[i] = player;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Players are matched by reference, and only the first match is cleared; nothing happens
        /// if the player is not found.
        /// </summary>
        public void RemovePlayer(VibroPlayer player)
        {
            for (int i = 0; i < MaxPlayers; i++)
            {
                if (Players[i] == player)
                {
                    RemovePlayer(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Only LocalVibroPlayer entries are checked, so players of any other type are never
        /// removed by pad index.
        /// </summary>
        public void RemovePlayer(PlayerIndex player)
        {
            for (int i = 0; i < MaxPlayers; i++)
            {
                if (Players[i] is LocalVibroPlayer && ((LocalVibroPlayer)Players[i]).Player == player)
                {
                    RemovePlayer(i);
                    return;
                }
            }
        }

        protected void RemovePlayer(int index)
        {
            Players[index] = null;
        }

        /// <summary>
        /// Every local player on the signed-in pad gets the new gamer through its Gamer property.
        /// </summary>
        protected void session_SignedIn(object sender, SignedInEventArgs e)
        {
            for (int i = 0; i < MaxPlayers; i++)
            {
                if (Players[i] is LocalVibroPlayer && e.Gamer.PlayerIndex == ((LocalVibroPlayer)Players[i]).Player)
                {
                    ((LocalVibroPlayer)Players[i]).Gamer = e.Gamer;
                }
            }
        }

        /// <summary>
        /// A sign-out frees the slot of the local player on that pad, so a re-sign-in needs
        /// AddPlayer again to show a player there.
        /// </summary>
        protected void session_SignedOut(object sender, SignedOutEventArgs e)
        {
            RemovePlayer(e.Gamer.PlayerIndex);
        }
    }
}
