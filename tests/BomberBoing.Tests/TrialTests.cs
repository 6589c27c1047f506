/*
 * Runs the game in trial mode and checks that network play and scenarios past the fifth are each
 * blocked by a warning menu. It also checks that choosing to buy the game goes back to Main,
 * writes a message to the output and leaves trial mode on.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BomberBoing.Tests
{
    public class TrialTests
    {
        [Fact]
        public void TrialWarnsBeforeNetworkPlayAndBuyingLeavesTheGameUnpaid()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.ToMain();
                driver.Choose("Network game");
                Assert.Equal("Trial Network Warning", driver.CurrentMenu);
                driver.Choose("Buy the game");
                Assert.Equal("Main", driver.CurrentMenu);
                Assert.Contains("cannot be bought", driver.Output.ToString());
                Assert.True(Guide.IsTrialMode);
            }
        }

        [Fact]
        public void TrialOpensScenariosUpToTheFifthOnly()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.ToMain();
                // From Main, right then A opens Scenario Selection.
                driver.Press(PlayerIndex.One, Buttons.DPadRight);
                driver.Press(PlayerIndex.One, Buttons.A);
                Assert.Equal("Scenario Selection", driver.CurrentMenu);
                for (int i = 0; i < 5; i++)
                    driver.Press(PlayerIndex.One, Buttons.DPadRight);
                driver.Press(PlayerIndex.One, Buttons.A);
                // Five presses right reach a scenario past those open in trial, so A brings the
                // warning menu.
                Assert.Equal("Trial Scenario Selection Warning", driver.CurrentMenu);

                driver.Choose("Back");
                driver.Press(PlayerIndex.One, Buttons.DPadLeft);
                driver.Press(PlayerIndex.One, Buttons.A);
                MatchTests.WaitForPlay(driver);
                // Going back keeps the selection, and one press left gives scenario 5, whose
                // stages run from 5 * 3 - 2 = 13 to 15.
                Assert.Equal(new[] { 13, 15 }, driver.Game.playStageRange);
                Assert.Equal(13, driver.Game.Stage.Number);
            }
        }
    }
}
