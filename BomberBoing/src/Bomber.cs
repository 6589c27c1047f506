using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;


namespace Bomber_Boing
{
    /// <summary>
    /// A player: movement with gravity and jumps, stepped collision against the 45 pixel tile grid,
    /// being stunned by explosions, and throwing bombs.
    /// </summary>
    public class Bomber
    {
        // Bomber size
        private enum BomberSize
        {
            Width = 45,
            Height = 68
        }
        
        /// <summary>
        /// The bomber's frame size as plain ints.
        /// </summary>
        public static class FrameSize
        {
            public const int Width = (int)BomberSize.Width;
            public const int Height = (int)BomberSize.Height;
        }

        private enum BomberSlip { 
            None=0,
            Left=1,
            Right=2,
        }

        /// <summary>
        /// The delay is counted in updates; 6 updates is 100 ms only at 60 updates per second.
        /// </summary>
        private const int shootBombDelay = 6;       // 100ms to fire a bomb
        private const int maxBombs = 2;             // Max two bombs alive

        // Collision: The collision is smaller than the bomber, this way it takes into account the feet of the bomber
        private const int collisionMarginX = 4;     
        private const int collisionMarginY = 3;

        private int victorias;                      // Wined rounds
        private int bomberIndex;                    // Bomber index
        private int shootBombCounter;               // This counter implements a delay between pulsations
        /// <summary>
        /// Updates left in the stun. While it is above zero, new explosion hits only reset it and
        /// do not play the scream again.
        /// </summary>
        private int reventadoCounter;

        public List<Bomb> bombs;                    // Collection of bombs
        private Vector2 position;                   // Position of the bomber
        private float fSpeedFalling;                // The bomber falling speed
        private float fSpeedJumping;                // The bomber jumping speed
        private AnimSprite bomberSequence;          // Animation data
        private Texture2D[] sprites;                // The sprites used by the bombers. Index 3 is the fried bomber
        private Input input;                        // Input from the control
        private int inputIndex;                     // Index of the controller asigned to this player     
        private UInt32 lastInputState;
        private UInt32 currentInputState;
        public bool bReventado;                    // The bomber has been fried/reventado
        public bool bOnFloor;                       // On floor
        public bool bJumping;                       // Jumping
        public bool bAlive;                         // Bomber is alive

        public bool bRequestPause;                  // Request to pause the game
        public bool bRequestDraw;                   // Request to set game as draw
        public bool bRequestQuit;                   // Request to quit the game

        private Rectangle collision;                // The collision rectangle

        private String playerName;                  // Player name
        private bool bMustPlay;                     // Specifies if the player must or not play. A player could become a spectator
        
        /// <summary>
        /// The slip direction is taken from the position change on a slippery floor and is cleared
        /// whenever the bomber is in the air.
        /// </summary>
        private int slip; // slip: 0 = no slip, 1 = medio izq, 2 = medio drcha   

        // Constructor
        public Bomber(Texture2D[] sprites, int bomberIndex)
        {
            this.victorias = 0;
            this.bMustPlay = true;              // By default a player plays in the game
            this.bRequestPause = false;
            this.bRequestDraw = false;
            this.bRequestQuit = false;

            // Sprites        
            this.sprites = sprites;
            this.bomberIndex = bomberIndex;
            
            // Sequence of 16 sprites per row and 3 rows, 
            // running from frame 0 to frame 15 in row 1
            List<int[]> frames = new List<int[]>
            {
                new int[] { 0, 15, 1 }
            };
       
            // The animation's frame size is read from this bomber's own texture, so each bomber's
            // sheet must be 16 columns by 3 rows.
            this.bomberSequence = new AnimSprite(this.sprites[this.bomberIndex].Width, this.sprites[this.bomberIndex].Height, 16, 3, frames);

            // Input
            this.input = new Input();
            this.inputIndex = this.bomberIndex;     // By default, the bomber index is the input index. This value can be changed.

            // Shrunk by the margin on every side: 45 - 8 = 37 wide and 68 - 6 = 62 high, placed at
            // (4, 3).
            collision = new Rectangle(collisionMarginX, collisionMarginY, (int)BomberSize.Width - (collisionMarginX << 1),     // We substract 4 pixels from each width
                                        (int)BomberSize.Height-(collisionMarginY<<1));                                      // We substract 3 pixels from each height
            bombs = new List<Bomb>();
            playerName = "Player " + (bomberIndex+1);
        }

        public Texture2D Sprite
        {
            get
            {
                return sprites[bomberIndex];
            }
            set
            {
                sprites[bomberIndex] = value;
            }
        }

        public Texture2D Reventado
        {
            get
            {
                // Index 3 is the stunned sprite shared by every bomber, so the array needs at
                // least four textures.
                return sprites[3];
            }
            set
            {
                sprites[3] = value;
            }
        }

        public int BombsCount
        {
            get
            {
                return bombs.Count;
            }
        }

        public Texture2D[] Sprites
        {
            get
            {
                return sprites;
            }
        }

        public bool IsAlive
        {
            get
            {
                return bAlive;
            }
            set
            {
                bAlive = value;
            }
        }

        public Rectangle RectCollide
        {
            get
            {
                return collision;
            }
        }

        public Vector2 Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }

        public int BomberIndex
        {
            get
            {
                return bomberIndex;
            }
        }

        public int InputIndex
        {
            get
            {
                return inputIndex;
            }
            set
            {
                inputIndex = value;
            }
        }

        public UInt32 CurrentInputState
        {
            get
            {
                return currentInputState;
            }
        }

        public UInt32 LastInputState
        {
            get
            {
                return lastInputState;
            }
        }

        // Animation data
        public AnimSprite SpriteSequence
        {
            get
            {
                return bomberSequence;
            }
        }

        // Speed of falling. The speed grows with the gravity.
        public float SpeedFalling
        {
            get
            {
                return fSpeedFalling;
            }
            set
            {
                fSpeedFalling = value;
            }
        }

        // Speed of jump. The speed is consumed with the gravity.
        public float SpeedJumping
        {
            get
            {
                return fSpeedJumping;
            }
            set
            {
                fSpeedJumping = value;
            }
        }

        public int Victorias
        {
            get
            {
                return victorias;
            }
            set
            {
                victorias = value;
            }
        }

        public String PlayerName
        {
            get
            {
                return playerName;
            }
            set
            {
                playerName = value;
            }
        }

        public bool MustPlay
        {
            get
            {
                return bMustPlay;
            }
            set
            {
                bMustPlay = value;
            }
        }

        // Reset values
        public void Reset(int playerIndex)
        {
            // Each bomber starts one bomber height (68) above the top of the screen and falls in.
            // Any other index keeps the previous position.
            switch (playerIndex)
            {
                case 0: position = new Vector2(337, -68);
                    break;

                case 1: position = new Vector2(720, -68);
                    break;

                case 2: position = new Vector2(1013, -68);
                    break;
            }
            fSpeedFalling = 0;          // The bomber falls
            bReventado = false;
            bOnFloor = false;           // But the bomber is not on the floor
            bJumping = false;           // Cannot jump
            bAlive = true;              // Bomber alive
            shootBombCounter = 0;       // Shot bomb 
            reventadoCounter = 0;       // Bomber reventado

            bombs.Clear();              // Clear all bombs
            slip = 0;
            bRequestPause = false;
            // bRequestQuit is not cleared here, so a quit request survives a reset.
            bRequestDraw = false;
        }

        /// <summary>
        /// Stores input from another source, such as a network peer, in place of reading the pad.
        /// The previous state is kept so a press can be told apart from a held button.
        /// </summary>
        public UInt32 SetCurrentInput(UInt32 input)
        {
            this.lastInputState = this.currentInputState;
            this.currentInputState = input;
            return currentInputState;
        }

        // Update the input using a controller
        public UInt32 UpdateInput()
        {
            this.lastInputState = this.currentInputState;
            this.currentInputState = this.input.GetState(inputIndex);
            return currentInputState;
        }

        /// <summary>
        /// Updates the Bomber, changing his position based on gravity, input and the stage.
        /// A virtual Bomber is only moved: it is not hurt by explosions, fires no bombs
        /// and is never reported as dead.
        /// </summary>
        /// <param name="stage"></param>
        /// <param name="explosionList"></param>
        /// <param name="sound"></param>
        /// <param name="bVirtual">true: simulates a Bomber locally, false: processes the input fully</param>
        /// <param name="msgList">receives the messages produced by this Bomber</param>
        /// <returns>current position of Bomber</returns>
        public Vector2 Update(Stage stage, List<Explosion> explosionList, Sound sound, bool bVirtual, List<InGameNetworkMessage> msgList)
        {
            bool bFinished = false;
            float stepMult, mult;
            int steps, offset;
            Vector2 inVel;
            Vector2 tmp;

            tmp = position;
            bomberSequence.Update();

            if (!bVirtual)
            {
                if (reventadoCounter > 0) reventadoCounter--;
                // The stun ends on the update that brings the counter down to zero.
                if (reventadoCounter == 0) bReventado = false;

                // Collide with explosions
                foreach (Explosion explosion in explosionList)
                {
                    if (Collision.Collide(this, explosion))
                    {
                        if (reventadoCounter == 0)
                        {
                            sound.PlaySound("grito", Auxfunc.ComputePan((Int32)this.position.X, 100));
                        }
                        bReventado = true;
                        // Every hit restarts the full stun time, so overlapping explosions make it
                        // last longer.
                        reventadoCounter = stage.TimeReventado;
                        break;
                    }
                }
            }

            if (((currentInputState & (UInt32)Input.InputState.Left) > 0) && !bReventado)
            {
                position.X -= stage.SpeedBomberMove;
                bomberSequence.CurrentFrameOffSet = 16;
            }

            if (((currentInputState & (UInt32)Input.InputState.Right) > 0) && !bReventado)
            {
                position.X += stage.SpeedBomberMove;
                bomberSequence.CurrentFrameOffSet = 32;
            }

            // Check the floor            
            if (pisaSuelo(stage) == 0)
            {
                // Only half the jump gravity is used, so falls speed up more slowly than jumps
                // slow down. The fall is applied only when not jumping, because a jump moves the
                // bomber on its own.
                fSpeedFalling += (stage.GravityJump / 2f);
                if (!bJumping) position.Y += fSpeedFalling;
                bOnFloor = false;
            }

            // Slip
            if ((stage.Flags & (uint)Stage.StageFlags.SlipperyFloor) > 0){
                if (this.bOnFloor){                         
                    // The slip only happens while standing, and it pushes on at half speed in the
                    // last direction moved unless that direction is held.
                    if (tmp.X < position.X) this.slip = (int)BomberSlip.Right;
                    else if (tmp.X > position.X) this.slip = (int)BomberSlip.Left;
                    if (this.slip == (int)BomberSlip.Right && ((currentInputState & (UInt32)Input.InputState.Right) == 0)) 
                        position.X += stage.SpeedBomberMove >> 1;
                    else if (this.slip == (int)BomberSlip.Left && ((currentInputState & (UInt32)Input.InputState.Left) == 0))
                        position.X -= stage.SpeedBomberMove >> 1;
                }
                else{
                    this.slip = (int)BomberSlip.None;
                }
            }

            // Keep the bomber inside the screen, Puzzle Bobble style
            if ((stage.Flags & (UInt32)Stage.StageFlags.BlockSides) > 0)
            {
                if (position.X < 0) position.X = 0;
                else if (position.X + (int)BomberSize.Width > 32 * (int)BomberSize.Width) position.X = 31 * (int)BomberSize.Width;
            }

            // The auto jump (it jumps without pressing any button). Doesn't jump if there is a floor above (a stone) (of if it is reventado)
            if ((stage.Flags & (UInt32)Stage.StageFlags.FireFloor) > 0)
            {
                if (!bJumping && bOnFloor && !bReventado && !piedraEncima(stage))
                {
                    bJumping = true;
                    sound.PlaySound("i_burn", Auxfunc.ComputePan((Int32)this.position.X, 100));
                }
            }

            // Select jump (with the selected device). Doesn't jump if there is a floor above (a stone))
            if (((currentInputState & (UInt32)Input.InputState.Up) > 0) && !bJumping && bOnFloor && !bReventado  && !piedraEncima(stage))
            {
                bJumping = true;
                sound.PlaySound("salto", Auxfunc.ComputePan((Int32)this.position.X, 100));
            }

            if (bJumping)
            {
                // The jump speed goes down by the gravity each update, so it turns negative and
                // the bomber comes back down.
                fSpeedJumping -= stage.GravityJump;
                position.Y -= fSpeedJumping;
            }

            inVel = position;
            // Large moves are split into steps of at most 24 pixels so a fast bomber cannot pass
            // through a 45 pixel tile. A move of 60 gives 3 steps of a third each.
            if (Math.Abs(inVel.Y - tmp.Y) > 24)
            {
                steps = (int)(Math.Abs(inVel.Y - tmp.Y) / 24f);
                steps++;
                stepMult = 1.0f / steps;
            }
            else
            {
                steps = 1;
                stepMult = 1.0f;
            }
            mult = 0.0f;
            for (int i = 0; i < steps; ++i)
            {
                mult += stepMult;
                position.Y = inVel.Y * mult + tmp.Y * (1.0f - mult);
                position.X = inVel.X * mult + tmp.X * (1.0f - mult);
                if (inVel.Y >= tmp.Y)
                {
                    if (pisaSuelo(stage) > 0)
                    {
                        fSpeedFalling = 0;
                        // Snaps to the middle of the tile row: y = 100 becomes 2 * 45 + 22 = 112.
                        position.Y /= (int)BomberSize.Width;
                        steps = (int)position.Y;
                        steps *= (int)BomberSize.Width;
                        steps += (int)BomberSize.Width >> 1;
                        position.Y = steps;
                        bOnFloor = true;
                        bJumping = false;
                        fSpeedJumping = stage.SpeedBomberJump;
                        bFinished = true;
                    }
                }
                else if (inVel.Y < tmp.Y)
                {
                    if (choqueCabeza(stage) > 0)
                    {
                        fSpeedFalling = 0;
                        // Snaps to the next tile row down, below the ceiling: y = 100 becomes 3 *
                        // 45 = 135.
                        position.Y /= (int)BomberSize.Width;
                        steps = (int)position.Y;
                        steps++;
                        steps *= (int)BomberSize.Width;
                        position.Y = steps;
                        bJumping = false;
                        fSpeedJumping = stage.SpeedBomberJump;
                        bFinished = true;
                    }
                }
                // Checks 33 pixels in first and then 11 pixels in. On a hit the bomber is pushed
                // to the next tile edge, and the start and target X are reset so the later steps
                // do not bring the wall back.
                if (choqueLateral(stage, 33))
                {
                    offset = (int)position.X;
                    offset /= (int)BomberSize.Width;
                    offset++;
                    offset *= (int)BomberSize.Width;
                    offset -= 32;
                    position.X = offset;
                    tmp.X = position.X;
                    inVel.X = position.X;
                }
                else if (choqueLateral(stage, 11))
                {
                    offset = (int)position.X;
                    // Negative X is set to -45 before dividing, because integer division rounds
                    // toward zero and would pick the wrong tile.
                    if (offset < 0) offset = -(int)BomberSize.Width;
                    offset /= (int)BomberSize.Width;
                    offset *= (int)BomberSize.Width;
                    offset += 33;
                    position.X = offset;
                    tmp.X = position.X;
                    inVel.X = position.X;
                }
                if (bFinished) break;
            }

            // Wraps across the 1440 pixel width, judged by the bomber's centre, so a bomber
            // leaving one side comes in on the other.
            if ((position.X + (int)BomberSize.Width / 2f) < 0) position.X += (int)BomberSize.Width * 32;       // Correct when sprite is on the left edge
            else if ((position.X + (int)BomberSize.Width / 2f) >= (int)BomberSize.Width * 32) position.X -= (int)BomberSize.Width * 32;     // Correct when sprite is on the right edge

            if (!((currentInputState & (uint)Input.InputState.Left) > 0) && !((currentInputState & (uint)Input.InputState.Right) > 0))
            {
                bomberSequence.CurrentFrameOffSet = 0;
            }

            // SHOOT BOMB
            if (!bVirtual)
            {
                if (shootBombCounter>0) shootBombCounter--;

                // A bomb fires only on the update the button goes down, not while it is held.
                // Bombs are sent as messages too, so the other side can build the same bomb.
                if (((currentInputState & (UInt32)Input.InputState.FireLeft) > 0) && ((lastInputState & (UInt32)Input.InputState.FireLeft) == 0) 
                                                                                    && shootBombCounter==0 && !bReventado)
                {
                    if (bombs.Count < maxBombs)
                    {
                        UInt32 uid = stage.GetID() + (UInt32)(1000000 * bomberIndex);

                        if ((currentInputState & (uint)(Input.InputState.Down)) > 0)
                        {
                            bombs.Add(new Bomb(this, true, true, stage, uid));
                            msgList.Add(new InGameNetworkMessage(InGameNetworkMessage.MessageType.FireBomb, 
                                                                            new InGameNetworkMessage.VirtualBomb(position, 
                                                                                                                true, true, uid)));
                        }
                        else
                        {
                            bombs.Add(new Bomb(this, true, false, stage, uid));
                            msgList.Add(new InGameNetworkMessage(InGameNetworkMessage.MessageType.FireBomb,
                                                                            new InGameNetworkMessage.VirtualBomb(position,
                                                                                                                true, false, uid)));
                        }
                        shootBombCounter = shootBombDelay;


                    }
                }

                if (((currentInputState & (UInt32)Input.InputState.FireRight) > 0) && ((lastInputState & (UInt32)Input.InputState.FireRight) == 0)
                                                                                    && shootBombCounter==0 && !bReventado)
                {
                    if (bombs.Count < maxBombs)
                    {
                        UInt32 uid = stage.GetID() + (UInt32)(1000000 * bomberIndex);

                        if ((currentInputState & (uint)(Input.InputState.Down)) > 0)
                        {
                            bombs.Add(new Bomb(this, false, true, stage, uid));
                            msgList.Add(new InGameNetworkMessage(InGameNetworkMessage.MessageType.FireBomb,
                                                                            new InGameNetworkMessage.VirtualBomb(position, 
                                                                                                                false, true, uid)));
                        }
                        else
                        {
                            bombs.Add(new Bomb(this, false, false, stage, uid));
                            msgList.Add(new InGameNetworkMessage(InGameNetworkMessage.MessageType.FireBomb,
                                                                            new InGameNetworkMessage.VirtualBomb(position,
                                                                                                                false, false, uid)));
                        }
                        shootBombCounter = shootBombDelay;
                    }
                }
            }

            // Check if a bomber has died
            if (position.Y > Stage.StageSize.Height && !bVirtual)
            {
                msgList.Add(new InGameNetworkMessage(InGameNetworkMessage.MessageType.BomberDead, (Byte)bomberIndex));
                this.bAlive = false;
            }

            return position;
        }

        // Draw the bomber
        public void Draw(SpriteBatch spriteBatch)
        {
            if (!bReventado) spriteBatch.Draw(sprites[bomberIndex], position, bomberSequence.Frame, Color.White);
            else spriteBatch.Draw(sprites[3], position, Color.White);
        }

        // Collision lateral
        private bool choqueLateral(Stage stage, int offset)
        {
            int tilex, tiley;

            bool bRes = false;

            tilex = Stage.CorrectPositionX(position.X + offset);
            // Checks one pixel above the bottom of the sprite, at foot level.
            tiley = Stage.CorrectPositionY(position.Y + (int)BomberSize.Height - 1);

            bRes = Collision.Collide(tilex, tiley, stage.floor, 45, 45);

            return bRes;
        }

        // Returns the value if the bomber collides against the stage in the feet
        private int pisaSuelo(Stage stage)
        {
            // We deduct that the bomber collides when the actual stepping on grid (tilex, tiley) has
            // some value linked to a tile in a grid of 45x45
            int tilex, tiley;

            int toReturn;

            // Add half the width of the bomber, because the position is taken from its center
            tilex = Stage.CorrectPositionX(position.X + ((int)BomberSize.Width >> 1));
            // Checks one pixel below the feet. The tile row is returned so that zero can mean no
            // floor.
            tiley = Stage.CorrectPositionY(position.Y + (int)BomberSize.Height + 1);

            if (Collision.Collide(tilex, tiley, stage.floor, 45, 45))
            {
                toReturn = tiley;
            }
            else
            {
                toReturn = 0;
            }

            return toReturn;
        }

        // Returns the value if the bomber collides against the stage in the head
        private int choqueCabeza(Stage stage)
        {
            int tilex, tiley;

            int toReturn;

            // Add half the width of the bomber, because the position is taken from its center
            tilex = Stage.CorrectPositionX(position.X + ((int)BomberSize.Width >> 1));
            // Checks 23 pixels above the feet, at the top of the bottom 45 pixel tile of the
            // sprite.
            tiley = Stage.CorrectPositionY(position.Y + (int)BomberSize.Height - 24 + 1);       // the heigth of a bomber is 68 (45+23)

            if (Collision.Collide(tilex, tiley, stage.floor, 45, 45))
            {
                toReturn = tiley;
            }
            else
            {
                toReturn = 0;
            }

            return toReturn;
        }
        // When the bomber is placed below a solid stone, he never will jump. He is over a floor, but he cannot take it.
        private bool piedraEncima(Stage stage)
        {
            bool   res;

            int tile = Stage.CorrectPositionX(this.position.X + ((int)BomberSize.Width >> 1));
            // The tile at the bomber's position Y, the top of the sprite; if it is solid, jumping
            // is blocked.
            int tileOver = Stage.CorrectPositionY(this.position.Y);

            res = Collision.Collide(tile, tileOver, stage.floor, 45, 45);

            return res;
        }
    }
}
