/*
 * Starts the game and checks that it reaches the Start menu with storage chosen and the default
 * options, including when the saved options file is broken.
 */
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

        [Fact]
        public void ABrokenOptionsFileGivesTheDefaultsAndIsLetGoToBeWrittenAgain()
        {
            string storage = Directory.CreateTempSubdirectory("bomberboing").FullName;
            string file = Path.Combine(storage, "Bomber Boing", "options.sav");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // A four-byte file is too short to hold the options, so the game falls back to the
            // defaults.
            File.WriteAllBytes(file, new byte[] { 1, 0, 0, 0 });
            using (GameDriver driver = new GameDriver(storage))
            {
                driver.Until(() => driver.Menu != null);
                Assert.Equal(2, driver.Game.MusicVolume);
                Assert.True(driver.Game.SaveOptions());
                // After saving, the file holds the full options again, 7 * 4 = 28 bytes, so the
                // broken file was not left locked and was written over.
                Assert.Equal(7 * 4, new FileInfo(file).Length);
            }
        }
    }
}
