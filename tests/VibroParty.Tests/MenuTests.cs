/*
 * Drives the title screen and the menus with virtual pads. It checks which pad takes control and
 * how Up, Down, B and Back move through menus. It also checks the trial's quit prompts and
 * one-minute limit, the sign-in gate before network play, and the purchase path. Tests needing
 * full version turn off Guide.SimulateTrialMode before the first frame; the others stay in trial.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using VibroParty.Menu;
using Xunit;
using static VibroParty.Tests.GameRun;

namespace VibroParty.Tests
{
    public class MenuTests
    {
        [Fact]
        public void TitleScreenWaitsForAPadAndOpensTheTrialMenu()
        {
            Play(Steps);
            IEnumerable<object> Steps(Game1 game)
            {
                Pad one = new Pad(), two = new Pad();
                yield return 300;
                // Both pads are connected, and the title menu is still up with one sprite batch.
                Assert.True(GamePad.GetState(PlayerIndex.Two).IsConnected);
                Assert.NotNull(Get(game, "StartGameMenu"));
                Assert.Equal(1, Batches(game));
                // Start on the second pad ends the title screen and makes PlayerIndex.Two the
                // primary input, so whichever pad starts the game runs the menus.
                yield return two.Press(Pad.Start);
                Assert.Null(Get(game, "StartGameMenu"));
                Assert.Equal(PlayerIndex.Two, ((InputManager)Get(game, "PrimaryInput")).Player);
                Assert.Same(Get(game, "TrialMainMenu"), ActiveMenu(game));
            }
        }

        [Fact]
        public void UpAndDownSkipWhatCantBeChosenAndWrapAndBackAborts()
        {
            Play(Steps);
            IEnumerable<object> Steps(Game1 game)
            {
                Pad pad = new Pad();
                yield return Start(pad);
                MenuSystem main = ActiveMenu(game);
                // Up from the first item wraps to the last one, Quit.
                yield return pad.Press(Pad.Up);
                Assert.Equal("Quit", Selected(main));
                yield return pad.Press(Pad.A);
                MenuSystem confirm = ActiveMenu(game);
                Assert.Equal("Are you sure you want to exit?", Texts(confirm)[0]);
                // Yes is preselected; Up wraps to No and Down wraps back to Yes, skipping the
                // title line at index 0 both ways.
                Assert.Equal("Yes", Selected(confirm));
                yield return pad.Press(Pad.Up);
                Assert.Equal("No", Selected(confirm));
                yield return pad.Press(Pad.Down);
                Assert.Equal("Yes", Selected(confirm));
                // B backs out of the confirmation to the main menu.
                yield return pad.Press(Pad.B);
                Assert.Same(main, ActiveMenu(game));
                // Back on the main menu opens the same quit confirmation object again.
                yield return pad.Press(Pad.Back);
                Assert.Same(confirm, ActiveMenu(game));
            }
        }

        [Fact]
        public void QuitAsksTwiceInTrialAndNoEndsTheGame()
        {
            Play(Steps);
            IEnumerable<object> Steps(Game1 game)
            {
                Pad pad = new Pad();
                yield return Start(pad);
                MenuSystem main = ActiveMenu(game);
                yield return Choose(pad, main, "Quit");
                // No on the first question returns to the main menu.
                yield return Choose(pad, ActiveMenu(game), "No");
                Assert.Same(main, ActiveMenu(game));
                yield return Choose(pad, main, "Quit");
                yield return Choose(pad, ActiveMenu(game), "Yes");
                // In trial, Yes leads to a purchase question, and Back from there returns to the
                // main menu.
                Assert.Equal("Before you exit, would you like to purchase the full version?", Texts(ActiveMenu(game))[0]);
                yield return pad.Press(Pad.Back);
                Assert.Same(main, ActiveMenu(game));
                yield return Choose(pad, main, "Quit");
                yield return Choose(pad, ActiveMenu(game), "Yes");
                yield return Choose(pad, ActiveMenu(game), "No");
                // No to purchase should end the game, and GameRun stops a script once the game
                // exits, so reaching this line after two seconds fails the test.
                yield return 2000;
                Assert.Fail("No did not end the game");
            }
        }

        [Fact]
        public void TrialSessionEndsAfterAMinute()
        {
            Play(Steps);
            IEnumerable<object> Steps(Game1 game)
            {
                Pad pad = new Pad();
                yield return Start(pad);
                yield return Choose(pad, ActiveMenu(game), "Local Session");
                // A trial session starts its counter at 60 seconds; setting 0.5 ends it about half
                // a second later.
                Assert.Equal(60, Game1.TrialCounter, 0);
                Game1.TrialCounter = 0.5;
                yield return new Until("trial end", () => Message(game) != null);
                Assert.StartsWith("The trial version only allows sessions to last one minute.", Message(game));
                // The session is gone by the time the message shows.
                Assert.Null(Session(game));
                // The message holds its own Yes/No menu, and No closes it.
                MenuSystem yesNo = (MenuSystem)Get(Get(game, "Message"), "Menu");
                Assert.Equal(new List<string> { "Yes", "No" }, Texts(yesNo));
                yield return Choose(pad, yesNo, "No");
                Assert.Null(Message(game));
            }
        }

        [Fact]
        public void SignInGateSignsInFirstThenGoesOn()
        {
            Play(Steps);
            IEnumerable<object> Steps(Game1 game)
            {
                // Full version is set before the first frame, so the normal main menu opens.
                Guide.SimulateTrialMode = false;
                Pad pad = new Pad();
                yield return Start(pad);
                MenuSystem main = ActiveMenu(game);
                Assert.Same(Get(game, "NormalMainMenu"), main);
                yield return Choose(pad, main, "Network Session");
                // The first Network Session choice only signs in one gamer and stays on the main
                // menu.
                Assert.Equal("Player One", Assert.Single(Gamer.SignedInGamers).Gamertag);
                Assert.Same(main, ActiveMenu(game));
                yield return Choose(pad, main, "Network Session");
                // The second choice, now signed in, opens the network menu.
                Assert.Equal("Quick Session", Texts(ActiveMenu(game))[0]);
            }
        }

        [Fact]
        public void TrialPurchaseLeadsToTheMarketplaceAndStaysInTrial()
        {
            Play(Steps);
            IEnumerable<object> Steps(Game1 game)
            {
                Pad pad = new Pad();
                yield return Start(pad);
                MenuSystem main = ActiveMenu(game);
                yield return Choose(pad, main, "Purchase Full Version");
                // Purchase in trial signs in one gamer.
                Assert.Single(Gamer.SignedInGamers);
                yield return Choose(pad, main, "Network Session (Full Version Only)");
                yield return Choose(pad, main, "Purchase Full Version");
                yield return 100;
                // Neither the locked network item nor a second purchase leaves trial mode, changes
                // the menu or signs in another gamer.
                Assert.True(Guide.IsTrialMode);
                Assert.Same(Get(game, "TrialMainMenu"), ActiveMenu(game));
                Assert.Single(Gamer.SignedInGamers);
            }
        }
    }
}
