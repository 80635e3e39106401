/*
 * Builds a local session of one or two LocalVibroPlayer instances bound to physically connected
 * gamepads, then re-pairs them every frame. The constructor picks a second pad if one exists.
 * Update retries assignment for any player whose PlayerSet is still false, scanning
 * PlayerIndex.One through Four for the first connected pad not already held by the other player.
 * Update then reapplies SetControl each frame: two assigned players are cross-wired to each other,
 * and a lone assigned player is passed itself. base.Update runs only after this pairing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using VibroParty.Player;

namespace VibroParty
{
    /// <summary>
    /// A GameSession which only uses players using controllers connected physically to 
    /// this computer.
    /// </summary>
    class LocalGameSession : GameSession
    {
        /// <summary>
        /// One is always created; Two stays null in a one-player session, and Update checks for
        /// that before touching it.
        /// </summary>
        private LocalVibroPlayer One;
        private LocalVibroPlayer Two;

        public LocalGameSession(Game1 game, int numPlayers, PlayerIndex primaryPlayer)
            : base(game, numPlayers)
        {
            One = new LocalVibroPlayer(primaryPlayer, game);
            AddPlayer(One);
            if (numPlayers == 1)
            {
                One.SetControl(One);
            }
            else
            {
                // secondaryPlayer starts equal to primaryPlayer and changes only when another
                // connected pad is found, so equality afterwards means there is no second pad;
                // e.g. primary Three with pads One and Three connected picks One.
                PlayerIndex secondaryPlayer = primaryPlayer;
                if (primaryPlayer != PlayerIndex.One && GamePad.GetState(PlayerIndex.One).IsConnected) secondaryPlayer = PlayerIndex.One;
                else if (PlayerIndex.Two != primaryPlayer && GamePad.GetState(PlayerIndex.Two).IsConnected) secondaryPlayer = PlayerIndex.Two;
                else if (PlayerIndex.Three != primaryPlayer && GamePad.GetState(PlayerIndex.Three).IsConnected) secondaryPlayer = PlayerIndex.Three;
                else if (PlayerIndex.Four != primaryPlayer && GamePad.GetState(PlayerIndex.Four).IsConnected) secondaryPlayer = PlayerIndex.Four;
                if (secondaryPlayer != primaryPlayer)
                {
                    Two = new LocalVibroPlayer(secondaryPlayer, game);
                }
                else
                {
                    // With no spare pad, Two is built without a PlayerIndex, and One is passed
                    // itself until Update finds a pad for Two.
                    Two = new LocalVibroPlayer(game);
                }
                AddPlayer(Two);
                if (secondaryPlayer != primaryPlayer)
                {
                    One.SetControl(Two);
                    Two.SetControl(One);
                }
                else
                {
                    One.SetControl(One);
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Gives One a pad; if Two already holds one, that pad is skipped and One is wired to
            // Two. If no pad is connected, SetPlayer is not called and the same scan repeats next
            // frame.
            if (!One.PlayerSet)
            {
                if (Two == null || !Two.PlayerSet)
                {
                    if (GamePad.GetState(PlayerIndex.One).IsConnected) One.SetPlayer(PlayerIndex.One);
                    else if (GamePad.GetState(PlayerIndex.Two).IsConnected) One.SetPlayer(PlayerIndex.Two);
                    else if (GamePad.GetState(PlayerIndex.Three).IsConnected) One.SetPlayer(PlayerIndex.Three);
                    else if (GamePad.GetState(PlayerIndex.Four).IsConnected) One.SetPlayer(PlayerIndex.Four);
                    One.SetControl(One);
                }
                else
                {
                    if (Two.Player != PlayerIndex.One && GamePad.GetState(PlayerIndex.One).IsConnected)
                        One.SetPlayer(PlayerIndex.One);
                    else if (Two.Player != PlayerIndex.Two && GamePad.GetState(PlayerIndex.Two).IsConnected)
                        One.SetPlayer(PlayerIndex.Two);
                    else if (Two.Player != PlayerIndex.Three && GamePad.GetState(PlayerIndex.Three).IsConnected)
                        One.SetPlayer(PlayerIndex.Three);
                    else if (Two.Player != PlayerIndex.Four && GamePad.GetState(PlayerIndex.Four).IsConnected)
                        One.SetPlayer(PlayerIndex.Four);
                    One.SetControl(Two);
                }
            }
            else if (Two != null && !Two.PlayerSet)
            {
                // Two is reassigned only after One has a pad, and this scan skips One's pad.
                if (One.Player != PlayerIndex.One && GamePad.GetState(PlayerIndex.One).IsConnected)
                    Two.SetPlayer(PlayerIndex.One);
                else if (One.Player != PlayerIndex.Two && GamePad.GetState(PlayerIndex.Two).IsConnected)
                    Two.SetPlayer(PlayerIndex.Two);
                else if (One.Player != PlayerIndex.Three && GamePad.GetState(PlayerIndex.Three).IsConnected)
                    Two.SetPlayer(PlayerIndex.Three);
                else if (One.Player != PlayerIndex.Four && GamePad.GetState(PlayerIndex.Four).IsConnected)
                    Two.SetPlayer(PlayerIndex.Four);
                Two.SetControl(One);
                One.SetControl(Two);
            }

            // This runs every frame, so the pairing follows whichever players currently have
            // PlayerSet true; if neither has, no SetControl call is made.
            if (Two != null)
            {
                if (One.PlayerSet && Two.PlayerSet)
                {
                    Two.SetControl(One);
                    One.SetControl(Two);
                }
                else if(One.PlayerSet)
                {
                    One.SetControl(One);
                }
                else if(Two.PlayerSet)
                {
                    Two.SetControl(Two);
                }
            }

            base.Update(gameTime);
        }
    }
}
