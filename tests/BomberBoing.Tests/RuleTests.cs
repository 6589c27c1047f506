/*
 * Builds stages, bombers, bombs, sprites, input and menu values and checks the rules they follow,
 * mostly on a game started by Loaded and stepped by direct Update calls. Stage objects hold a 32
 * by 24 floor grid that bombers and bombs read and change. Standing builds a landed bomber that
 * later tests move, and several results are read back through the in-game message lists passed to
 * each Update.
 */
using System.Collections.Generic;
using System.Linq;
using Bomber_Boing;
using Bomber_Boing.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XmlContentShared;
using Xunit;

namespace BomberBoing.Tests
{
    /// <summary>
    /// The rules that the game rests on: stages, bombers, bombs, the round ranking and the menu types.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Every test that needs loaded sprites, sounds or content starts here; the game is stepped
        /// until its main content is loaded, so the stages and bombers built afterwards can load
        /// their assets.
        /// </summary>
        static GameDriver Loaded()
        {
            GameDriver driver = new GameDriver();
            driver.Until(() => driver.Game.MainContentLoaded);
            return driver;
        }

        [Fact]
        public void EachScenarioHasItsOwnRules()
        {
            using (GameDriver driver = Loaded())
            {
                // Scenario n opens at stage n * 3 - 2, so scenarios 1 to 10 give stages 1, 4, 7
                // and so on up to 28; stages[9] is stage 28.
                Stage[] stages = Enumerable.Range(1, 10).Select(scenario => new Stage(scenario * 3 - 2, driver.Game)).ToArray();
                Assert.Equal(1.6875f, stages[0].GravityJump);
                Assert.Equal(0u, stages[0].Flags);
                Assert.Equal(2.25f, stages[1].GravityJump);
                Assert.Equal((uint)Stage.StageFlags.SlipperyFloor, stages[2].Flags);
                Assert.Equal(3, stages[3].ExplosionRange);
                Assert.Equal(252, stages[4].FloorAlpha);
                Assert.Equal(1.35f, stages[5].GravityJump);
                Assert.Equal((uint)Stage.StageFlags.BlockSides, stages[6].Flags);
                Assert.Equal((uint)Stage.StageFlags.FireFloor, stages[9].Flags);
                Assert.Equal("fondo10-1", stages[9].BackgroundName);
                Assert.Equal("Piedra10_1", stages[9].FloorTileName[0]);
                // Stage 31 would be the opening stage of an eleventh scenario, and building it
                // throws.
                Assert.Throws<System.Exception>(() => new Stage(31, driver.Game));
            }
        }

        [Fact]
        public void MeteorsFallOnStageEightAndTheFloorIsDrilledOnStageNine()
        {
            using (GameDriver driver = Loaded())
            {
                GameScreen screen = new GameScreen(driver.Game);
                List<InGameNetworkMessage> messages = new List<InGameNetworkMessage>();
                // Stage 22 is the first stage of scenario 8; a single Update both adds a meteor to
                // the screen and queues a FireMeteor message.
                new Stage(22, driver.Game).Update(screen, messages);
                Assert.Single(screen.MeteorList);
                Assert.Equal(InGameNetworkMessage.MessageType.FireMeteor, messages[0].Type);

                Stage drilled = new Stage(25, driver.Game);
                drilled.GenerateFloor();
                messages.Clear();
                // The drilling on stage 25 is not on every step, so the loop keeps updating until
                // the first message appears, with 500 steps as the limit.
                for (int i = 0; i < 500 && messages.Count == 0; i++)
                    drilled.Update(screen, messages);
                byte[] hole = (byte[])messages[0].Data;
                Assert.Equal(InGameNetworkMessage.MessageType.FloorRemove, messages[0].Type);
                // The message data holds the column and row of the removed tile, and that cell of
                // the floor grid is now empty.
                Assert.Equal(0, drilled.floor[hole[0], hole[1]]);
            }
        }

        [Fact]
        public void ExplosionsClearASquareOfTheFloorClampedAtTheEdges()
        {
            // No game is passed here, which these floor checks allow because they only touch the
            // floor grid.
            Stage stage = new Stage(1, null);
            for (int x = 0; x < 32; x++)
                for (int y = 0; y < 24; y++)
                    stage.floor[x, y] = 1;
            // An explosion at column 0, row 10 clears the cells one step around it, and the part
            // of the square left of column 0 is cut off at the edge; column 2 and row 12 are two
            // steps away and stay solid.
            stage.ExplodeFloor(0, 10);
            Assert.Equal(0, stage.floor[0, 9]);
            Assert.Equal(0, stage.floor[1, 11]);
            Assert.Equal(1, stage.floor[2, 10]);
            Assert.Equal(1, stage.floor[0, 12]);
            // Coordinates past the grid are pulled back to its last indices: 40 becomes 31 and 30
            // becomes 23.
            Assert.Equal(new[] { 31, 23 }, stage.CorrectCoords(40, 30));
        }

        [Fact]
        public void GeneratedFloorLeavesTheTopOpenAndTheBottomMostlySolid()
        {
            Stage stage = new Stage(1, null);
            stage.GenerateFloor();
            int top = 0, bottom = 0;
            for (int x = 0; x < 32; x++)
            {
                top += stage.floor[x, 0] + stage.floor[x, 1];
                bottom += stage.floor[x, 23];
            }
            // Rows 0 and 1 hold no stone in any column, and more than 20 of the 32 cells in row 23
            // are solid.
            Assert.Equal(0, top);
            Assert.True(bottom > 20);
        }

        /// <summary>
        /// A bomber landed on a row of stones at row 20.
        /// </summary>
        static Bomber Standing(GameDriver driver, Stage stage, float x)
        {
            // Row 20 is filled in every column so that the bomber lands the same way wherever it
            // is placed.
            for (int column = 0; column < 32; column++)
                stage.floor[column, 20] = 1;
            Bomber bomber = new Bomber(driver.Game.Sprites, 0);
            bomber.Reset(0);
            // The starting height is 20 * 45 - 68 - 1 = 831.
            bomber.Position = new Vector2(x, 20 * 45 - 68 - 1);
            // Five updates with no input run before the bomber is returned, so every test starts
            // from a bomber that has already been stepped on this floor.
            for (int i = 0; i < 5; i++)
                bomber.Update(stage, new List<Explosion>(), driver.Game.Sound, false, new List<InGameNetworkMessage>());
            return bomber;
        }

        [Fact]
        public void SidesWrapExceptOnTheWalledStageAndTheBurningFloorMakesBombersJump()
        {
            using (GameDriver driver = Loaded())
            {
                List<InGameNetworkMessage> messages = new List<InGameNetworkMessage>();

                Stage walled = new Stage(19, driver.Game);
                Bomber blocked = Standing(driver, walled, 2);
                blocked.SetCurrentInput((uint)Input.InputState.Left);
                blocked.Update(walled, new List<Explosion>(), driver.Game.Sound, false, messages);
                // Stage 19 opens scenario 7, which has the BlockSides flag, so one step left from
                // x = 2 stops exactly at 0.
                Assert.Equal(0, blocked.Position.X);

                Stage wrapping = new Stage(1, driver.Game);
                Bomber wrapped = Standing(driver, wrapping, 2);
                wrapped.SetCurrentInput((uint)Input.InputState.Left);
                for (int i = 0; i < 3; i++)
                    wrapped.Update(wrapping, new List<Explosion>(), driver.Game.Sound, false, messages);
                // On stage 1 the same move does not stop at the left edge; after three steps the
                // bomber is on the right side, past x = 1400.
                Assert.True(wrapped.Position.X > 1400);

                Stage burning = new Stage(28, driver.Game);
                Bomber burnt = Standing(driver, burning, 700);
                // Stage 28 has the FireFloor flag, so a bomber standing on it is already jumping
                // after the five settling updates in Standing.
                Assert.True(burnt.bJumping);
            }
        }

        [Fact]
        public void OnTheSlipperyFloorABomberSlidesOnAfterLettingGo()
        {
            using (GameDriver driver = Loaded())
            {
                Stage ice = new Stage(7, driver.Game);
                Bomber bomber = Standing(driver, ice, 700);
                bomber.SetCurrentInput((uint)Input.InputState.Right);
                bomber.Update(ice, new List<Explosion>(), driver.Game.Sound, false, new List<InGameNetworkMessage>());
                float x = bomber.Position.X;
                bomber.SetCurrentInput(0);
                bomber.Update(ice, new List<Explosion>(), driver.Game.Sound, false, new List<InGameNetworkMessage>());
                // Stage 7 opens scenario 3, which has the SlipperyFloor flag; on the first update
                // with no input the bomber still moves right by half of SpeedBomberMove.
                Assert.Equal(x + ice.SpeedBomberMove / 2, bomber.Position.X);
            }
        }

        [Fact]
        public void BombThrownDownExplodesOnTheFloorAndTellsTheOthers()
        {
            using (GameDriver driver = Loaded())
            {
                Stage stage = new Stage(1, driver.Game);
                Bomber bomber = Standing(driver, stage, 700);
                List<InGameNetworkMessage> messages = new List<InGameNetworkMessage>();
                List<Explosion> explosions = new List<Explosion>();
                // Fire and Down are combined in one input word, so the bomb is thrown down and a
                // FireBomb message is queued for the other players.
                bomber.SetCurrentInput((uint)(Input.InputState.FireRight | Input.InputState.Down));
                bomber.Update(stage, explosions, driver.Game.Sound, false, messages);
                Assert.Equal(InGameNetworkMessage.MessageType.FireBomb, messages[0].Type);

                Bomb bomb = bomber.bombs[0];
                bomb.Update(stage, explosions, driver.Game.Sound, false, messages);
                // After a single update the bomb is already lower than the bomber.
                Assert.True(bomb.Position.Y > bomber.Position.Y);
                // The bomb is updated until it dies, with 60 steps as the limit; its death removes
                // it from the bomber's list, adds one explosion and queues BombExplode as the
                // second message.
                for (int i = 0; i < 60 && bomb.IsAlive; i++)
                    bomb.Update(stage, explosions, driver.Game.Sound, false, messages);
                Assert.Empty(bomber.bombs);
                Assert.Single(explosions);
                Assert.Equal(InGameNetworkMessage.MessageType.BombExplode, messages[1].Type);
                // At least one stone in row 20, the row the bomber stands on, has been cleared by
                // the explosion.
                Assert.Contains(Enumerable.Range(0, 32), x => stage.floor[x, 20] == 0);
            }
        }

        [Fact]
        public void AnimationsShiftWholeRowsAndStayOnASingleKeyFrame()
        {
            // a sheet of 4 by 3 cells of 16 pixels
            AnimSprite sprite = new AnimSprite(64, 48, 4, 3, new List<int[]> { new[] { 4, 7 }, new[] { 2 } });
            sprite.CurrentFrameOffSet = 4;
            // Sequence 0 starts at cell 4, and an offset of 4 moves it one whole row of four cells
            // on, to cell 8; that is column 0, row 2, so the frame is at x = 0, y = 32.
            Assert.Equal(new Rectangle(0, 32, 16, 16), sprite.Update());

            sprite.CurrentFrameOffSet = 0;
            sprite.CurrentSequence = 1;
            sprite.Update();
            // Sequence 1 has one key frame, cell 2, so even after a second update it stays at
            // column 2, row 0, that is x = 32, y = 0.
            Assert.Equal(new Rectangle(32, 0, 16, 16), sprite.Update());
        }

        [Fact]
        public void InputReadsDrawAndQuitOnlyWithBackHeld()
        {
            using (GameDriver driver = Loaded())
            {
                GameDriver.Hold(PlayerIndex.Two, Microsoft.Xna.Framework.Input.Buttons.Back | Microsoft.Xna.Framework.Input.Buttons.A);
                // Player two has index 1; Back held with A reads as Draw, while A alone reads as
                // FireRight.
                Assert.Equal((uint)Input.InputState.Draw, new Input().GetState(1));
                GameDriver.Hold(PlayerIndex.Two, Microsoft.Xna.Framework.Input.Buttons.A);
                Assert.Equal((uint)Input.InputState.FireRight, new Input().GetState(1));
                GameDriver.Release(PlayerIndex.Two);
            }
        }

        [Fact]
        public void StagesFollowOnRoundTheRangeAndTheRankingLeavesTiedRunnersUnranked()
        {
            using (GameDriver driver = Loaded())
            {
                driver.Game.playStageRange[0] = 4;
                driver.Game.playStageRange[1] = 6;
                Assert.Equal(5, driver.Game.NextStage(4));
                // With stages 4 to 6 in play, the stage after 4 is 5, and after the last stage, 6,
                // play goes back round to 4.
                Assert.Equal(4, driver.Game.NextStage(6));

                MatchTests.StartLocalMatch(driver);
                driver.Game.playStageRange[1] = 1;
                driver.Game.Bombers[1].Victorias = 2;
                driver.Game.Bombers[2].Victorias = 1;
                // Only bomber 0 is kept in play, so the round ends and the game goes on to the
                // victory screen.
                MatchTests.KeepOnly(driver.Game.Stage, 0);
                driver.Until(() => driver.Screen<VictoryScreen>() != null);
                // Bombers 1 and 2 start with 2 and 1 wins; in the ranking bomber 0 is first,
                // bomber 2 second, and bomber 1 gets -1, which marks it as unranked.
                Assert.Equal(new[] { 1, -1, 2 }, driver.Game.playerVictory);
            }
        }

        [Fact]
        public void MenuValuesAndOptionsWrapAroundAndTheLoadedMenusHoldEveryText()
        {
            GameOption option = new GameOption { Text = "Sound" };
            option.Values.AddRange(new[] { "Off", "On" });
            // With two values, 2 wraps round to 0, so the text shows Off, and -1 wraps to the last
            // index, 1.
            option.ValueSelected = 2;
            Assert.Equal("Sound   <Off>", option.GetText());
            option.ValueSelected = -1;
            Assert.Equal(1, option.ValueSelected);

            MenuScreenLayout layout = new MenuScreenLayout();
            layout.Options.Add(option);
            layout.Options.Add(new GameOption());
            // Option selection wraps in the same way: -1 with two options becomes 1.
            layout.OptionSelected = -1;
            Assert.Equal(1, layout.OptionSelected);

            using (GameDriver driver = Loaded())
            {
                foreach (string language in new[] { "en", "es" })
                {
                    Dictionary<string, MenuScreenLayout> menus = driver.Game.Content.Load<Dictionary<string, MenuScreenLayout>>("Texts/menus_" + language);
                    // The English and Spanish menus must both hold every text: Misc has 23 + 2 * 9
                    // = 41 entries, and the third entry in Options toggles between three values.
                    Assert.Equal(23 + 2 * 9, menus["Misc"].Texts.Count);
                    Assert.Equal(GameOption.OptionActions.Toggle_Setting, menus["Options"].Options[2].Action);
                    Assert.Equal(3, menus["Options"].Options[2].Values.Count);
                    Assert.Equal(10, menus["Scenario Selection"].Options[0].Values.Count);
                }
            }
        }
    }
}
