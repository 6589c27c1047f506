/*
 * Reads one gamepad and packs its state into a bitmask of InputState flags. Directions come from
 * the D-pad or from the left stick past 0.2. Fire flags come from face buttons, shoulders, or
 * triggers past 0.1. Start, Back+A and Back+B return early, so in those calls the fire bits are
 * never set.
 */
using System;
using Microsoft.Xna.Framework.Input;

namespace Bomber_Boing
{
    class Input
    {
        /// <summary>
        /// Cleared at the start of every GetState call, so nothing carries over between calls; it
        /// only holds the last result.
        /// </summary>
        private uint inputState;
        private GamePadState currentState;

        public enum InputState : uint
        {
            Up = 1,             
            Down = 2,
            Left = 4,
            Right = 8,
            FireLeft = 16,          // X, Y, left shoulder or left trigger
            FireRight = 32,         // A, B, right shoulder or right trigger
            /// <summary>
            /// These three use bits 28, 29 and 30, far from the low direction and fire bits, so
            /// they can be combined with them in one mask.
            /// </summary>
            Pause = 268435456,      // Start
            Draw = 536870912,       // Back + A
            Quit = 1073741824       // Back + B
        }

        public Input()
        {
            inputState = 0;
        }

        // Get the state of the device assigned to this player
        public UInt32 GetState(int index)
        {
            inputState = 0;

            // The numeric player index is converted before the gamepad is queried.
            currentState = GamePad.GetState(Auxfunc.NumToPlayerIndex(index));
                            
            if (currentState.DPad.Up == ButtonState.Pressed || currentState.ThumbSticks.Left.Y > 0.2f)
                inputState |= (int)InputState.Up;

            if (currentState.DPad.Down == ButtonState.Pressed || currentState.ThumbSticks.Left.Y < -0.2f)
                inputState |= (int)InputState.Down;

            if (currentState.DPad.Left == ButtonState.Pressed || currentState.ThumbSticks.Left.X < -0.2f)
                inputState |= (int)InputState.Left;

            if (currentState.DPad.Right == ButtonState.Pressed || currentState.ThumbSticks.Left.X > 0.2f)
                inputState |= (int)InputState.Right;

            // Pause
            if (currentState.IsButtonDown(Buttons.Start))
            {
                inputState |= (int)InputState.Pause;
                return inputState;
            }

            // Start is checked first, so Start held with Back+A yields only Pause. Back+A is
            // checked before Back+B, so holding Back, A and B yields Draw. Direction bits set
            // above are kept in all three early returns.
            if (currentState.IsButtonDown(Buttons.Back) && currentState.IsButtonDown(Buttons.A))
            {
                inputState |= (int)InputState.Draw;
                return inputState;
            }

            if (currentState.IsButtonDown(Buttons.Back) && currentState.IsButtonDown(Buttons.B))
            {
                inputState |= (int)InputState.Quit;
                return inputState;
            }

            if (currentState.Buttons.X == ButtonState.Pressed ||
                currentState.Buttons.Y == ButtonState.Pressed ||
                currentState.Buttons.LeftShoulder == ButtonState.Pressed || 
                currentState.Triggers.Left > 0.1f)
            {
                inputState |= (int)InputState.FireLeft;
            }

            if (currentState.Buttons.A == ButtonState.Pressed ||
                currentState.Buttons.B == ButtonState.Pressed ||
                currentState.Buttons.RightShoulder == ButtonState.Pressed || 
                currentState.Triggers.Right > 0.1f)
            {
                inputState |= (int)InputState.FireRight;
            }

            return inputState;
        }
    }
}
