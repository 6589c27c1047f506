/*
 * Holds the rules of one stage and its destructible floor. The constructor turns a number from 1
 * to 30 into a stage (1 to 10) and a sub-stage (1 to 3), and sets gravity, speeds, explosion
 * range, floor color, flags and asset names from the stage. GenerateFloor fills the byte grid at
 * random, while ExplodeFloor and Update clear cells to 0. CorrectCoords and the static position
 * helpers keep indices and pixel positions inside the field. Update animates the stage 5 floor on
 * every peer, then, on the host only, spawns stage 8 meteors and removes stage 9 floor cells,
 * appending an InGameNetworkMessage for each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Bomber_Boing.Screens;
using Microsoft.Xna.Framework.Graphics;

namespace Bomber_Boing
{
    public class Stage
    {
        /// <summary>
        /// tamanho do array do chão, em tiles abstratas (não em pixels)
        /// </summary>
        public enum FloorSize
        {
            Width = 32,
            Height = 24
        }
        /// <summary>
        /// tamanho de savada unidade do chão, em pixels, relativa a resolução do jogo
        /// </summary>
        public enum FloorTileSize
        {
            Width = 45,
            Height = 45
        }
        /// <summary>
        /// Valid stage numbers accepted by the constructor.
        /// </summary>
        public enum Range
        {
            Min = 1,
            Max = 30
        }
       
        private float gravityJump;
        private float gravityBomb;
        private int stageNumber;
        private int subStageNumber;
        private int numFloor;
        private int number;
        private int speedBomberMove;
        private int speedBomberJump;
        private int speedBombMove;
        private int speedBombJump;
        private int explosionRange; //em unidades abstratas, independe da resolução gráfica
        private int timeReventado;
        private int floorAlpha;
        private Color floorColor;
        /// <summary>
        /// Bitmask of StageFlags values, exposed through Flags.
        /// </summary>
        private uint stageFlags;
        /// <summary>
        /// Floor grid indexed [column, row] with row 0 at the top; GenerateFloor sets cells to 1,
        /// and ExplodeFloor and the stage 9 drill clear them to 0.
        /// </summary>
        public byte[,] floor;
        private string szBackgroundName;
        private string[] szFloorTileName;
        private Texture2D meteorSprite;
        private Random random;

        /// <summary>
        /// Next ID handed out by GetID, starting at 0.
        /// </summary>
        private uint IDs;

        /// <summary>
        /// Alpha step for the stage 5 fading floor; its sign flips at the ends of the range.
        /// </summary>
        private int floorAlphaInc = 4;

        [Flags]
        public enum StageFlags : uint
        {
            SlipperyFloor = 0x00000001, //chão escorregadio, reduz a força de atrito quando bolhas do Bomber passam por cima
            BlockSides = 0x00000002, //as laterais não são transitáveis, se bater repica
            FireFloor = 0x00000004, //bolhadas que passarem por cima, queimam essa, se reproduzindo caso tenham espaço disponível

        }

        /// <summary>
        /// The play field, in pixels, as plain ints.
        /// </summary>
        public static class StageSize
        {
            public const int Width = (int)Game1.GameScreenSize.Width;
            public const int Height = (int)Game1.GameScreenSize.Height;
        }

        public Stage(int number, Game1 game)
        {
            if (number < (int)Range.Min || number > (int)Range.Max)
            {
                throw new Exception("valor de fase fuera de rango");
            }
            this.number = number;

            // Every three numbers form one stage: number 7 gives i = 6, stage 3, sub-stage 1, and
            // number 30 gives stage 10, sub-stage 3.
            int i = number - 1;
            stageNumber = (i / 3) + 1;
            subStageNumber = (i % 3) + 1;

            // The grid has 29 rows while FloorSize.Height is 24; GenerateFloor and CorrectCoords
            // only reach rows 0 to 23.
            floor = new byte[(int)FloorSize.Width, 29];
            //uma basezinha máxima pra gravidade pra fazer que o pulo, por exemplo, de máximo exatamente até o topo da tela lá no máximo
            gravityJump = 1.6875f;
            gravityBomb = 2.025f;
            speedBomberMove = 9;
            speedBomberJump = 32;
            speedBombMove = 12;
            speedBombJump = 34;
            stageFlags = 0;
            explosionRange = 2;
            timeReventado = 60;
            floorAlpha = 255;
            random = new Random();
            IDs = 0;

            // For number 7 this gives "fondo3-1".
            szBackgroundName = "fondo" + stageNumber + '-' + subStageNumber;

            
            floorColor = Color.White;

            //special rules try...hihi
            if (stageNumber == 2)
            {
                // Stage 2 raises both gravities by a third: 1.6875 × 4/3 = 2.25 and 2.025 × 4/3 =
                // 2.7.
                gravityJump = 2.25f;
                gravityBomb = 2.7f;
            }
            if (stageNumber == 3)
            {
                stageFlags |= (uint)StageFlags.SlipperyFloor;
                // Stage 3 makes the floor partly transparent through its color alpha of 200, while
                // FloorAlpha stays 255.
                floorColor = new Color((byte)0xff, (byte)0xff, (byte)0xff, (byte)200);
            }
            if (stageNumber == 4)
            {
                explosionRange = 3;
            }
            if (stageNumber == 5)
            {
                // Starts at 252, just inside the bounce limit used in Update.
                floorAlpha = 255 - (Math.Abs(floorAlphaInc) - 1);
            }
            if (stageNumber == 6)
            {
                // Stage 6 lowers jump gravity to 0.8 of the base (1.35) and bomb gravity to 1.575.
                gravityJump = 1.35f;
                gravityBomb = 1.575f;
            }
            if (StageNumber == 7)
            {
                stageFlags |= (uint)StageFlags.BlockSides;
            }
            if (StageNumber == 8)
            {
                // Stage 8 meteors use the game's tenth sprite.
                meteorSprite = game.Sprites[9];
            }
            if (stageNumber == 10)
            {
                stageFlags |= (uint)StageFlags.FireFloor;
            }


            //tiles do chão de acordo com a fase
            numFloor = 1; //todas fases terão 1 tile de chao mais grama

            szFloorTileName = new string[numFloor];
            // With numFloor = 1 this loop runs once, giving for example "Piedra3_1" for stage 3.
            for (int j = 1; j <= numFloor; j++)
            {
                szFloorTileName[j - 1] = "Piedra" + stageNumber + '_' + j;

            }

        }

        public Random RandomNumber
        {
            get
            {
                return random;
            }
        }

        /// <summary>
        /// must only be called on host
        /// </summary>
        public void Update(GameScreen screen, List<InGameNetworkMessage> msgList)
        {
            // The fade runs before the host check, so every peer animates it locally. Starting at
            // 252 with step 4, the step flips to -4, alpha falls to 0, flips back and climbs to
            // 252, cycling through multiples of 4.
            if (StageNumber == 5)
            {
                if (floorAlpha > (255 - Math.Abs(floorAlphaInc)) || floorAlpha < Math.Abs(floorAlphaInc))
                {
                    floorAlphaInc *= -1;
                }
                floorAlpha += floorAlphaInc;
                floorColor = new Color((byte)0xff, (byte)0xff, (byte)0xff, (byte)floorAlpha);
            }

            // Peers that are not the host stop here; the changes below happen on the host and are
            // each described in msgList.
            if (screen.ScreenGame.Session != null && !screen.ScreenGame.Session.IsHost)
            {
                return;
            }

            // A meteor spawns whenever none exists, plus a 1 in 100 chance on each Update. Its x
            // is 0 to StageSize.Width inclusive and y = -45, one tile above the field.
            if (stageNumber == 8 && (screen.MeteorList.Count < 1 || random.Next(1, 101) == 1))
            {
                Vector2 position = new Vector2(random.Next(0, StageSize.Width + 1), -45);
                uint id = GetID();
                screen.MeteorList.Add(new Meteor(position 
                    , screen.ScreenGame.Sprites[9]
                    , id));
                // The message carries the same position and ID given to the local meteor.
                msgList.Add(new InGameNetworkMessage(InGameNetworkMessage.MessageType.FireMeteor, new InGameNetworkMessage.VirtualMeteor(position, id)));
            }

            // Stage 9 drills out a cell with a 1 in 10 chance per Update.
            if (StageNumber == 9 && random.Next(1, 11) == 1)
            {
                // Picks column 1 to 30 and row 3 to 22, so the 3×3 neighbourhood scanned below
                // stays inside the 32×24 grid.
                int posX = random.Next(1, (int)FloorSize.Width - 1);
                int posY = random.Next(3, (int)FloorSize.Height - 1);
                if (floor[posX, posY] != 0)
                {
                    floor[posX, posY] = 0;
                    // The pan input is the cell's pixel x measured from the field centre: 45 is
                    // the tile width and 720 is 16 tiles, so column 16 gives 0 and column 1 gives
                    // -675.
                    screen.ScreenGame.Sound.PlaySound("taladro"
                        , Auxfunc.ComputePan(posX * 45 - (720), 100));
                    byte[] data = { (byte)posX, (byte)posY };
                    msgList.Add(new InGameNetworkMessage(InGameNetworkMessage.MessageType.FloorRemove, data));
                }
                else
                {
                    //tenta achar alguma bolha perto
                    for (int i = posX - 1; i < posX + 2; i++)
                    {
                        for (int j = posY - 1; j < posY + 2; j++)
                        {
                            if (floor[i, j] != 0)
                            {
                                floor[i, j] = 0;
                                screen.ScreenGame.Sound.PlaySound("taladro"
                                    , Auxfunc.ComputePan(i * 45 - (720), 100));
                                byte[] data = { (byte)i, (byte)j };
                                msgList.Add(new InGameNetworkMessage(InGameNetworkMessage.MessageType.FloorRemove, data));
                                // Pushing i and j past their bounds ends both loops after the
                                // first hit.
                                i = posX + 2;
                                j = posY + 2;
                            }
                        }
                    }
                    
                }
            }

        }

        public int Number
        {
            get
            {
                return number;
            }
        }

        public float GravityJump
        {
            get
            {
                return gravityJump;
            }
        }

        public float GravityBomb
        {
            get
            {
                return gravityBomb;
            }
        }

        public int StageNumber
        {
            get
            {
                return stageNumber;
            }
        }

        public int SubStageNumber
        {
            get
            {
                return subStageNumber;
            }
        }

        public int SpeedBomberMove
        {
            get
            {
                return speedBomberMove;
            }
        }

        public int SpeedBomberJump
        {
            get
            {
                return speedBomberJump;
            }
        }

        public int SpeedBombMove
        {
            get
            {
                return speedBombMove;
            }
        }

        public int SpeedBombJump
        {
            get
            {
                return speedBombJump;
            }
        }

        public int TimeReventado
        {
            get
            {
                return timeReventado;
            }
        }

        public uint Flags
        {
            get
            {
                return stageFlags;
            }
        }

        public int ExplosionRange
        {
            get
            {
                return explosionRange;
            }
        }

		public string BackgroundName
        {
            get
            {
                return szBackgroundName;
            }
        }

        public string[] FloorTileName
        {
            get
            {
                return szFloorTileName;
            }
        }

        public byte FloorAlpha
        {
            get
            {
                return (byte)floorAlpha;
            }
        }

        public Color FloorColor
        {
            get
            {
                return floorColor;
            }
        }

        public void ExplodeFloor(int x, int y)
        {
            int[] corrCoord = new int[2];
            // Clears a square of side 2 × explosionRange − 1 around (x, y): range 2 covers
            // x−1..x+1 and range 3 covers x−2..x+2.
            for (int i = x - (explosionRange - 1); i < (x + explosionRange); i++)
            {
                for (int j = y - (explosionRange - 1); j < (y + explosionRange); j++)
                {
                    // Cells outside the grid are clamped onto the border, so near an edge the
                    // border column or row is cleared instead of being skipped.
                    corrCoord = CorrectCoords(i, j);
                    floor[corrCoord[0], corrCoord[1]] = 0;
                }
            }
        }

        /// <summary>
        /// confere se os valores indicados cabem na matriz, caso não caibam são limitados às bordas
        /// </summary>
        /// <param name="x">valor no eixo das abcissas</param>
        /// <param name="y">valor no eixo das ordenadas</param>
        /// <returns></returns>
        public int[] CorrectCoords(int x, int y)
        {
            int[] coord = new int[2];

            if (x < 0)
            {
                x = 0;
            }
            else if (x >= (int)FloorSize.Width)
            {
                x = (int)FloorSize.Width - 1;
            }

            if (y < 0)
            {
                y = 0;
            }
            else if (y >= (int)FloorSize.Height)
            {
                y = (int)FloorSize.Height - 1;
            }

            coord[0] = x;
            coord[1] = y;

            return coord;
        }

        /// <summary>
        /// Wraps horizontally by one field width, so -10 becomes Width − 10, then truncates to int;
        /// values more than one width outside stay outside.
        /// </summary>
        public static int CorrectPositionX(float posX)
        {
            float x = posX;
            if (x < 0.0f)
            {
                x += StageSize.Width;
            }
            else if (x >= StageSize.Width)
            {
                x -= StageSize.Width;
            }
            return ((int)x);
        }
       
        /// <summary>
        /// Unlike X, Y is clamped, not wrapped: a negative value becomes 0 and anything at or past
        /// the bottom becomes Height − 1.
        /// </summary>
        public static int CorrectPositionY(float posY)
        {
            float y = posY;
            if (y < 0.0f)
            {
                y = 0.0f;
            }
            else if (y >= StageSize.Height)
            {
                y = StageSize.Height - 1;
            }
            return ((int)y);
        }

        public uint GetID()
        {
            // Post-increment, so the first call returns 0 and the next returns 1; being a uint, it
            // wraps to 0 after uint.MaxValue.
            return IDs++;
        }

        /// <summary>
        /// gera aleatoriamente o chão da fase
        /// </summary>
        public void GenerateFloor()
        {

            //estas variáveis servem para definir a parte do chão que vai ter buraco
            int i;
            int j;

            int TILE_BREADTH = (int)FloorSize.Width;
            // A quarter of the height, 6, splits the rows into bands 2–5, 6–11, 12–17 and 18–23;
            // rows 0 and 1 are not written here.
            int TILE_LANDSIZE = (int)FloorSize.Height / 4;

            //montando o chão
            //árvore, vai da prováveilidade de dar buraco, na parte mais de cima, até 100% de chances lá no chão
            //entãozinho vai ser sempre árvore, depois vai ficar mais buraco que não-buraco, e aí sim chão normal

            //prestar atenção que o eixo Y começa de cima, não de baixo, e aí ele vai até o fundo onde tem o chão
            for (i = 0; i < TILE_BREADTH; i++)
            {
                for (j = 2; j < TILE_LANDSIZE; j++)
                {
                    // A cell is solid when a random draw below the band's limit is less than its
                    // row index: row 5 gets 5 in 500, which is 1%.
                    if (random.Next(500) < j && j < (int)FloorSize.Height)
                    {
                        floor[i, j] = 1;
                    }
                    else
                    {
                        floor[i, j] = 0;
                    }

                }
            }

            for (i = 0; i < TILE_BREADTH; i++)
            {
                for (j = TILE_LANDSIZE; j < TILE_LANDSIZE * 2; j++)
                {
                    // In this band row 6 has a 12% chance and row 11 has 22%.
                    if (random.Next(50) < j && j < (int)FloorSize.Height)
                    {
                        floor[i, j] = 1;
                    }
                    else
                    {
                        floor[i, j] = 0;
                    }
                }
            }

            for (i = 0; i < TILE_BREADTH; i++)
            {
                for (j = TILE_LANDSIZE * 2; j < TILE_LANDSIZE * 3; j++)
                {
                    // In this band row 12 has a 60% chance and row 17 has 85%.
                    if (random.Next(20) < j && j < (int)FloorSize.Height)
                    {
                        floor[i, j] = 1;
                    }
                    else
                    {
                        floor[i, j] = 0;
                    }
                }
            }

            for (i = 0; i < TILE_BREADTH; i++)
            {
                for (j = TILE_LANDSIZE * 3; j < (int)FloorSize.Height; j++)
                {
                    // In this band row 18 has a 72% chance and row 23 has 92%.
                    if (random.Next(25) < j && j < (int)FloorSize.Height)
                    {
                        floor[i, j] = 1;
                    }
                    else
                    {
                        floor[i, j] = 0;
                    }
                }
            }

        }
        
    }

}
