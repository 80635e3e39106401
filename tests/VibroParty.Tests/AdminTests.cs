/*
 * Runs the game's admin path, one child process per test. In the first test, a button sequence
 * held on the title screen turns on admin mode and hosts an AdminGameSession. Its private list of
 * seen gamertags is read by reflection and compared with the file under local application data.
 * That file is seeded before play and read back after the session is made to save it. The second
 * test builds an admin session as another console, then turns on full version and expects the
 * game's own gamer to visit it and leave again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using VibroParty.Menu;
using Xunit;
using static VibroParty.Tests.GameRun;

namespace VibroParty.Tests
{
    public class AdminTests
    {
        /// <summary>
        /// Resolved inside the child process, where GameRun points local application data at a
        /// fresh temporary folder, so each run starts with no file and only the seeding below
        /// decides its content.
        /// </summary>
        static string SeenFile()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RemoteMasseuse");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, "gamersseen.txt");
        }

        [Fact]
        public void UnlockCodeHostsAnAdminSessionThatCountsAndStoresGamertags()
        {
            Play(Steps);
            IEnumerable<object> Steps(Game1 game)
            {
                Guide.SimulateTrialMode = false;
                NetworkSessionManager.BackgroundDone = true;
                // Seeded with one name before the first frame, so the count of two below shows
                // that the stored list was loaded alongside the host's own gamertag.
                File.WriteAllText(SeenFile(), "Old Friend\n");
                Pad pad = new Pad();
                // X is held from here on, while the loop plays Y down, Y up, LB down, LB up, then
                // Y down with RB pressed and released, then Y up; admin mode is checked to be off
                // before every step.
                yield return 300;
                pad.Button(Pad.X, true);
                foreach (int[] step in new[] { new[] { Pad.Y, 1 }, new[] { Pad.Y, 0 }, new[] { Pad.LB, 1 }, new[] { Pad.LB, 0 },
                    new[] { Pad.Y, 1 }, new[] { Pad.RB, 1 }, new[] { Pad.RB, 0 }, new[] { Pad.Y, 0 } })
                {
                    Assert.False(Game1.AdminMode);
                    pad.Button(step[0], step[1] == 1);
                    yield return 100;
                }
                // Admin mode comes on only after the final Y release and its 100 ms wait.
                Assert.True(Game1.AdminMode);
                pad.Button(Pad.X, false);
                yield return Start(pad);
                // A second gamer is signed in before X is pressed on the menu, and that press
                // lands in an AdminGameSession.
                Guide.ShowSignIn(1, false);
                yield return pad.Press(Pad.X);
                AdminGameSession admin = Assert.IsType<AdminGameSession>(Session(game));
                // The live list is read once; the Until lambdas re-check the same object each
                // frame as the session fills it.
                List<string> seen = (List<string>)Get(admin, "GamersSeen");
                yield return new Until("own gamertag and the stored one", () => seen.Count == 2);
                Assert.Contains("Old Friend", seen);
                // The admin session keeps the game at one undisposed sprite batch.
                Assert.Equal(1, Batches(game));

                Guide.ShowSignIn(1, false);
                // The visitor finds the admin session by privacy value 2, joins, and disposes the
                // join at once; the visit still counts.
                NetworkSession.Join(Assert.Single(NetworkSession.Find(Game1.NetworkType, 1, Property0(2)))).Dispose();
                yield return new Until("the visitor counted", () => seen.Contains("Player Two"));
                // Zeroing the private countdown lets the session write its list without waiting
                // out its timer.
                typeof(AdminGameSession).GetField("StorageCountDown", System.Reflection.BindingFlags.Instance
                    | System.Reflection.BindingFlags.NonPublic).SetValue(admin, 0.0);
                yield return new Until("stored", () => File.ReadAllText(SeenFile()).Contains("Player Two"));
                string[] stored = File.ReadAllLines(SeenFile());
                // Sorted because the order in the file is not asserted: the seeded name, the host
                // and the visitor.
                Array.Sort(stored);
                Assert.Equal(new[] { "Old Friend", "Player One", "Player Two" }, stored);

                // A public session (privacy 0) from another gamer, so the admin find list has one
                // entry of each privacy to label.
                NetworkSession.Create(Game1.NetworkType, 1, 2, 0, Property0(0));
                game.ReturnToMainMenu();
                yield return Choose(pad, ActiveMenu(game), "Network Session");
                yield return Choose(pad, ActiveMenu(game), "Find Session");
                MenuSystem list = ActiveMenu(game);
                yield return new Until("search", () => Texts(list).Contains("Create new session"));
                Assert.Contains("Player One ( private 1)", Texts(list));
                Assert.Contains("Player Two (public 1)", Texts(list));
            }
        }

        [Fact]
        public void FullVersionGameVisitsAnAdminSessionInTheBackground()
        {
            Play(Steps);
            IEnumerable<object> Steps(Game1 game)
            {
                yield return 100;
                Guide.ShowSignIn(1, false);
                AdminGameSession admin = new AdminGameSession(game);
                // Registered with GameRun so it is updated every frame, as another console would
                // be.
                Consoles.Add(admin);
                Guide.ShowSignIn(1, false);
                // Full version comes on only after the admin session and the second gamer exist.
                Guide.SimulateTrialMode = false;
                List<string> seen = (List<string>)Get(admin, "GamersSeen");
                yield return new Until("the game's gamer counted", () => seen.Contains("Player Two"));
                // A count back to one means the visitor left again and only the host remains.
                yield return new Until("and gone", () => NetworkSession.Find(Game1.NetworkType, 1, Property0(2))[0].CurrentGamerCount == 1);
            }
        }
    }
}
