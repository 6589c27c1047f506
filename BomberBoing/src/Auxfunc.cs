using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using System.Globalization;

namespace Bomber_Boing
{
    public static class Auxfunc
    {
        /// <summary>
        /// Utility function for drawing a text with outlines
        /// </summary>
        /// <param name="font">Font to use</param>
        /// <param name="text">Text to draw</param>
        /// <param name="position">Text position</param>
        /// <param name="fontColor">Color of the font inside</param>
        /// <param name="outlineColor">Color of the outline</param>
        /// <param name="outlineSize">Outline size in pixels</param>
        /// <param name="scale">Font scale to apply</param>
        public static void DrawFontOutlined(SpriteBatch spriteBatch, SpriteFont font, String text, Vector2 position, Color fontColor, Color outlineColor, int outlineSize, Vector2 scale)
        {
            // Up-Left
            spriteBatch.DrawString(font,
                text,
                new Vector2(position.X - outlineSize, position.Y - outlineSize),
                outlineColor,
                0f,
                Vector2.Zero,
                scale,
                SpriteEffects.None,
                0);
            // Down-Left
            spriteBatch.DrawString(font,
                text,
                new Vector2(position.X - outlineSize, position.Y + outlineSize),
                outlineColor,
                0f,
                Vector2.Zero,
                scale,
                SpriteEffects.None,
                0);
            // Up-Right
            spriteBatch.DrawString(font,
                text,
                new Vector2(position.X + outlineSize, position.Y - outlineSize),
                outlineColor,
                0f,
                Vector2.Zero,
                scale,
                SpriteEffects.None,
                0);
            // Down-Right
            spriteBatch.DrawString(font,
                text,
                new Vector2(position.X + outlineSize, position.Y + outlineSize),
                outlineColor,
                0f,
                Vector2.Zero,
                scale,
                SpriteEffects.None,
                0);
            // Middle
            spriteBatch.DrawString(font,
                text,
                new Vector2(position.X, position.Y),
                fontColor,
                0f,
                Vector2.Zero,
                scale,
                SpriteEffects.None,
                0);
        }

        /// <summary>
        /// Utility function for drawing a text with an outline in every direction
        /// </summary>
        /// <param name="font">Font to use</param>
        /// <param name="text">Text to draw</param>
        /// <param name="position">Text position</param>
        /// <param name="fontColor">Color of the font inside</param>
        /// <param name="outlineColor">Color of the outline</param>
        /// <param name="outlineSize">Outline size in pixels</param>
        /// <param name="scale">Font scale to apply</param>
        public static void DrawFontOutlinedFull(SpriteBatch spriteBatch, SpriteFont font, String text, Vector2 position, Color fontColor, Color outlineColor, int outlineSize, Vector2 scale)
        {
            // The four straight-side copies are drawn first, then the diagonal copies and the core
            // come from DrawFontOutlined, so the fill always lands on top.
            spriteBatch.DrawString(font,
                        text,
                        new Vector2(position.X - outlineSize, position.Y),
                        outlineColor,
                        0f,
                        Vector2.Zero,
                        scale,
                        SpriteEffects.None,
                        0);
            spriteBatch.DrawString(font,
                        text,
                        new Vector2(position.X, position.Y + outlineSize),
                        outlineColor,
                        0f,
                        Vector2.Zero,
                        scale,
                        SpriteEffects.None,
                        0);
            spriteBatch.DrawString(font,
            text,
            new Vector2(position.X, position.Y - outlineSize),
            outlineColor,
            0f,
            Vector2.Zero,
            scale,
            SpriteEffects.None,
            0);
            spriteBatch.DrawString(font,
            text,
            new Vector2(position.X + outlineSize, position.Y),
            outlineColor,
            0f,
            Vector2.Zero,
            scale,
            SpriteEffects.None,
            0);
            // Rest core
            DrawFontOutlined(spriteBatch, font, text, position, fontColor, outlineColor, outlineSize, scale);
        }

        /// <summary>
        /// Maps a horizontal position on a 1440-wide playfield to a pan value: centre gives 0,
        /// edges give about -scale and +scale, then the shift doubles it. Example: position 1080,
        /// scale 100 gives (360/1440*100) = 25, shifted to 50.
        /// </summary>
        public static int ComputePan(int position, int scale)
        {
            // The cast to int truncates before the shift, so the result is always even; PlaySound
            // later clamps anything beyond -100..100.
            return ((int)((float)(position - (Stage.StageSize.Width / 2)) / Stage.StageSize.Width * scale)) << 1;
        }

        /// <summary>
        /// Only shrinks horizontally: a text wider than width gets X scaled down to fit, Y stays at
        /// 1, and text that already fits is never enlarged. Example: 400 pixels wide into 300 gives
        /// X = 0.75.
        /// </summary>
        public static Vector2 FontScale(SpriteFont font, string text, int width)
        {
            Vector2 scale = Vector2.One;
            Vector2 size = font.MeasureString(text);
            if (size.X > width)
            {
                scale.X = width / size.X;
            }

            return scale;
        }

        /// <summary>
        /// Returns language settings
        /// </summary>
        /// <returns>"es" for spanish and "en" for other</returns>
        public static String GetSystemLanguage()
        {
            // The low byte of the LCID is the primary language, so any country variant of a
            // language maps to the same case.
            int lcid = CultureInfo.CurrentUICulture.LCID; // Language and country
            // sortID is useless for us, we are using just with language
            String language;
            int sortId = lcid & 0xFF;
            switch (sortId)
            {
                // 0x0A is matched as Spanish per the summary; every other language falls back to
                // English.
                case 0x0A:
                    language = "es";
                    break;
                default:
                    language = "en";
                    break;
            }
            return language;
        }

        /// <summary>
        /// Returns the first connected gamepad
        /// </summary>
        /// <returns>PlayerIndex of the first connected gamepad, PlayerIndex.One if none is connected</returns>
        public static PlayerIndex GetFirstGamepPadConnected()
        {
            // Defaults to PlayerIndex.One, so callers cannot tell "pad one connected" from "no pad
            // connected".
            PlayerIndex firstGamepad = PlayerIndex.One;
            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; ++index)
            {
                GamePadState state = GamePad.GetState(index);
                if (state.IsConnected)
                {
                    firstGamepad = index;
                    break;
                }
            }
            return firstGamepad;
        }

        /// <summary>
        /// Obtains a SignedInGamer from the first GamerPad connected
        /// </summary>
        /// <param name="gamer">SignedInGamer obtained</param>
        /// <returns>Returns true if the SignedInGamer is valid</returns>
        public static bool GetFirstSignedInGamer(ref SignedInGamer gamer)
        {
            bool returnValue = false;

            // Scans in player order and stops at the first signed-in gamer; when none is found,
            // gamer is left as passed in and false is returned.
            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; ++index)
            {
                if (Gamer.SignedInGamers[index] != null)
                {
                    gamer = Gamer.SignedInGamers[index];
                    returnValue = true;
                    break;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Converts PlayerIndex into a number
        /// </summary>
        /// <param name="index">PlayerIndex to convert</param>
        /// <returns>-1 for an unknown PlayerIndex, 0 for Player 1, 1 for Player 2, 2 for Player 3 and 3 for Player 4</returns>
        public static int PlayerIndexToNum(PlayerIndex index)
        {
            int returnValue;

            if (index == PlayerIndex.One)
            {
                returnValue = 0;
            }
            else if (index == PlayerIndex.Two)
            {
                returnValue = 1;
            }
            else if (index == PlayerIndex.Three)
            {
                returnValue = 2;
            }
            else if (index == PlayerIndex.Four)
            {
                returnValue = 3;
            }
            else
            {
                // Unreachable for the four defined PlayerIndex values; only an out-of-range cast
                // enum gets here.
                returnValue = -1;
            }

            return returnValue;
        }

        /// <summary>
        /// Converts number into PlayerIndex
        /// </summary>
        /// <param name="index">: 0 for Player 1, 1 for Player 2, 2 for Player 3 and 3 for Player 4</param>
        /// <returns>PlayerIndex.One for an unknown PlayerIndex</returns>
        public static PlayerIndex NumToPlayerIndex(int index)
        {
            PlayerIndex returnValue;

            switch (index)
            {
                case 0:
                    returnValue = PlayerIndex.One;
                    break;
                case 1:
                    returnValue = PlayerIndex.Two;
                    break;
                case 2:
                    returnValue = PlayerIndex.Three;
                    break;
                case 3:
                    returnValue = PlayerIndex.Four;
                    break;
                // Out-of-range numbers, including -1 from PlayerIndexToNum, map back to
                // PlayerIndex.One rather than failing.
                default:
                    returnValue = PlayerIndex.One;
                    break;
            }

            return returnValue;
        }
    }
}
