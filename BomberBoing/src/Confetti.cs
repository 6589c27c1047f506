/*
 * Models one falling confetti piece: the constructor places it just above the screen at a random
 * column with a random size, spin and a saturated color. Update moves it down while it sways
 * sideways and narrows and widens its width to look like it is turning over. Draw renders it
 * centered on its position. IsOut tells the caller when the piece has fallen past the bottom, so
 * the caller can drop it.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Bomber_Boing
{
    class Confetti
    {
        private Texture2D sprite;
        private Vector2 position = new Vector2();
        private int range;
        private int originalPositionX;
        private float scale;
        private Vector2 vScale = new Vector2();
        private float rotation = 0.0f;
        private Color color;
        /// <summary>
        /// Horizontal step in pixels per Update; its sign flips whenever the piece drifts more than
        /// range away from its starting column.
        /// </summary>
        private int inc = 8;
        /// <summary>
        /// Per-Update change of the horizontal scale, -0.2, reversed at 0 and at scale so the
        /// sprite seems to flip over.
        /// </summary>
        private float fInc = -2.0f / 10;
        public Confetti(Texture2D sprite, int screenWidth, Random random)
        {

            this.sprite = sprite;
            // Starts one full sprite size above the top edge, so the piece is hidden on its first
            // frame.
            position.Y = -1 * Math.Max(this.sprite.Width, this.sprite.Height);
            position.X = random.Next(screenWidth + Math.Max(this.sprite.Width, this.sprite.Height)) - Math.Max(this.sprite.Width >> 1,
                this.sprite.Height >> 1);
            // Sway half-width is a random value below screenWidth/8 but never less than 40; for
            // example, 1280 draws 0..159 and this clamps it to 40..159.
            range = Math.Max(random.Next(screenWidth >> 3), 40);
            originalPositionX = (int) position.X;
            // Uniform scale from 0.50 to 0.99.
            scale = (random.Next(50) + 50) / 100.0f;
            vScale.X = scale;
            vScale.Y = scale;
            rotation = (float)random.NextDouble() * MathHelper.TwoPi;

            // flag is 1..7, so at least one of the three channels is 255 and the color is never
            // black.
            int flag = random.Next(1, 8);
            int r = 0;
            int g = 0;
            int b = 0;

            if ((flag & 0x01) != 0)
            {
                r = 255;
            }
            if ((flag & 0x02) != 0)
            {
                g = 255;
            }
            if ((flag & 0x04) != 0)
            {
                b = 255;
            }

            color = new Color((byte)r, (byte)g, (byte)b, (byte)255);
        }

        public void Update()
        {
            this.position.X += inc;
            this.position.Y += 8;
            if (Math.Abs(originalPositionX - (int)position.X) > range)
            {
                inc *= -1;
            }
            vScale.X += fInc;
            // After the reversal the step is applied again, which undoes the overshoot: with scale
            // 0.5 the values run roughly 0.3, 0.1, 0.1, 0.3, 0.5, 0.5, 0.3.
            if (vScale.X < 0 || vScale.X > scale)
            {
                fInc *= -1;
                vScale.X += fInc;
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(sprite, position, null, color, rotation,
                new Vector2(sprite.Width >> 1, sprite.Height >> 1), vScale, SpriteEffects.None, 1.0f);
        }

        public bool IsOut(int screenHeight)
        {
            // Only the vertical position is checked, so a piece counts as out only below the
            // bottom edge.
            return position.Y > screenHeight;
        }
        
        
        
    }

}
