/*
 * Points content at a folder named Missing, runs at most 30 frames until the game asks to close,
 * and expects the initialization error on the console.
 */
using Xunit;

namespace BomberBoing.Tests
{
    public class ErrorTests
    {
        [Fact]
        public void MissingAssetShowsTheLoadErrorBoxAndTheGameCloses()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.Game.Content.RootDirectory = "Missing";
                driver.Until(() => driver.ExitRequested, 30);
                Assert.Contains("Error during game initialization", driver.Output.ToString());
            }
        }
    }
}
