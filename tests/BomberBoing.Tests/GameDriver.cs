extern alias Game;

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Bomber_Boing;
using Bomber_Boing.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using GamePad = Game::Microsoft.Xna.Framework.Input.GamePad;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BomberBoing.Tests
{
    /// <summary>
    /// Runs the real Game1 frame by frame, with pads One to Three connected and set by the test,
    /// and the storage device in a folder of its own.
    /// </summary>
    sealed class GameDriver : IDisposable
    {
        public Game1 Game { get; private set; }

        public string Storage { get; private set; }

        /// <summary>
        /// What the guide printed on the console.
        /// </summary>
        public StringWriter Output { get; private set; }

        public GameDriver(string storage = null, string consoleInput = "")
        {
            Storage = storage ?? Directory.CreateTempSubdirectory("bomberboing").FullName;
            Environment.SetEnvironmentVariable("BOMBERBOING_STORAGE", Storage);
            Console.SetIn(new StringReader(consoleInput));
            Output = new StringWriter();
            Console.SetOut(Output);
            MenuScreen.mainPlayerIndex = null;
            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Three; index++)
                Release(index);
            GamePad.SetState(PlayerIndex.Four, new GamePadState());
            Game = new Game1();
            Game.IsFixedTimeStep = false;
        }

        public T Screen<T>() where T : class
        {
            return Game.Components.OfType<T>().FirstOrDefault();
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Game.RunOneFrame();
        }

        /// <summary>
        /// Runs frames until the condition holds; fails after max frames.
        /// </summary>
        public void Until(Func<bool> condition, int max = 600)
        {
            for (int i = 0; i < max && !condition(); i++)
                Game.RunOneFrame();
            Assert.True(condition(), "the game did not get there in " + max + " frames");
        }

        public static void Hold(PlayerIndex index, Buttons buttons, float leftTrigger = 0, float rightTrigger = 0)
        {
            GamePad.SetState(index, new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(leftTrigger, rightTrigger), new GamePadButtons(buttons),
                new GamePadDPad((buttons & Buttons.DPadUp) != 0 ? ButtonState.Pressed : ButtonState.Released,
                    (buttons & Buttons.DPadDown) != 0 ? ButtonState.Pressed : ButtonState.Released,
                    (buttons & Buttons.DPadLeft) != 0 ? ButtonState.Pressed : ButtonState.Released,
                    (buttons & Buttons.DPadRight) != 0 ? ButtonState.Pressed : ButtonState.Released)));
        }

        public static void Release(PlayerIndex index)
        {
            Hold(index, 0);
        }

        /// <summary>
        /// Presses and releases, a frame each.
        /// </summary>
        public void Press(PlayerIndex index, Buttons buttons)
        {
            Hold(index, buttons);
            Frames(1);
            Release(index);
            Frames(1);
        }

        /// <summary>
        /// Starts the game and claims the menu with pad One: the Main screen.
        /// </summary>
        public void ToMain()
        {
            Until(() => Menu != null && Field<string>(Menu, "szCurrentMenu") == "Start");
            Press(PlayerIndex.One, Buttons.A);
            Frames(1);
            Assert.Equal("Main", Field<string>(Menu, "szCurrentMenu"));
        }

        public MenuScreen Menu { get { return Screen<MenuScreen>(); } }

        public string CurrentMenu { get { return Field<string>(Menu, "szCurrentMenu"); } }

        /// <summary>
        /// Moves the cursor down to the option with that text.
        /// </summary>
        public void Select(string text)
        {
            XmlContentShared.MenuScreenLayout screen = Field<XmlContentShared.MenuScreenLayout>(Menu, "currentScreen");
            int target = screen.Options.FindIndex(option => option.Text == text);
            Assert.True(target >= 0, "no option " + text + " on " + CurrentMenu);
            while (screen.OptionSelected != target)
                Press(PlayerIndex.One, Buttons.DPadDown);
        }

        /// <summary>
        /// Selects the option with that text and accepts it.
        /// </summary>
        public void Choose(string text)
        {
            Select(text);
            Press(PlayerIndex.One, Buttons.A);
        }

        /// <summary>
        /// True once the game has asked to close.
        /// </summary>
        public bool ExitRequested
        {
            get
            {
                object platform = typeof(Microsoft.Xna.Framework.Game).GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                    .First(member => member.FieldType.Name == "GamePlatform").GetValue(Game);
                return Field<bool>(Game, "_shouldExit") || Field<int>(platform, "_isExiting") > 0;
            }
        }

        public static T Field<T>(object target, string name)
        {
            Type type = target.GetType();
            FieldInfo field = null;
            for (; field == null; type = type.BaseType)
                field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return (T)field.GetValue(target);
        }

        public void Dispose()
        {
            // the guide is one for the process: a dialog left open would keep the next game's boxes from showing
            Until(() => !Guide.IsVisible);
            // only one game runs in a real process: the next test's game gets the invites
            Microsoft.Xna.Framework.Net.NetworkSession.InviteAccepted -= Game.NetworkSession_InviteAccepted;
            if (Game.Session != null)
                Game.Session.Dispose();
            // the game itself is left: disposing it would shut MonoGame's sound down for the next one
        }
    }
}
