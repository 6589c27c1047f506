using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Bomber_Boing
{
    /// <summary>
    /// An explosion snapped to the 45 pixel grid that plays its ten frames once and then reports
    /// itself finished.
    /// </summary>
    public class Explosion
    {
        private Rectangle rectDraw;                         // Draw rectangle
        private Rectangle rectCollide;                      // Collision rectangle
        private Texture2D sprite;                           // Texture
        private AnimSprite explosionSequence;               // Animation data
        private bool bFinished;                             // Explosion finished

        // Constructor of the explosion. This rectangle creates the explosion at position x,y
        public Explosion(int x, int y, int range, Texture2D sprite)
        {
            // For range 2, rounded is 2 and wide is 2 * 45 + 45 = 135, so the collision area is
            // three tiles across.
            int wide, high;

            this.sprite = sprite;
            
            // Adjust to grid
            x /= 45;
            x *= 45;

            y /= 45;
            y *= 45;

            // Used because the explosion is rounded when it 
            // reaches to the max range.
            int rounded = (range - 1) * 2;

            // Round the size of the explosion taking into account that "range" is in 
            // memory 2d blocks (45x45)
            wide = rounded * 45 + 45;
            // For range 1 the size is one tile (45); each extra point of range adds two tiles, one
            // on each side.
            high = rounded * 45 + 45;
            
            // Create the drawing rectangle
            // The extra 22 comes from the fact that the width, heigth and
            // position of the bomber is based on its center, and not
            // based on 45x45 square with his feet in the point x, y (
            // being x, y the position of the bomber)
            rectDraw = new Rectangle(x - ((range - 1) * 45) - 22, y - ((range - 1) * 45) - 22, wide + 45, high + 45);

            // Adjust the collision rectangle to produce the effect of the explosion.
            // As the drawing rectangle is 45 pixels higher and wider, we displace
            // the rectangle 22 pixels in each axis and make it 45 pixels smaller.
            rectCollide = new Rectangle(rectDraw.X + 22, rectDraw.Y + 22, rectDraw.Width - 45, rectDraw.Height - 45);

            // Sequence of 10 sprites in one row, from frame 0 to frame 9
            List<int[]> frames = new List<int[]>
            {
                new int[] { 0, 9 }
            };

            // The frame size is taken from the texture size, so the sheet must hold ten frames of
            // equal width in a single row.
            explosionSequence = new AnimSprite(this.sprite.Width, this.sprite.Height, 10, 1, frames);
        }

        public bool IsFinished
        {
            get
            {
                return bFinished;
            }
        }

        public Rectangle Collision
        {
            get
            {
                return rectCollide;
            }
        }

        public Rectangle DrawingRange
        {
            get
            {
                return rectDraw;
            }
        }

        // Update the game
        public void Update()
        {
            // Update only moves the animation on; the explosion is marked finished in Draw, so it
            // never finishes unless it is drawn.
            explosionSequence.Update();
        }

        // Draw the explosion
        public void Draw(SpriteBatch spriteBatch)      
        {
            if (!bFinished)
            {
                spriteBatch.Draw(sprite, rectDraw, explosionSequence.Frame, Color.White);
            }
            
            // We are waiting for the animation to stop, so we
            // can delete the explosion, which will make the
            // explosion disappear.
            if (explosionSequence.SequenceFinished == true)
            {
                bFinished = true;
            }
        }
    }
}
