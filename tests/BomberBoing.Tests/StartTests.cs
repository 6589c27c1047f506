using System.IO;
using Bomber_Boing.Screens;
using Xunit;

namespace BomberBoing.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartPicksTheStorageDeviceLoadsDefaultsAndShowsTheMenu()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.Until(() => driver.Menu != null);
                Assert.True(driver.Game.MainContentLoaded);
                Assert.NotNull(driver.Game.Storage);
                Assert.Equal(2, driver.Game.MusicVolume);
                Assert.Equal("Start", driver.CurrentMenu);
            }
        }
    }
}
