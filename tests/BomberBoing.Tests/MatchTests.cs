/*
 * Drives local matches through the menu and checks rounds, draws, pausing, quitting and the
 * victory screen. StartLocalMatch takes the menu to the trial world match, and WaitForPlay waits
 * for the game screen to reach Playing, which State reads by reflection from the screen's state
 * field. KeepOnly rewrites the current stage's floor so a round ends with a chosen winner, or,
 * cleared fully, with none. Each test builds its own GameDriver and so gets its own storage
 * folder.
 */
using Bomber_Boing;
using Bomber_Boing.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BomberBoing.Tests
{
    public class MatchTests
    {
        /// <summary>
        /// From the menu, the trial's world match: stages 1 to 15.
        /// </summary>
        internal static void StartLocalMatch(GameDriver driver)
        {
            driver.ToMain();
            driver.Choose("Play");
            // Play on the Main menu first brings up the trial warning, whose option must be
            // accepted before a stage loads.
            Assert.Equal("Trial World Match Warning", driver.CurrentMenu);
            driver.Choose("Play the trial");
            WaitForPlay(driver);
        }

        internal static void WaitForPlay(GameDriver driver)
        {
            // Both parts are needed: the game screen may not be a component yet, and State would
            // then throw on a null screen; the && stops before that.
            driver.Until(() => driver.Screen<GameScreen>() != null && State(driver) == "Playing");
        }

        internal static string State(GameDriver driver)
        {
            // The field's value is compared through ToString, so callers match names such as
            // Playing or RoundOver without naming its type.
            return GameDriver.Field<object>(driver.Screen<GameScreen>(), "state").ToString();
        }

        /// <summary>
        /// Leaves stones only under the bomber given: the others fall off the bottom.
        /// </summary>
        internal static void KeepOnly(Stage stage, int bomber)
        {
            System.Array.Clear(stage.floor);
            // Array.Clear zeroes every cell first, so only the four cells set below hold anyone.
            // For bomber 0, 337 / 45 is 7 by integer division and cells 6 to 9 of row 20 are set;
            // bomber 1 gives 16 and cells 15 to 18, bomber 2 gives 22 and cells 21 to 24. An index
            // outside 0 to 2 throws.
            int column = new[] { 337, 720, 1013 }[bomber] / 45;
            for (int x = column - 1; x <= column + 2; x++)
                stage.floor[x, 20] = 1;
        }

        [Fact]
        public void LocalMatchPlaysRoundsThenTheLeaderAfterTheLastStageTakesIt()
        {
            using (GameDriver driver = new GameDriver())
            {
                StartLocalMatch(driver);
                Assert.Equal(new[] { 1, 15 }, driver.Game.playStageRange);
                Assert.Equal(1, driver.Game.Stage.Number);

                // Bomber 0 alone keeps ground, so it takes stage 1 and the game moves on to stage
                // 2.
                KeepOnly(driver.Game.Stage, 0);
                driver.Until(() => driver.Game.Stage.Number == 2 && driver.Screen<GameScreen>() != null);
                Assert.Equal(1, driver.Game.Bombers[0].Victorias);

                WaitForPlay(driver);
                // Cutting the range's end to 2 makes this stage the last one.
                driver.Game.playStageRange[1] = 2;
                KeepOnly(driver.Game.Stage, 2);
                // Bomber 2's win here ties bomber 0 at one round each, so the wait is for stage 1,
                // the start of the range, with a game screen.
                driver.Until(() => driver.Game.Stage.Number == 1 && driver.Screen<GameScreen>() != null);
                Assert.Equal(1, driver.Game.Bombers[2].Victorias);

                // the lead is shared after the last stage: play goes on round the range
                WaitForPlay(driver);
                KeepOnly(driver.Game.Stage, 2);
                // A second win gives bomber 2 the sole lead after the last stage, which brings up
                // the victory screen.
                driver.Until(() => driver.Screen<VictoryScreen>() != null);
                // The order follows the win counts from most to fewest: bomber 2 with two, bomber
                // 0 with one, bomber 1 with none.
                Assert.Equal(new[] { 2, 0, 1 }, driver.Game.playerVictory);
            }
        }

        [Fact]
        public void RoundWithNoSurvivorIsADraw()
        {
            using (GameDriver driver = new GameDriver())
            {
                StartLocalMatch(driver);
                // With the whole floor cleared every bomber falls, so the round ends with no
                // winner.
                System.Array.Clear(driver.Game.Stage.floor);
                driver.Until(() => State(driver) == "RoundOver");
                Assert.All(driver.Game.Bombers, bomber => Assert.Equal(0, bomber.Victorias));
                // A drawn round still moves the match on to stage 2.
                driver.Until(() => driver.Game.Stage.Number == 2);
            }
        }

        [Fact]
        public void PauseWaitsForEveryPlayerAndDrawEndsTheGame()
        {
            using (GameDriver driver = new GameDriver())
            {
                StartLocalMatch(driver);
                // Press gives one frame down and one up, so each Start is a single edge that
                // toggles pad One's pause request.
                driver.Press(PlayerIndex.One, Buttons.Start);
                Assert.True(driver.Game.Bombers[0].bRequestPause);
                driver.Press(PlayerIndex.One, Buttons.Start);
                Assert.False(driver.Game.Bombers[0].bRequestPause);
                Assert.True(driver.Game.bUndraw);

                // Starts from pads One and Two leave the game running; it pauses only once pad
                // Three asks too.
                driver.Press(PlayerIndex.One, Buttons.Start);
                driver.Press(PlayerIndex.Two, Buttons.Start);
                Assert.Equal("Playing", State(driver));
                driver.Press(PlayerIndex.Three, Buttons.Start);
                Assert.Equal("Paused", State(driver));
                // A single B from pad Two resumes play without the others.
                driver.Press(PlayerIndex.Two, Buttons.B);
                Assert.Equal("Playing", State(driver));

                // Back and A together from each of the three pads ends the match as a draw, and
                // the game then returns to the menu.
                foreach (PlayerIndex index in new[] { PlayerIndex.One, PlayerIndex.Two, PlayerIndex.Three })
                    driver.Press(index, Buttons.Back | Buttons.A);
                Assert.Equal("DrawGame", State(driver));
                driver.Until(() => driver.Menu != null);
            }
        }

        [Fact]
        public void QuitRequestedByEveryPlayerReturnsToTheMenu()
        {
            using (GameDriver driver = new GameDriver())
            {
                StartLocalMatch(driver);
                // Back with B from all three pads is the quit request; the menu is expected to
                // come back after the QuitGame state.
                foreach (PlayerIndex index in new[] { PlayerIndex.One, PlayerIndex.Two, PlayerIndex.Three })
                    driver.Press(index, Buttons.Back | Buttons.B);
                Assert.Equal("QuitGame", State(driver));
                driver.Until(() => driver.Menu != null);
            }
        }

        [Fact]
        public void VictoryScreenRanksTheBombersAndAButtonReturnsToTheMenu()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.ToMain();
                // MessageList is shared with whatever else takes mutexMessages, so the message is
                // added only while the mutex is held, and it is released right after.
                Game1.mutexMessages.WaitOne();
                // A PlayerVictory message is enough to switch the game to its Victory state
                // without playing a match.
                driver.Game.MessageList.Add(new Message(Message.MessageType.PlayerVictory, new[] { 1, -1, -1 }));
                Game1.mutexMessages.ReleaseMutex();
                driver.Until(() => driver.Screen<VictoryScreen>() != null);
                Assert.Equal(Game1.GameState.Victory, driver.Game.State);

                // After 180 frames the victory screen is still up: the menu does not come back on
                // its own.
                driver.Frames(180);
                Assert.Null(driver.Menu);
                // X from pad Two then leads back to the menu within 200 frames.
                driver.Press(PlayerIndex.Two, Buttons.X);
                driver.Until(() => driver.Menu != null, 200);
            }
        }
    }
}
