/*
 * Checks which music plays on each screen and that volume 0 stops it, using the first cue in the
 * sound object's music array. It also checks that effects are panned by their horizontal position.
 */
using Bomber_Boing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BomberBoing.Tests
{
    public class SoundTests
    {
        static Cue Music(GameDriver driver)
        {
            return GameDriver.Field<Cue[]>(driver.Game.Sound, "music")[0];
        }

        [Fact]
        public void EachScreenPlaysItsMusicAndVolumeZeroStopsIt()
        {
            using (GameDriver driver = new GameDriver())
            {
                MatchTests.StartLocalMatch(driver);
                Assert.StartsWith("bgm", driver.Game.GameMusic);
                Assert.Equal(driver.Game.GameMusic, Music(driver).Name);

                // The three players in the local match press Back with B to leave it and return to
                // the menu.
                driver.Press(PlayerIndex.One, Buttons.Back | Buttons.B);
                driver.Press(PlayerIndex.Two, Buttons.Back | Buttons.B);
                driver.Press(PlayerIndex.Three, Buttons.Back | Buttons.B);
                driver.Until(() => driver.Menu != null);
                Assert.Equal("menu", Music(driver).Name);

                driver.Choose("Options");
                driver.Select("Music volume");
                // Music volume starts at 2, so two presses left bring it to 0, and then no music
                // cue is left.
                driver.Press(PlayerIndex.One, Buttons.DPadLeft);
                driver.Press(PlayerIndex.One, Buttons.DPadLeft);
                Assert.Null(Music(driver));
            }
        }

        [Fact]
        public void EffectsArePannedByPositionAcrossThePlayField()
        {
            // Pan rises in a straight line with position, 0 at x = 720: x = 1080 is 360 / 720 of
            // the way to the right edge, which gives 100 * 0.5 = 50.
            Assert.Equal(-100, Auxfunc.ComputePan(0, 100));
            Assert.Equal(0, Auxfunc.ComputePan(720, 100));
            Assert.Equal(50, Auxfunc.ComputePan(1080, 100));
        }
    }
}
