using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace Bomber_Boing
{
    /// <summary>
    /// A falling meteor that drops at a fixed speed and explodes on hitting the floor.
    /// </summary>
    public class Meteor
    {
        // Dimentions
        public enum MeteorSize
        {
            Width = 45,
            Height = 45
        }

        // General stuff
        private const int speedDown = 9;

        // Meteor stuff
        private Vector2 position;
        private bool bAlive;
        private Texture2D sprite;
        private AnimSprite meteorSequence;

        // Networking stuff
        public uint ID;

        /// <summary>
        /// Creates a new meteor
        /// </summary>
        /// <param name="position">Meteor position</param>
        /// <param name="sprite">Meteor sprite</param>
        /// <param name="ID">ID to use with network play</param>
        public Meteor(Vector2 position, Texture2D sprite, uint ID)
        {
            this.position = position;
            this.sprite = sprite;
            this.ID = ID;
            bAlive = true;
            List<int[]> seq = new List<int[]>();
            // Rotates through all 16 frames of a single-row sheet, then jumps back to frame 1.
            int[] rotate = { 0, 15, 1 };
            seq.Add(rotate);
            meteorSequence = new AnimSprite(this.sprite.Width, this.sprite.Height, 16, 1, seq);
        }

        /// <summary>
        /// Checks if the meteor is alive for the first time, if it is alive then you don't have to destroy
        /// </summary>
        public bool IsAlive
        {
            get { return bAlive; }
        }

        /// <summary>
        /// Updates all meteor logic, including collision detection
        /// </summary>
        /// <param name="stage">The stage being played</param>
        /// <param name="explosionSprite">Explosion sprite</param>
        /// <param name="explosionList">List of explosions</param>
        /// <param name="sound">Sound to play when explodes</param>
        /// <param name="bVirtual">Is this meteor from a remote player?</param>
        /// <param name="msgList">List of messages, in case the meteor has exploded this is used to send it as a message</param>
        public void Update(Stage stage, Texture2D explosionSprite, List<Explosion> explosionList, Sound sound, bool bVirtual, List<InGameNetworkMessage> msgList)
        {
            //Sprite animation
            meteorSequence.Update(); // Se podria hacer mas rapido cogiendo el frame directamente

            // Fall at constant speed
            position.Y += speedDown;

            int[] meteorCollide = new int[2];
            // Leaving the bottom kills the meteor, but the collision test below still runs this
            // frame.
            if (position.Y > Stage.StageSize.Height)
            {
                bAlive = false;
            }
            meteorCollide = Collide(stage);
            // Remote meteors never explode locally; like bombs, a hit is only signalled by a
            // positive Y.
            if (meteorCollide[1] > 0 && !bVirtual)
            {
                // 45 / 2 is integer division, giving 22 as the centre offset; dividing by 45 gives
                // the tile.
                stage.ExplodeFloor(meteorCollide[0] / 45, (int)((position.Y + 45 / 2) / 45));
                Explosion expl;
                explosionList.Add(expl = new Explosion(meteorCollide[0], (int)(position.Y + 45 / 2), stage.ExplosionRange, explosionSprite));
                // Outside planet stages, a copy of the explosion is added on the opposite side
                // when it crosses an edge.
                if (expl.DrawingRange.X < 0 - 45 && (stage.Flags & (uint)Stage.StageFlags.BlockSides) == 0)
                {
                    explosionList.Add(expl = new Explosion(meteorCollide[0] + Stage.StageSize.Width + 45, (int)(position.Y + 45 / 2), stage.ExplosionRange, explosionSprite));
                }
                else if (expl.DrawingRange.X + expl.DrawingRange.Width >= Stage.StageSize.Width + 45 && (stage.Flags & (uint)Stage.StageFlags.BlockSides) == 0)
                {
                    explosionList.Add(expl = new Explosion(meteorCollide[0] - Stage.StageSize.Width - 45, (int)(position.Y + 45 / 2), stage.ExplosionRange, explosionSprite));
                }
                bAlive = false;
                sound.PlaySound("meteorito", Auxfunc.ComputePan(meteorCollide[0], 100));
                msgList.Add(new InGameNetworkMessage(InGameNetworkMessage.MessageType.MeteorExplode, new InGameNetworkMessage.VirtualExplosion(meteorCollide[0], position, ID)));
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(sprite, position, meteorSequence.Frame, Color.White);
        }

        /// <summary>
        /// Collides with the floor by bouding box
        /// </summary>
        /// <param name="stage">The stage being played</param>
        /// <returns>Returns in the array: the column and row in which meteor collides</returns>
        public int[] Collide(Stage stage)
        {
            int[] returnValue = { 0, 0 };
            // Tests a single point at the meteor centre, wrapped into the stage by the Stage
            // helpers.
            int posX = Stage.CorrectPositionX((int)position.X + 45 / 2);
            int posY = Stage.CorrectPositionY((int)position.Y + 45 / 2);
            if (Collision.Collide(posX, posY, stage.floor, 45, 45))
            {
                returnValue[0] = posX;
                returnValue[1] = posY;
            }
            return returnValue;
        }
    }
}
