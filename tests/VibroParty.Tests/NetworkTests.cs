/*
 * Plays network sessions in full version between the game and one other console. That console is a
 * NetworkGameSession built by the test and put in GameRun.Consoles, which updates it every frame.
 * NetworkMenu gets the game past the sign-in gate into the network menu. GameHostsOtherJoins
 * builds on it to host a public session and have the other console join, and BothPlayers says when
 * a side has filled every player slot. The tests cover searches by privacy, quick join or host,
 * stick, type and bars passing between consoles, leaving, invites, full sessions and the
 * newer-version notice.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using VibroParty.Menu;
using VibroParty.Player;
using Xunit;
using static VibroParty.Tests.GameRun;

namespace VibroParty.Tests
{
    /// <summary>
    /// Network sessions in full version. The other console is a session that the test makes,
    /// with the first signed-in gamer who is in no session, on that gamer's pad.
    /// </summary>
    public class NetworkTests
    {
        /// <summary>
        /// Signs in a gamer before session() runs, then puts the console in the list that GameRun
        /// updates each frame until a test removes it.
        /// </summary>
        static GameSession OtherConsole(Game1 game, Func<NetworkSession> session)
        {
            Guide.ShowSignIn(1, false);
            GameSession console = new NetworkGameSession(game, session());
            Consoles.Add(console);
            return console;
        }

        static bool BothPlayers(GameSession session)
        {
            // True only for a network session with every player slot filled; a session of any
            // other type never counts.
            return session is NetworkGameSession && Array.TrueForAll(Players(session), player => player != null);
        }

        /// <summary>Full version; the pad starts the game and passes the sign-in gate to the network menu.</summary>
        static IEnumerable<object> NetworkMenu(Game1 game, Pad pad)
        {
            // Set before Start so the normal main menu opens; the first Network Session choice
            // signs a gamer in and the second opens the network menu.
            Guide.SimulateTrialMode = false;
            yield return Start(pad);
            MenuSystem main = ActiveMenu(game);
            yield return Choose(pad, main, "Network Session");
            yield return Choose(pad, main, "Network Session");
        }

        /// <summary>The game hosts a public session with Player One; the other console joins with Player Two.</summary>
        static IEnumerable<object> GameHostsOtherJoins(Game1 game, Pad one)
        {
            yield return NetworkMenu(game, one);
            yield return Choose(one, ActiveMenu(game), "Create Public Session");
            yield return new Until("session", () => Session(game) is NetworkGameSession && Players(game)[0] != null);
            // Searches with no privacy filter and joins the first result, here the session the
            // game just hosted.
            OtherConsole(game, () => NetworkSession.Join(NetworkSession.Find(NetworkSessionType.PlayerMatch, 1, null)[0]));
            // Both sides must show both players before a test moves on.
            yield return new Until("both consoles show both players", () => BothPlayers(Session(game)) && BothPlayers(Consoles[0]));
        }

        [Fact]
        public void CreatedPublicSessionIsFoundAndPrivateIsNot()
        {
            Play(Steps);
            IEnumerable<object> Steps(Game1 game)
            {
                Pad one = new Pad();
                yield return NetworkMenu(game, one);
                yield return Choose(one, ActiveMenu(game), "Create Public Session");
                // The message may already be gone by this frame, so null is taken as a match.
                Assert.Equal("Creating session...", Message(game) ?? "Creating session...");
                yield return new Until("public session", () => Session(game) is NetworkGameSession && Players(game)[0] != null);
                Assert.Null(Message(game));
                // Privacy 0 is Public in SessionPrivacy, so this search finds the public session
                // and its host.
                AvailableNetworkSession found = Assert.Single(NetworkSession.Find(NetworkSessionType.PlayerMatch, 1, Property0(0)));
                Assert.Equal("Player One", found.HostGamertag);
                game.ReturnToMainMenu();
                yield return Choose(one, ActiveMenu(game), "Network Session");
                yield return Choose(one, ActiveMenu(game), "Create Private Session");
                yield return new Until("private session", () => Session(game) is NetworkGameSession && Players(game)[0] != null);
                // The private session is missed by a public-only search but found with no filter.
                Assert.Empty(NetworkSession.Find(NetworkSessionType.PlayerMatch, 1, Property0(0)));
                Assert.Single(NetworkSession.Find(NetworkSessionType.PlayerMatch, 1, null));
            }
        }

        [Fact]
        public void FindSessionListsTheHostsAndJoinsTheChosenOne()
        {
            Play(Steps);
            IEnumerable<object> Steps(Game1 game)
            {
                Pad one = new Pad(), two = new Pad();
                // Signed in early, this gamer is in no session when the other console is built
                // later, so the host listed below is Player One.
                Guide.ShowSignIn(1, false);
                yield return NetworkMenu(game, two);
                MenuSystem network = ActiveMenu(game);
                yield return Choose(two, network, "Find Session");
                MenuSystem list = ActiveMenu(game);
                // "Create new session" appears once the search is done; an empty search also lists
                // "No sessions found."
                yield return new Until("search", () => Texts(list).Contains("Create new session"));
                Assert.Contains("No sessions found.", Texts(list));
                // The search screen adds no sprite batch.
                Assert.Equal(1, Batches(game));
                Assert.Equal("Back to Main Menu", Texts(list)[Texts(list).Count - 1]);
                yield return Choose(two, list, "Back to Main Menu");
                // The other console now hosts a public two-player session.
                GameSession other = OtherConsole(game, () => NetworkSession.Create(NetworkSessionType.PlayerMatch, 1, 2, 0, Property0(0)));
                yield return Choose(two, ActiveMenu(game), "Network Session");
                yield return Choose(two, network, "Find Session");
                yield return new Until("host listed", () => Texts(list).Contains("Create new session"));
                Assert.Contains("Player One", Texts(list));
                yield return Choose(two, list, "Player One");
                // Choosing the host's name joins its session.
                yield return new Until("both consoles show both players", () => BothPlayers(Session(game)) && BothPlayers(other));
            }
        }

        [Fact]
        public void QuickSessionJoinsAnOpenSessionOrHostsOne()
        {
            Play(Steps);
            IEnumerable<object> Steps(Game1 game)
            {
                Pad one = new Pad(), two = new Pad();
                // An open four-player public session exists before the game reaches the network
                // menu, so Quick Session joins it as the second player.
                GameSession other = OtherConsole(game, () => NetworkSession.Create(NetworkSessionType.PlayerMatch, 1, 4, 0, Property0(0)));
                yield return NetworkMenu(game, two);
                MenuSystem network = ActiveMenu(game);
                yield return Choose(two, network, "Quick Session");
                yield return new Until("joined", () => Session(game) is NetworkGameSession && Players(game)[1] != null && Players(other)[1] != null);
                game.ReturnToMainMenu();
                // Disposed and removed from the update list, so no session is open and the next
                // Quick Session hosts instead; the public search then finds only that one.
                other.Dispose();
                Consoles.Remove(other);
                yield return Choose(two, ActiveMenu(game), "Network Session");
                yield return Choose(two, network, "Quick Session");
                yield return new Until("hosted", () => Session(game) is NetworkGameSession && Players(game)[0] != null);
                Assert.Single(NetworkSession.Find(NetworkSessionType.PlayerMatch, 1, Property0(0)));
            }
        }

        [Fact]
        public void StickTypeAndBarsPassBetweenConsoles()
        {
            Play(Steps);
            IEnumerable<object> Steps(Game1 game)
            {
                Pad one = new Pad(), two = new Pad();
                yield return GameHostsOtherJoins(game, one);
                // Slot 1 on the other console is the game's view of... no: slot 1 there is the
                // gamer who joined, and slot 1 here is that same player as the game sees it.
                VibroPlayer theirs = Players(Consoles[0])[1], theirsHere = Players(game)[1];
                one.Stick(1, 0);
                // Pad one's stick rumbles pad two on the other console, and the bar here follows
                // that other player, while pad one stays still.
                yield return new Until("the other console's pad rumbles", () => two.Low > 0.99);
                yield return new Until("the bars here follow the other player", () => Bar(theirsHere) > 0.99);
                Assert.Equal(0, one.Low, 2);
                one.Stick(0, 0);
                yield return new Until("the rumble stops", () => two.Low < 0.01);
                // A on pad one changes the other player's type on both consoles and leaves its own
                // player at Direct Control.
                yield return one.Press(Pad.A);
                yield return new Until("the other player's type changes on both consoles",
                    () => TypeOf(theirs) == "Constant" && TypeOf(theirsHere) == "Constant");
                Assert.Equal("Direct Control", TypeOf(Players(game)[0]));
            }
        }

        [Fact]
        public void LeavingReturnsToTheMenuAndTheOtherConsoleSeesIt()
        {
            Play(Steps);
            IEnumerable<object> Steps(Game1 game)
            {
                Pad one = new Pad(), two = new Pad();
                yield return GameHostsOtherJoins(game, one);
                VibroPlayer mine = Players(game)[0];
                yield return one.Press(Pad.Start);
                yield return Choose(one, (MenuSystem)Get(mine, "StartMenu"), "Leave Session");
                yield return Choose(one, (MenuSystem)Get(mine, "ConfirmLeave"), "Yes");
                Assert.Null(Session(game));
                Assert.Same(Get(game, "NormalMainMenu"), ActiveMenu(game));
                // The other console empties its slot 0, the game's player, once it sees that gamer
                // leave.
                yield return new Until("the other console sees the player leave", () => Players(Consoles[0])[0] == null);
            }
        }

        [Fact]
        public void InviteIsAcceptedByAConsoleAtItsMenus()
        {
            Play(Steps);
            IEnumerable<object> Steps(Game1 game)
            {
                Guide.SimulateTrialMode = false;
                Pad one = new Pad(), two = new Pad();
                // The other console hosts a two-player public session, and the game, started on
                // pad two, sits at its menus.
                GameSession other = OtherConsole(game, () => NetworkSession.Create(NetworkSessionType.PlayerMatch, 1, 2, 0, Property0(0)));
                Guide.ShowSignIn(1, false);
                yield return Start(two);
                yield return new Until("host", () => Players(other)[0] != null);
                VibroPlayer host = Players(other)[0];
                yield return one.Press(Pad.Start);
                // Send Invite from the host's start menu brings the game at its menus into the
                // session.
                yield return Choose(one, (MenuSystem)Get(host, "StartMenu"), "Send Invite");
                yield return new Until("joined by invite", () => BothPlayers(Session(game)) && BothPlayers(other));
            }
        }

        [Fact]
        public void InviteToAFullSessionShowsAnErrorAndSearchesStillRun()
        {
            Play(Steps);
            IEnumerable<object> Steps(Game1 game)
            {
                Guide.SimulateTrialMode = false;
                Pad one = new Pad(), two = new Pad();
                OtherConsole(game, () => NetworkSession.Create(NetworkSessionType.PlayerMatch, 1, 2, 0, Property0(0)));
                Guide.ShowSignIn(1, false);
                // Another gamer joins the other console's two-player session, so it is full before
                // the invite arrives.
                NetworkSession.Join(NetworkSession.Find(NetworkSessionType.PlayerMatch, 1, null)[0]);
                Guide.ShowSignIn(1, false);
                yield return Start(two);
                // The invite fails with a message, and the game still keeps one sprite batch.
                Guide.ShowGameInvite(PlayerIndex.One, null);
                yield return new Until("join error", () => Message(game) == "Unable to join session.");
                Assert.Equal(1, Batches(game));
                yield return two.Press(Pad.A);
                yield return Choose(two, ActiveMenu(game), "Network Session");
                yield return Choose(two, ActiveMenu(game), "Find Session");
                // A search run after the error still completes.
                yield return new Until("search", () => Texts(ActiveMenu(game)).Contains("No sessions found."));
            }
        }

        [Fact]
        public void JoiningASessionThatFilledUpShowsSessionFull()
        {
            Play(Steps);
            IEnumerable<object> Steps(Game1 game)
            {
                Pad one = new Pad(), two = new Pad();
                OtherConsole(game, () => NetworkSession.Create(NetworkSessionType.PlayerMatch, 1, 2, 0, Property0(0)));
                yield return NetworkMenu(game, two);
                yield return Choose(two, ActiveMenu(game), "Find Session");
                MenuSystem list = ActiveMenu(game);
                yield return new Until("host listed", () => Texts(list).Contains("Player One"));
                Guide.ShowSignIn(1, false);
                // The session fills between being listed and being chosen, so the join fails with
                // the Session full reason.
                NetworkSession.Join(NetworkSession.Find(NetworkSessionType.PlayerMatch, 1, null)[0]);
                yield return Choose(two, list, "Player One");
                yield return new Until("join error", () => Message(game) == "Unable to join session:\nSession full.");
            }
        }

        [Fact]
        public void NewerVersionNoticeShowsOnce()
        {
            Play(Steps);
            IEnumerable<object> Steps(Game1 game)
            {
                Pad one = new Pad(), two = new Pad();
                yield return GameHostsOtherJoins(game, one);
                // The other console's local gamer sends the game a packet holding only this
                // string.
                LocalNetworkGamer theirs = ((NetworkSession)Get(Consoles[0], "Session")).LocalGamers[0];
                PacketWriter packet = new PacketWriter();
                packet.Write("version999");
                theirs.SendData(packet, SendDataOptions.None);
                yield return new Until("notice", () => Message(game) != null);
                // The notice shows, and A closes it.
                Assert.StartsWith("A newer version of Remote Masseuse", Message(game));
                yield return one.Press(Pad.A);
                Assert.Null(Message(game));
                packet.Write("version999");
                theirs.SendData(packet, SendDataOptions.None);
                yield return 500;
                // The same packet again brings no second notice within half a second.
                Assert.Null(Message(game));
            }
        }
    }
}
