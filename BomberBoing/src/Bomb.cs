/*
 * Simulates one thrown bomb. Each Update moves it along an arc under the stage's gravity, wraps it
 * across the horizontal edges or bounces off them, and checks the move against the floor in small
 * steps so a fast fall cannot skip a tile. When a local bomb hits, it breaks the floor tile, adds
 * one or two explosions, plays a panned sound and queues a network message carrying its ID; a
 * virtual bomb only moves. It shares its bomber's sprite array and removes itself from that
 * bomber's bombs list once dead. Draw reads the frame set by the last Update.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System;

namespace Bomber_Boing
{
    public class Bomb
    {
        // Dimentions
        public enum BombSize
        {
            /// <summary>
            /// Pixel size of the bomb image: Width limits bouncing against a blocked side, and
            /// Height sets how deep the lower floor probe in chocaBomba looks.
            /// </summary>
            Width = 45,
            Height = 45
        }

        // General variables
        private const float fSpeedDown = 4.5f;
        /// <summary>
        /// Horizontal distance in pixels from the bomb's center to each of the two side floor
        /// probes in chocaBomba.
        /// </summary>
        public const int bombCollideRange = 10;

        // Bomb specific stuff
        private Bomber bomber;
        /// <summary>
        /// Top-left corner where Draw places the sprite; collision uses its center, position.X plus
        /// half of Bomber.FrameSize.Width.
        /// </summary>
        private Vector2 position;
        /// <summary>
        /// move.X holds only the direction, -1 or 1, which Update scales by stage.SpeedBombMove;
        /// move.Y is the vertical speed, positive upwards because Update subtracts it from the
        /// screen Y.
        /// </summary>
        private Vector2 move;
        private bool bAlive = true;
        private AnimSprite bombSequence;
        /// <summary>
        /// Set for downward throws; it makes the lower probe in chocaBomba look 11 pixels deeper.
        /// </summary>
        private bool bDown;

        // Networking stuff
        public uint ID;

        /// <summary>
        /// Creates a new bomb
        /// </summary>
        /// <param name="bomber">Bomber that threw the bomb</param>
        /// <param name="left">Is this bomb thrown to the left?</param>
        /// <param name="down">Is this bomb thrown downwards?</param>
        /// <param name="stage">Stage being played</param>
        /// <param name="ID">ID of this bomb to network</param>
        public Bomb(Bomber bomber, bool left, bool down, Stage stage, uint ID)
        {
            this.ID = ID;
            this.bomber = bomber;
            position = this.bomber.Position;
            bDown = down;
            if (left)
            {
                move.X = -1f;
            }
            else
            {
                move.X = 1f;
            }
            if (down)
            {
                // Negative, as Update subtracts move.Y: a bomb thrown down starts falling at once.
                move.Y = -fSpeedDown;
            }
            else
            {
                // An upward throw starts at the stage's jump speed and loses stage.GravityBomb
                // every Update, so it rises, slows and then falls.
                move.Y = stage.SpeedBombJump;
            }
            List<int[]> seq = new List<int[]>();
            // AnimSprite plays frames 0 up to 7, then down to 1, then back to 0, and repeats.
            int[] rotate = { 0, 7, 1 };
            seq.Add(rotate);
            // Sprites[4] is cut into 4 columns and 2 rows, giving the eight frames used above.
            bombSequence = new AnimSprite(this.bomber.Sprites[4].Width, this.bomber.Sprites[4].Height, 4, 2, seq);
        }

        // Read-only variables
        /// <summary>
        /// Checks if this bomb is alive, if it is alive then you don't have to destroy
        /// </summary>
        public bool IsAlive
        {
            get { return bAlive; }
        }
        /// <summary>
        /// Gets or sets bomb position
        /// </summary>
        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        /// <summary>
        /// Process all bomb logic
        /// </summary>
        /// <param name="stage">The stage being played</param>
        /// <param name="explosionList">All explosions alive</param>
        /// <param name="sound">Sound to play a sound when it explodes</param>
        /// <param name="bVirtual">It is this bomb located in a remote player?</param>
        /// <param name="msgList">List of messages to be sent, it is this bomb that explodes then this is used to send the message that the bomb has exploded</param>
        /// <returns>Returns the last computed position</returns>
        public Vector2 Update(Stage stage, List<Explosion> explosionList, Sound sound, bool bVirtual, List<InGameNetworkMessage> msgList)
        {
            Vector2 lastPosition = position;
            // The animation advances first, so the Frame that Draw reads matches this Update.
            bombSequence.Update();

            position.X += stage.SpeedBombMove * move.X;
            position.Y -= move.Y;
            move.Y -= stage.GravityBomb;

            int[] bombCollide = new int[2];

            // With BlockSides set, reversing move.X makes the bomb bounce off either edge, and
            // Draw turns it to face the new direction.
            if ((stage.Flags & (uint)Stage.StageFlags.BlockSides) != 0)
            {
                if (position.X < 0 || position.X + (float)BombSize.Width > Stage.StageSize.Width)
                {
                    move.X *= -1;
                }
            }
            // Wrapping tests the bomb's center, not its left edge, so the bomb switches sides once
            // half of it has crossed.
            if (position.X + Bomber.FrameSize.Width / 2 < 0)
            {
                position.X += Stage.StageSize.Width;
            }
            else if (position.X + Bomber.FrameSize.Width / 2 >= Stage.StageSize.Width)
            {
                position.X -= Stage.StageSize.Width;
            }
            Vector2 newPosition = position;
            bool bColisionDetected = false;
            float fSpeedY = (float)Math.Abs(newPosition.Y - lastPosition.Y);
            int iterations;
            float fDivisions;
            // Splits large vertical moves so each step is under 24 pixels; for a 50 pixel drop,
            // iterations is 50/24 = 2, plus 1 = 3, and each step covers a third of the move.
            if (fSpeedY > 24f)
            {
                iterations = (int)(fSpeedY / 24f);
                iterations++;
                fDivisions = 1f / ((float)iterations);
            }
            else
            {
                iterations = 1;
                fDivisions = 1f;
            }
            float interpolation = 0f;

            // If wrapping made X jump across the stage, newPosition is shifted back by the stage
            // width so the steps follow the short path over the edge instead of sweeping across
            // the whole stage.
            if (Math.Abs(lastPosition.X - newPosition.X) > 1000)
            {
                if (newPosition.X > lastPosition.X) {
                    newPosition.X -= Stage.StageSize.Width;
                }
		else {
                    newPosition.X += Stage.StageSize.Width;
                }
            }

            // Walks from the old position to the new one in equal fractions, wrapping X again and
            // probing the floor at each step. It stops at the first hit, so position is left at
            // the contact point rather than at the end of the move.
            if (newPosition.Y >= lastPosition.Y)
            { // Then the bomb goes downwards
                for (int div = 0; div < iterations; ++div)
                {
                    interpolation += fDivisions;
                    position.Y = newPosition.Y * interpolation + (lastPosition.Y * (1 - interpolation));
                    position.X = newPosition.X * interpolation + (lastPosition.X * (1 - interpolation));
                    if (position.X + Bomber.FrameSize.Width / 2 < 0)
                    {
                        position.X += Stage.StageSize.Width;
                    }
                    else if (position.X + Bomber.FrameSize.Width / 2 >= Stage.StageSize.Width)
                    {
                        position.X -= Stage.StageSize.Width;
                    }
                    bombCollide = chocaBomba(stage);
                    if (bombCollide[1] > 0)
                    {
                        bColisionDetected = true;
                        break;
                    }
                }
            }
            else if (newPosition.Y < lastPosition.Y)
            {
                for (int div = 0; div < iterations; ++div)
                {
                    interpolation += fDivisions;
                    position.Y = newPosition.Y * interpolation + (lastPosition.Y * (1 - interpolation));
                    position.X = newPosition.X * interpolation + (lastPosition.X * (1 - interpolation));
                    if (position.X + Bomber.FrameSize.Width / 2 < 0)
                    {
                        position.X += Stage.StageSize.Width;
                    }
                    else if (position.X + Bomber.FrameSize.Width / 2 >= Stage.StageSize.Width)
                    {
                        position.X -= Stage.StageSize.Width;
                    }
                    bombCollide = chocaBomba(stage);
                    if (bombCollide[1] > 0)
                    {
                        bColisionDetected = true;
                        break;
                    }
                }
            }

            // Si la bomba ha chocado explotamos (obviamente... jeje :P)
            if (bColisionDetected && !bVirtual)
            {
                // Floor tiles are 45 pixels square, matching the size passed to Collision.Collide;
                // a hit at x = 100 breaks column 2. The row uses position.Y, not the probe's y.
                stage.ExplodeFloor(bombCollide[0] / 45, (int)((position.Y + Bomber.FrameSize.Height / 2) / 45));
                Explosion expl;
                explosionList.Add(expl = new Explosion(bombCollide[0], (int)(position.Y + Bomber.FrameSize.Height / 2), stage.ExplosionRange, bomber.Sprites[5]));
                // Unless the sides are blocked, an explosion that reaches past one edge gets a
                // copy shifted by the stage width plus a frame width, so it also shows on the
                // wrapped side.
                if (expl.DrawingRange.X < 0 - Bomber.FrameSize.Width && (stage.Flags & (uint)Stage.StageFlags.BlockSides) == 0)
                {
                    explosionList.Add(expl = new Explosion(bombCollide[0] + Stage.StageSize.Width + Bomber.FrameSize.Width, (int)(position.Y + Bomber.FrameSize.Height / 2), stage.ExplosionRange, bomber.Sprites[5]));
                }
                else if (expl.DrawingRange.X + expl.DrawingRange.Width >= Stage.StageSize.Width + Bomber.FrameSize.Width && (stage.Flags & (uint)Stage.StageFlags.BlockSides) == 0)
                {
                    explosionList.Add(expl = new Explosion(bombCollide[0] - Stage.StageSize.Width - Bomber.FrameSize.Width, (int)(position.Y + Bomber.FrameSize.Height / 2), stage.ExplosionRange, bomber.Sprites[5]));
                }
                // Random.Next(1, 3) yields 1 or 2, choosing between two sound cues. ComputePan
                // maps the x position to a stereo pan, and PlaySound clamps it to -100..100.
                sound.PlaySound("bomba" + stage.RandomNumber.Next(1, 3), Auxfunc.ComputePan(bombCollide[0], 100));
                // Sends the explosion point and this bomb's ID, so the remote copy can be matched
                // and exploded there.
                msgList.Add(new InGameNetworkMessage(InGameNetworkMessage.MessageType.BombExplode, new InGameNetworkMessage.VirtualExplosion(bombCollide[0], position, ID)));
                bAlive = false;
            }
            // A bomb that falls below the stage dies without exploding; this is the only way a
            // virtual bomb dies in this method.
            if (position.Y > Stage.StageSize.Height)
            {
                bAlive = false;
            }

            if (!bAlive && !bVirtual)
            {
                // Removal changes bomber.bombs while the caller may still be looping over it, so
                // that loop must allow the list to shrink; virtual bombs are not removed here.
                bomber.bombs.Remove(this);
            }
            return position;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // The sprite faces left as drawn, so a bomb moving right is flipped horizontally.
            if (move.X < 0)
            {
                spriteBatch.Draw(bomber.Sprites[4], position, bombSequence.Frame, Color.White);
            }
            else
            {
                spriteBatch.Draw(bomber.Sprites[4], position, bombSequence.Frame, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 0f);
            }
        }

        /// <summary>
        /// Collision detection with the floor
        /// </summary>
        /// <param name="stage">The stage being played</param>
        /// <returns>Returns the collision </returns>
        private int[] chocaBomba(Stage stage)
        {
            int[] retorno = { 0, 0 };
            // First probe sits bombCollideRange to the left of center. X is wrapped into the stage
            // because the bomb can hang over an edge.
            int posX = (int)position.X + Bomber.FrameSize.Width / 2 - bombCollideRange;
            if (posX < 0)
            {
                posX += Stage.StageSize.Width;
            }
            else if (posX >= Stage.StageSize.Width)
            {
                posX -= Stage.StageSize.Width;
            }
            // Y is clamped to 0..stage height. Update treats retorno[1] > 0 as a hit, so a probe
            // with y clamped to 0 counts as no hit.
            int posY = (int)position.Y;
            if (posY < 0)
            {
                posY = 0;
            }
            else if (posY > Stage.StageSize.Height)
            {
                posY = Stage.StageSize.Height;
            }
            if (Collision.Collide(posX, posY + Bomber.FrameSize.Height / 2, stage.floor, 45, 45))
            {
                retorno[0] = posX;
                retorno[1] = posY;
            }
            // The right-hand probe runs only if the left one missed, so the left point wins when
            // both touch.
            if (retorno[1] == 0)
            {
                posX = (int)position.X + Bomber.FrameSize.Width / 2 + bombCollideRange;
                if (posX < 0)
                {
                    posX += Stage.StageSize.Width;
                }
                else if (posX >= Stage.StageSize.Width)
                {
                    posX -= Stage.StageSize.Width;
                }
                if (Collision.Collide(posX, posY + Bomber.FrameSize.Height / 2, stage.floor, 45, 45))
                {
                    retorno[0] = posX;
                    retorno[1] = posY;
                }
            }
            if (retorno[1] == 0)
            {
                //Comprobamos las bombas que tiran hacia abajo
                posX = (int)position.X + Bomber.FrameSize.Width / 2;
                if (posX < 0)
                {
                    posX += Stage.StageSize.Width;
                }
                else if (posX >= Stage.StageSize.Width)
                {
                    posX -= Stage.StageSize.Width;
                }
                // The third probe is centered and lower, at the bomb's bottom, or 11 pixels above
                // it for upward throws. It catches floor directly under a bomb that the two side
                // probes miss.
                posY = (int)position.Y + (int)BombSize.Height - (bDown ? 0 : 11);
                if (posY < 0)
                {
                    posY = 0;
                }
                else if (posY > Stage.StageSize.Height)
                {
                    posY = Stage.StageSize.Height;
                }
                if (Collision.Collide(posX, posY + Bomber.FrameSize.Height / 2, stage.floor, 45, 45))
                {
                    retorno[0] = posX;
                    retorno[1] = posY;
                }
            }
            return retorno;
        }
    }
}
