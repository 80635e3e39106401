/*
 * Plays solo and local two-pad sessions through virtual pads. It checks the rumble each pad
 * receives, the bars each player shows and the vibration type that A cycles. Each test starts from
 * the title screen, picks a session on the main menu and reads the session's players by
 * reflection. The last test walks the start menu, checking that closing it keeps the session and
 * the rumble going and that leaving ends both.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using VibroParty.Menu;
using VibroParty.Player;
using Xunit;
using static VibroParty.Tests.GameRun;

namespace VibroParty.Tests
{
    public class LocalSessionTests
    {
        [Fact]
        public void SoloStickDrivesItsOwnRumbleAndBarsAndACyclesTheTypes()
        {
            Play(Steps);
            IEnumerable<object> Steps(Game1 game)
            {
                Pad pad = new Pad();
                yield return Start(pad);
                yield return Choose(pad, ActiveMenu(game), "Solo Session");
                // Solo has exactly one non-null player slot.
                VibroPlayer player = Assert.Single(Players(game), p => p != null);
                yield return InputTaken();
                // Stick at (0.6, -0.5); after 200 ms the reading the game sees is compared with
                // the rumble it sent.
                pad.Stick(0.6f, -0.5f);
                yield return 200;
                Vector2 stick = GamePad.GetState(PlayerIndex.One).ThumbSticks.Left;
                // The expected rumble is each axis scaled by 1.3; for example, a reading near 0.6
                // gives about 0.78, which stays inside this range.
                Assert.InRange(stick.X * 1.3, 0.1, 0.95);
                Assert.Equal(Math.Abs(stick.X) * 1.3, pad.Low, 2);
                // The vertical axis drives the high motor by its absolute value, so pushing down
                // still rumbles.
                Assert.Equal(Math.Abs(stick.Y) * 1.3, pad.High, 2);
                // The solo player's bar shows the same level as the low motor.
                Assert.Equal(pad.Low, Bar(player), 2);
                pad.Stick(0, 0);
                Assert.Equal("Direct Control", TypeOf(player));
                // Each A press moves to the next type, and after Pulsating it wraps back to Direct
                // Control.
                foreach (string type in new[] { "Constant", "Pulsating", "Direct Control" })
                {
                    yield return pad.Press(Pad.A);
                    Assert.Equal(type, TypeOf(player));
                }
            }
        }

        [Fact]
        public void LocalSticksDriveTheOtherPadAndAChangesTheOthersType()
        {
            Play(Steps);
            IEnumerable<object> Steps(Game1 game)
            {
                Pad one = new Pad(), two = new Pad();
                yield return Start(one);
                yield return Choose(one, ActiveMenu(game), "Local Session");
                VibroPlayer[] players = Players(game);
                yield return InputTaken();
                one.Stick(1, 0);
                yield return 200;
                // In a local session each stick drives the other pad: pad one pushed fully right
                // rumbles pad two's low motor, while its own stays at zero.
                Assert.Equal(1, two.Low, 2);
                Assert.Equal(0, one.Low, 2);
                one.Stick(0, 0);
                two.Stick(0, 1);
                yield return 200;
                // The same crossing holds for the vertical axis and the high motor.
                Assert.Equal(1, one.High, 2);
                Assert.Equal(0, two.High, 2);
                yield return one.Press(Pad.A);
                // A on pad one changes the other player's type, not its own.
                Assert.Equal("Constant", TypeOf(players[1]));
                Assert.Equal("Direct Control", TypeOf(players[0]));
            }
        }

        [Fact]
        public void LocalPadConnectedLaterTakesTheSecondPlayerAndVibrates()
        {
            Play(Steps);
            IEnumerable<object> Steps(Game1 game)
            {
                Pad one = new Pad();
                yield return Start(one);
                yield return Choose(one, ActiveMenu(game), "Local Session");
                // The second player exists before any pad claims it.
                LocalVibroPlayer second = (LocalVibroPlayer)Players(game)[1];
                yield return 200;
                // With one pad, the slot is still unclaimed after 200 ms.
                Assert.False(second.PlayerSet);
                Pad two = new Pad();
                // A pad connected during the session claims player Two.
                yield return new Until("second pad claims player Two", () => second.PlayerSet);
                Assert.Equal(PlayerIndex.Two, second.Player);
                yield return InputTaken();
                one.Stick(1, 0);
                yield return 200;
                Assert.Equal(1, two.Low, 2);
                // Pad one's stick now drives both the new pad's rumble and the second player's
                // bar.
                Assert.Equal(1, Bar(second), 2);
            }
        }

        [Fact]
        public void StartMenuClosesOrLeavesTheSessionAndTheRumbleStops()
        {
            Play(Steps);
            IEnumerable<object> Steps(Game1 game)
            {
                Pad pad = new Pad();
                yield return Start(pad);
                MenuSystem main = ActiveMenu(game);
                yield return Choose(pad, main, "Solo Session");
                VibroPlayer player = Players(game)[0];
                MenuSystem start = (MenuSystem)Get(player, "StartMenu"), leave = (MenuSystem)Get(player, "ConfirmLeave");
                // Held right through the menus, so the rumble can be checked while the menu is
                // open and after leaving.
                pad.Stick(1, 0);
                yield return pad.Press(Pad.Start);
                yield return Choose(pad, start, "Close Menu");
                // Close Menu clears the player's current menu.
                Assert.Null(Get(player, "CurrentMenu"));
                yield return pad.Press(Pad.Start);
                yield return Choose(pad, start, "Leave Session");
                Assert.Equal("Quit session and return\nto main menu?", Texts(leave)[0]);
                yield return Choose(pad, leave, "No");
                // No returns to the start menu, and the rumble goes on at full strength meanwhile.
                Assert.Same(start, Get(Get(player, "CurrentMenu"), "Menu"));
                Assert.Equal(1, pad.Low, 2);
                yield return Choose(pad, start, "Leave Session");
                yield return Choose(pad, leave, "Yes");
                // Yes ends the session, goes back to the main menu and stops the rumble.
                Assert.Null(Session(game));
                Assert.Same(main, ActiveMenu(game));
                Assert.Equal(0, pad.Low, 2);
            }
        }
    }
}
