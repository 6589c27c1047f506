/*
 * Plays online through the menu, either with the game hosting or against a session that the test
 * hosts as a second console. The constructor turns trial mode off for each test and Dispose turns
 * it back on, so the other test classes keep the trial. SignIn, ToNetworkMenu and HostElsewhere
 * set up the gamers, the Network Menu and a remote PlayerMatch or SystemLink session, and
 * SendSettings plays the host's part in the lobby. Every test that makes a host disposes it, by
 * using or by hand, and the driver disposes the game's own session.
 */
using System.Collections.Generic;
using Bomber_Boing;
using Bomber_Boing.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace BomberBoing.Tests
{
    /// <summary>
    /// Online play on the session stand-in, in the full mode that only a test may set. A second
    /// console is played by the test itself.
    /// </summary>
    public class NetworkTests : System.IDisposable
    {
        public NetworkTests()
        {
            // xUnit makes one instance per test, and tests run one at a time because parallel runs
            // are off for the assembly, so this shared flag is off only while a test here runs.
            Guide.SimulateTrialMode = false;
        }

        public void Dispose()
        {
            Guide.SimulateTrialMode = true;
        }

        /// <summary>
        /// Signs gamers in on pads One and Two through the menu, unless they are already.
        /// </summary>
        internal static void SignIn(GameDriver driver)
        {
            // Gamers signed in by an earlier test stay signed in, so the guide opens only when pad
            // One or Two has none.
            if (Gamer.SignedInGamers[PlayerIndex.One] != null && Gamer.SignedInGamers[PlayerIndex.Two] != null)
                return;
            // This replaces the driver's console input: the two lines answer the guide's name
            // prompts.
            System.Console.SetIn(new System.IO.StringReader("Alice\nBob\n"));
            driver.Choose("Sign in");
            driver.Until(() => !Guide.IsVisible);
        }

        /// <summary>
        /// To the Network Menu, with the gamers of the pads given added with Y.
        /// </summary>
        static void ToNetworkMenu(GameDriver driver, params PlayerIndex[] pads)
        {
            driver.ToMain();
            SignIn(driver);
            driver.Choose("Network game");
            Assert.Equal("Network Menu", driver.CurrentMenu);
            foreach (PlayerIndex pad in pads)
                driver.Press(pad, Buttons.Y);
            Assert.Equal(pads.Length, driver.Game.LocalGamers.Count);
        }

        /// <summary>
        /// A session of another console, hosted by Carol, for a world match.
        /// </summary>
        static NetworkSession HostElsewhere(NetworkSessionType type = NetworkSessionType.PlayerMatch)
        {
            NetworkSessionProperties properties = new NetworkSessionProperties();
            properties[(int)MenuScreen.SessionProperty.Type] = 0;
            properties[(int)MenuScreen.SessionProperty.GameMode] = 0;
            // In XNA's Create, 3 is the most gamers the session takes and 0 the private slots;
            // Carol is pad One's gamer on the other console.
            return NetworkSession.Create(type, new[] { new SignedInGamer("Carol", PlayerIndex.One, false, true) }, 3, 0, properties);
        }

        /// <summary>
        /// The host's console sends the match settings that the lobby waits for.
        /// </summary>
        static void SendSettings(NetworkSession host)
        {
            // Update first, so gamers who joined since the last call are in AllGamers; only remote
            // gamers are sent the packet.
            host.Update();
            PacketWriter writer = new PacketWriter();
            foreach (NetworkGamer gamer in host.AllGamers)
            {
                if (gamer.IsLocal)
                    continue;
                // The packet is a BomberIDs type byte and then two integers, both 0, sent reliably
                // to that gamer alone.
                writer.Write((byte)Game1.PacketType.BomberIDs);
                writer.Write(0);
                writer.Write(0);
                host.LocalGamers[0].SendData(writer, SendDataOptions.Reliable, gamer);
            }
        }

        [Fact]
        public void HostWithTwoLocalGamersOpensASessionStartsWithYAndPlaysANetworkMatch()
        {
            using (GameDriver driver = new GameDriver())
            {
                ToNetworkMenu(driver, PlayerIndex.One, PlayerIndex.Two);
                driver.Choose("Create");
                // Two gamers means both local pads are in the session the game created and hosts.
                driver.Until(() => driver.Game.Session != null && driver.Game.Session.AllGamers.Count == 2);
                Assert.True(driver.Game.Session.IsHost);
                Assert.Equal(Game1.GameState.NetworkManagement, driver.Game.State);

                // Both pads need Y down in the same frame, so Hold is used instead of Press; that
                // single frame moves the session to Playing.
                GameDriver.Hold(PlayerIndex.One, Buttons.Y);
                GameDriver.Hold(PlayerIndex.Two, Buttons.Y);
                driver.Frames(1);
                GameDriver.Release(PlayerIndex.One);
                GameDriver.Release(PlayerIndex.Two);
                Assert.Equal(NetworkSessionState.Playing, driver.Game.Session.SessionState);

                MatchTests.WaitForPlay(driver);
                Assert.Equal(new[] { 1, 30 }, driver.Game.playStageRange);
                Assert.False(driver.Game.Bombers[2].MustPlay);
                // Bomber 1 alone keeps ground and takes stage 1.
                MatchTests.KeepOnly(driver.Game.Stage, 1);
                driver.Until(() => driver.Game.Stage.Number == 2);
                Assert.Equal(1, driver.Game.Bombers[1].Victorias);

                // the host keeps the session through the victory screen and ends it on leaving
                MatchTests.WaitForPlay(driver);
                // With the range cut to 2, bomber 1's second win leaves it ahead after the last
                // stage, which brings the victory screen.
                driver.Game.playStageRange[1] = 2;
                MatchTests.KeepOnly(driver.Game.Stage, 1);
                driver.Until(() => driver.Screen<VictoryScreen>() != null);
                Assert.NotNull(driver.Game.Session);
                driver.Frames(180);
                // After the same 180 frames as the local victory test, A from pad One leaves for
                // the menu.
                driver.Press(PlayerIndex.One, Buttons.A);
                driver.Until(() => driver.Menu != null, 200);
                Assert.Null(driver.Game.Session);
            }
        }

        [Theory]
        [InlineData("Quick match")]
        [InlineData("Play")]
        public void GameFindsAndJoinsASessionOfAnotherConsoleAndPlaysWhenTheHostStarts(string option)
        {
            // The host comes first so its session exists when the game searches, and it is
            // disposed after the driver.
            using (NetworkSession host = HostElsewhere())
            using (GameDriver driver = new GameDriver())
            {
                ToNetworkMenu(driver, PlayerIndex.One);
                // Both Quick match and Play must find and join that session.
                driver.Choose(option);
                driver.Until(() => driver.Game.Session != null);
                Assert.False(driver.Game.Session.IsHost);
                // The joined game waits in WaitingID until the host sends the bomber IDs.
                Assert.Equal(MenuScreen.State.WaitingID, GameDriver.Field<MenuScreen.State>(driver.Menu, "state"));

                SendSettings(host);
                driver.Until(() => GameDriver.Field<MenuScreen.State>(driver.Menu, "state") == MenuScreen.State.NetworkJoined);
                // Once the lobby has the settings, the host's ready gamer and StartGame take both
                // consoles into play.
                host.LocalGamers[0].IsReady = true;
                host.StartGame();

                driver.Until(() => driver.Screen<GameScreen>() != null);
                // Update lets the host see the joined gamer, so it counts Carol plus the game's
                // gamer, and bomber 0 carries Carol's name.
                host.Update();
                Assert.Equal(2, host.AllGamers.Count);
                Assert.Equal("Carol", driver.Game.Bombers[0].PlayerName);
            }
        }

        [Fact]
        public void AcceptedInviteJoinsTheSessionOfTheHost()
        {
            using (NetworkSession host = HostElsewhere())
            using (GameDriver driver = new GameDriver())
            {
                driver.ToMain();
                SignIn(driver);
                // The invite is accepted for pad One's gamer; two frames later the game is on the
                // Network menu, waiting for the host's settings.
                host.AcceptInvite(Gamer.SignedInGamers[PlayerIndex.One]);
                driver.Frames(2);
                Assert.Equal("Network", driver.CurrentMenu);
                Assert.Equal(MenuScreen.State.WaitingID, GameDriver.Field<MenuScreen.State>(driver.Menu, "state"));
                host.Update();
                Assert.Equal(2, host.AllGamers.Count);
            }
        }

        [Fact]
        public void SimulatedInviteJoinsTheFirstSystemLinkSession()
        {
            // The other console hosts over SystemLink, the kind of session the simulated invite is
            // expected to join.
            using (NetworkSession host = HostElsewhere(NetworkSessionType.SystemLink))
            using (GameDriver driver = new GameDriver())
            {
                driver.ToMain();
                SignIn(driver);
                driver.Game.SimulateInviteJoin();
                driver.Frames(2);
                Assert.Equal("Network", driver.CurrentMenu);
                Assert.False(driver.Game.Session.IsHost);
            }
        }

        [Fact]
        public void JoinWithNoSessionReportsNotFound()
        {
            // No host exists here, so Join finds nothing to join.
            using (GameDriver driver = new GameDriver())
            {
                ToNetworkMenu(driver, PlayerIndex.One);
                driver.Choose("Join");
                driver.Until(() => driver.Output.ToString().Contains("No session was found."));
                // The message box must close before the menu is checked, and the game stays on the
                // Network Menu.
                driver.Until(() => !Guide.IsVisible);
                Assert.Equal("Network Menu", driver.CurrentMenu);
            }
        }

        [Fact]
        public void HostThatNeverSendsTheSettingsTimesOut()
        {
            // This host never calls SendSettings, so the game waits for it until it gives up; 2000
            // frames leave room for that wait.
            using (NetworkSession host = HostElsewhere())
            using (GameDriver driver = new GameDriver())
            {
                ToNetworkMenu(driver, PlayerIndex.One);
                driver.Choose("Quick match");
                driver.Until(() => driver.Output.ToString().Contains("The host did not answer in time."), 2000);
                // After the timeout the game holds no session.
                Assert.Null(driver.Game.Session);
            }
        }

        [Fact]
        public void HostLeavingTheLobbyEndsTheSession()
        {
            using (GameDriver driver = new GameDriver())
            {
                // The host is outside a using block so it can be disposed while the game is still
                // in the lobby.
                NetworkSession host = HostElsewhere();
                ToNetworkMenu(driver, PlayerIndex.One);
                driver.Choose("Quick match");
                driver.Until(() => driver.Game.Session != null);
                // Disposing the host's session is what the joined game reports as the host ending
                // it.
                host.Dispose();
                driver.Until(() => driver.Output.ToString().Contains("The host ended the session."));
            }
        }

        [Fact]
        public void GoingOnlineNeedsAGamerWithOnlinePrivileges()
        {
            using (GameDriver driver = new GameDriver())
            {
                // No pad is added with Y, so Create is chosen with no local gamer in the list.
                ToNetworkMenu(driver);
                driver.Choose("Create");
                driver.Until(() => driver.Output.ToString().Contains("online privileges"));
                // The game stays on the Network Menu and opens no session.
                Assert.Equal("Network Menu", driver.CurrentMenu);
                Assert.Null(driver.Game.Session);
            }
        }
    }
}
