// Stand-in for the Xbox 360 gamepads (a device): shadows MonoGame's GamePad (warning CS0436).
// A connected pad is read through MonoGame; otherwise pads One, Two and Three are played on the
// keyboard (see README) and pad Four is not connected.
extern alias MonoGameFramework;

using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Input
{
    public static class GamePad
    {
        // D-pad up, down, left, right; A, B, X, Y; Start, Back; left and right trigger.
        private static readonly Keys[][] keySets =
        {
            new[] { Keys.Up, Keys.Down, Keys.Left, Keys.Right, Keys.Enter, Keys.Back, Keys.Delete, Keys.Insert, Keys.Space, Keys.Escape, Keys.PageDown, Keys.PageUp },
            new[] { Keys.W, Keys.S, Keys.A, Keys.D, Keys.F, Keys.G, Keys.R, Keys.T, Keys.D1, Keys.D2, Keys.Q, Keys.E },
            new[] { Keys.I, Keys.K, Keys.J, Keys.L, Keys.N, Keys.M, Keys.U, Keys.O, Keys.D8, Keys.D9, Keys.Y, Keys.P }
        };

        private static readonly Buttons[] keyButtons =
        {
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight,
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Start, Buttons.Back
        };

        private static readonly Dictionary<PlayerIndex, GamePadState> setStates = new Dictionary<PlayerIndex, GamePadState>();

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            GamePadState state;
            if (setStates.TryGetValue(playerIndex, out state))
                return state;

            state = MonoGameFramework::Microsoft.Xna.Framework.Input.GamePad.GetState(playerIndex);
            if (state.IsConnected || (int)playerIndex >= keySets.Length)
                return state;

            Keys[] keys = keySets[(int)playerIndex];
            KeyboardState keyboard = Keyboard.GetState();
            ButtonState[] dPad = new ButtonState[4];
            Buttons pressed = 0;
            for (int i = 0; i < keyButtons.Length; i++)
            {
                if (!keyboard.IsKeyDown(keys[i]))
                    continue;
                pressed |= keyButtons[i];
                if (i < dPad.Length)
                    dPad[i] = ButtonState.Pressed;
            }
            GamePadTriggers triggers = new GamePadTriggers(keyboard.IsKeyDown(keys[10]) ? 1f : 0f, keyboard.IsKeyDown(keys[11]) ? 1f : 0f);
            return new GamePadState(new GamePadThumbSticks(), triggers, new GamePadButtons(pressed), new GamePadDPad(dPad[0], dPad[1], dPad[2], dPad[3]));
        }

        /// <summary>
        /// For tests: the state a pad reports from now on; null gives the pad back.
        /// </summary>
        public static void SetState(PlayerIndex playerIndex, GamePadState? state)
        {
            if (state.HasValue)
                setStates[playerIndex] = state.Value;
            else
                setStates.Remove(playerIndex);
        }
    }
}
