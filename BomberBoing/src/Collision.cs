/*
 * Tests overlap in two ways: a pixel point against a byte grid of tiles, and one rectangle against
 * another. The bomber-versus-explosion case builds the bomber's box from its position plus its
 * collision offsets, then reuses the rectangle test.
 */
using Microsoft.Xna.Framework;

namespace Bomber_Boing
{
   public class Collision
   {
        // Constructor
        public Collision()
        {
            
        }
        
        // Collide the rectangle with the matrix
        public static bool Collide(int x, int y, byte[,] matrix, int tileWidth, int tileHeight)
        {
            // The pixel coordinates are divided by the tile size to pick one cell, and any nonzero
            // byte counts as solid. Callers must pass coordinates inside the grid, because the
            // indices are not checked.
            bool bRes = false;

            // Check collisions on a fast way
            if (matrix[x / tileWidth, y / tileHeight] != 0) bRes = true;

            return bRes;
        }

        // Collide a bomber with an explosion
        public static bool Collide(Bomber bomber, Explosion explosion)
        {
            return Collide(new Rectangle((int)bomber.Position.X + bomber.RectCollide.X,
                                                (int)bomber.Position.Y + bomber.RectCollide.Y,
                                                bomber.RectCollide.Width,
                                                bomber.RectCollide.Height),
                                                explosion.Collision);
        }

        // Collide two rectangles
        public static bool Collide(Rectangle rect1, Rectangle rect2)
        {
            // The comparisons are strict, so rectangles that only touch still collide; e.g. rect1
            // at X=0 with Width=10 against rect2 at X=10 gives 10 < 10 as false, so the result is
            // true.
            if (rect1.X > (rect2.X + rect2.Width)
	         || (rect1.X + rect1.Width) < rect2.X
	         || rect1.Y > (rect2.Y + rect2.Height)
	         || (rect1.Y + rect1.Height) < rect2.Y)
	         return false;

            return true;
        }
   }
}
