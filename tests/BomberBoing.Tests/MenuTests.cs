/*
 * Checks the menu from the start prompt through option changes, saved settings, controller order,
 * screen size, quitting and signing in. Each test moves with pad One unless noted, and reads the
 * menu by reflection through GameDriver: its current screen layout and that screen's name. Console
 * input given to the driver answers the guide's prompts, and the driver's Output collects what the
 * guide printed. Settings written in one driver's storage folder are read back by a second driver
 * given the same folder.
 */
using System.Collections.Generic;
using Bomber_Boing.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using XmlContentShared;
using Xunit;

namespace BomberBoing.Tests
{
    public class MenuTests
    {
        [Fact]
        public void StartPromptIsClaimedAndTheMenuMovesChangesAcceptsAndGoesBack()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.ToMain();
                // Pad One accepted the start prompt in ToMain, so it is the pad the menu now
                // listens to.
                Assert.Equal(PlayerIndex.One, MenuScreen.mainPlayerIndex);
                MenuScreenLayout main = GameDriver.Field<MenuScreenLayout>(driver.Menu, "currentScreen");

                // Right changes the first option's value, to 1 here; Up from the top option then
                // wraps the cursor round to the last one.
                driver.Press(PlayerIndex.One, Buttons.DPadRight);
                Assert.Equal(1, main.Options[0].ValueSelected);
                driver.Press(PlayerIndex.One, Buttons.DPadUp);
                Assert.Equal(main.Options.Count - 1, main.OptionSelected);

                driver.Choose("Options");
                Assert.Equal("Options", driver.CurrentMenu);
                driver.Press(PlayerIndex.One, Buttons.B);
                Assert.Equal("Main", driver.CurrentMenu);
            }
        }

        [Fact]
        public void OptionsChangeVolumeLiveAndLanguageAndAreReadBackAtTheNextStart()
        {
            string storage;
            using (GameDriver driver = new GameDriver())
            {
                storage = driver.Storage;
                driver.ToMain();
                driver.Choose("Options");
                driver.Select("Music volume");
                // One step right takes music volume to 3, and the game already holds the new value
                // while the menu is still open.
                driver.Press(PlayerIndex.One, Buttons.DPadRight);
                Assert.Equal(3, driver.Game.MusicVolume);
                driver.Select("Language");
                // Two steps right on Language give language 2, whose first main option reads Jugar
                // after B and two frames.
                driver.Press(PlayerIndex.One, Buttons.DPadRight);
                driver.Press(PlayerIndex.One, Buttons.DPadRight);
                driver.Press(PlayerIndex.One, Buttons.B);
                driver.Frames(2);

                Assert.Equal(2, driver.Game.LanguageID);
                Assert.Equal("Jugar", GameDriver.Field<MenuScreenLayout>(driver.Menu, "currentScreen").Options[0].Text);
            }
            // A new game on the same storage folder must start with volume 3 and language 2, so
            // both were kept in that folder.
            using (GameDriver driver = new GameDriver(storage))
            {
                driver.Until(() => driver.Menu != null);
                Assert.Equal(3, driver.Game.MusicVolume);
                Assert.Equal(2, driver.Game.LanguageID);
            }
        }

        [Fact]
        public void ChoosingTheStorageDeviceAgainOffersToLoadItsOptions()
        {
            // The console answer 1 is the yes to the guide's prompt to load the saved options.
            using (GameDriver driver = new GameDriver(consoleInput: "1\n"))
            {
                driver.ToMain();
                driver.Choose("Options");
                driver.Select("Music volume");
                driver.Press(PlayerIndex.One, Buttons.DPadRight);
                // Leaving with B at volume 3 keeps that value; back in Options, two steps left
                // give 1 without leaving, so the kept volume is still 3.
                driver.Press(PlayerIndex.One, Buttons.B);
                driver.Choose("Options");
                driver.Select("Music volume");
                driver.Press(PlayerIndex.One, Buttons.DPadLeft);
                driver.Press(PlayerIndex.One, Buttons.DPadLeft);
                Assert.Equal(1, driver.Game.MusicVolume);

                driver.Choose("Storage device");
                // Choosing the storage device again asks to load its options, and the yes brings
                // volume back to 3; the wait lasts until the guide closes.
                driver.Until(() => driver.Game.MusicVolume == 3 && !Guide.IsVisible);
                Assert.Contains("Load the options saved on this storage device?", driver.Output.ToString());
            }
        }

        [Fact]
        public void ControllersAreReassignedInTheOrderTheyClaimBombers()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.ToMain();
                driver.Choose("Options");
                driver.Choose("Controllers");
                // Y claims a bomber for a pad in press order, pad Three first, then pad One.
                // PlayerControllers holds a pad number per bomber, so pad Three (2) gets bomber 0,
                // pad One (0) bomber 1, and pad Two (1) is left with bomber 2.
                driver.Press(PlayerIndex.Three, Buttons.Y);
                driver.Press(PlayerIndex.One, Buttons.Y);
                driver.Press(PlayerIndex.One, Buttons.B);

                Assert.Equal("Options", driver.CurrentMenu);
                Assert.Equal(new List<int> { 2, 0, 1 }, driver.Game.PlayerControllers);
            }
        }

        [Fact]
        public void TriggersShrinkAndGrowThePictureAndBGoesBack()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.ToMain();
                driver.Choose("Options");
                driver.Choose("Screen size");
                driver.Frames(1);
                Assert.NotNull(driver.Screen<ScreenSizeScreen>());

                // Hold keeps the trigger down for every frame run, unlike Press; each Hold
                // replaces the whole pad state, so the right-trigger hold also lets the left
                // trigger go.
                GameDriver.Hold(PlayerIndex.One, 0, leftTrigger: 1);
                driver.Frames(3);
                Assert.Equal(new[] { 4, 3 }, driver.Game.GameBufferLocationOffset);
                GameDriver.Hold(PlayerIndex.One, 0, rightTrigger: 1);
                driver.Frames(1);
                Assert.Equal(new[] { 2, 2 }, driver.Game.GameBufferLocationOffset);

                // B closes the screen size screen and gives control back to the menu.
                driver.Press(PlayerIndex.One, Buttons.B);
                driver.Frames(1);
                Assert.Null(driver.Screen<ScreenSizeScreen>());
                Assert.True(driver.Menu.Enabled);
                Assert.Equal("Options", driver.CurrentMenu);
            }
        }

        [Theory]
        [InlineData("1\n", true)]
        [InlineData("0\n", false)]
        public void QuitAsksOnTheGuideAndOnlyYesCloses(string answer, bool closes)
        {
            // Each case feeds one answer to the quit prompt: with 1 the game asks to close, with 0
            // it stays open.
            using (GameDriver driver = new GameDriver(consoleInput: answer))
            {
                driver.ToMain();
                driver.Choose("Quit");
                driver.Until(() => !Guide.IsVisible);
                // Once the guide closes, one more frame lets the game act on the answer before
                // ExitRequested is read.
                driver.Frames(1);
                Assert.Contains("Do you want to quit the game?", driver.Output.ToString());
                Assert.Equal(closes, driver.ExitRequested);
            }
        }

        [Fact]
        public void SigningInFromTheMenuNamesThatPadsBomber()
        {
            using (GameDriver driver = new GameDriver(consoleInput: "Carl\nDora\n"))
            {
                driver.ToMain();
                // Only pads with nobody signed in can take a new name, and at most two, one for
                // each console line; gamers from earlier tests in the process can still be signed
                // in.
                List<PlayerIndex> free = new List<PlayerIndex>();
                for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Three; index++)
                {
                    if (Gamer.SignedInGamers[index] == null && free.Count < 2)
                        free.Add(index);
                }
                driver.Choose("Sign in");
                driver.Until(() => !Guide.IsVisible);

                // If no pad was free, the loop below would check nothing.
                Assert.NotEmpty(free);
                foreach (PlayerIndex index in free)
                    Assert.Equal(Gamer.SignedInGamers[index].Gamertag, driver.Game.Bombers[driver.Game.PlayerControllers.IndexOf((int)index)].PlayerName);
            }
        }
    }
}
