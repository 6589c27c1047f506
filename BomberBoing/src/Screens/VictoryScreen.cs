/*
 * Shows the end-of-match podium, with the winner and two other bombers, a cheering crowd, falling
 * confetti and a winner poster, inside a fixed 1440x810 scene. Initialize picks that scene size
 * and leaves a network session if this machine is a client. LoadContent picks sprites from
 * game.playerVictory and builds the crowd and poster. Update advances every animation and decides
 * when to leave. Leaving happens when the poster finishes or when a button press, allowed after
 * 180 updates, has faded the screen to black. Draw renders to game.gameScreenBuffer and then
 * scales or crops that buffer onto the back buffer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Bomber_Boing.Screens
{
    public class VictoryScreen : DrawableGameComponent
    {
        /// <summary>
        /// Indices into the layouts array; slots 0 to 2 hold the three podium bomber textures,
        /// which is why Background starts at 3, and Count (8) sizes the array.
        /// </summary>
        public enum Layouts
        {
            Bombers,
            Background = 3,
            Confetti,
            WinnerPoster,
            BomberPublicBody,
            BomberPublicEyes,
            Count
        }

        private Game1 game;
        private Texture2D[] layouts;
        List<FaddingPoster> posters;
        List<Confetti> confetti;
        List<Confetti> confettiRemove;
        List<BomberPublic> bomberPublic;
        Viewport viewport;
        AnimSprite[] bomberSeqs;
        /// <summary>
        /// Updates left before a button press may start the fade-out.
        /// </summary>
        int quitCounter = 180;
        /// <summary>
        /// Draw positions of the second and third bombers, set in LoadContent according to how many
        /// places are known.
        /// </summary>
        Vector2 v2nd;
        Vector2 v3rd;
        Random random;

        bool bQuit;
        /// <summary>
        /// Alpha of the black overlay, raised by 2 per update from 0 to exactly 254 once bQuit is
        /// set; reaching 254 ends the screen.
        /// </summary>
        byte fadeoutAlpha;

        public VictoryScreen(Game game)
            : base(game)
        {
            this.game = (Game1)game;
        }

        public override void Initialize()
        {
            game.State = Game1.GameState.Victory;
            random = new Random();
            posters = new List<FaddingPoster>();
            confetti = new List<Confetti>();
            confettiRemove = new List<Confetti>();
            bomberPublic = new List<BomberPublic>();
            // The viewport is resized to the fixed 1440x810 scene so all positions below are in
            // scene units, independent of the real back buffer.
            viewport = game.GraphicsDevice.Viewport;
            viewport.Width = 1440;
            viewport.Height = 810;
            bomberSeqs = new AnimSprite[3];

            // A client leaves its session as soon as this screen starts; the host keeps it until
            // Update ends the game.
            if (game.Session != null && !game.Session.IsHost)
            {
                game.Session.Dispose();
                game.Session = null;
            }

            base.Initialize();
        }

        protected override void LoadContent()
        {
            // Maps each finishing place to a colour name used in the texture asset names.
            string[] bomberColour = new string[3];
            for (int i = 0; i < 3; i++)
            {
                switch (game.playerVictory[i])
                {
                    case 0: bomberColour[i] = "azul"; break;
                    case 1: bomberColour[i] = "verde"; break;
                    case 2: bomberColour[i] = "amarillo"; break;
                }
            }

            // When no second place is recorded, the other two bombers take the two colours the
            // winner doesn't have, in list order. For example, winner 1 ("verde") leaves "azul"
            // and "amarillo". They are also drawn nearer together.
            if (game.playerVictory[1] == -1)
            {
                List<string> aux = new List<string>();
                aux.Add("azul");
                aux.Add("verde");
                aux.Add("amarillo");
                aux.Remove(bomberColour[0]);
                bomberColour[1] = aux[0];
                bomberColour[2] = aux[1];
                v2nd = new Vector2(465, 490);
                v3rd = new Vector2(545, 490);
            }
            else
            {
                v2nd = new Vector2(505, 490);
                v3rd = new Vector2(835, 490);
            }

            layouts = new Texture2D[(int)Layouts.Count];
            try
            {
                layouts[0] = game.Content.Load<Texture2D>("Layouts/victory bomber " + bomberColour[0]);
                layouts[1] = game.Content.Load<Texture2D>("Layouts/victory bomber " + bomberColour[1] + " frontal");
                layouts[2] = game.Content.Load<Texture2D>("Layouts/victory bomber " + bomberColour[2] + " frontal");
            }
            catch (Exception)
            {
                game.LoadError();
                Enabled = false; Visible = false;
                return;
            }

            // The remaining layers come from textures the game already holds in SpriteVictory.
            layouts[(int)Layouts.Background] = game.SpriteVictory[0];
            layouts[(int)Layouts.Confetti] = game.SpriteVictory[1];
            layouts[(int)Layouts.WinnerPoster] = game.SpriteVictory[2];
            layouts[(int)Layouts.BomberPublicBody] = game.SpriteVictory[3];
            layouts[(int)Layouts.BomberPublicEyes] = game.SpriteVictory[4];

            List<int[]> anims = new List<int[]>();
            int[] auxSeq = {   0, 14,
                               0, -1,
                              15, 29,
                              15, -1}; anims.Add(auxSeq);
            bomberSeqs[0] = new AnimSprite(layouts[0].Width, layouts[0].Height, 15, 2, anims);
            anims.Clear();
            int[] auxSeq2 = { 0, 15 }; anims.Add(auxSeq2);
            bomberSeqs[1] = new AnimSprite(layouts[1].Width, layouts[1].Height, 16, 1, anims);
            // Starting the two side bombers on random frames keeps them from animating in step.
            bomberSeqs[1].CurrentFrame = random.Next(0, 16);
            anims.Clear();
            int[] auxSeq3 = { 0, 15 }; anims.Add(auxSeq3);
            bomberSeqs[2] = new AnimSprite(layouts[2].Width, layouts[2].Height, 16, 1, anims);
            bomberSeqs[2].CurrentFrame = random.Next(0, 16);

            // Three rows of crowd, 15, 17 and 19 bombers wide, spaced 60 apart. The first row
            // spans x 265 to 1105, the second 220 to 1180 and the third 150 to 1230. That makes 51
            // in all.
            for (int i = 0; i < 15; i++)
                bomberPublic.Add(new BomberPublic(layouts[(int)Layouts.BomberPublicBody],
                                                  layouts[(int)Layouts.BomberPublicEyes],
                                                  new Vector2(265 + i * 60, -7),
                                                  random));

            for (int i = 0; i < 17; i++)
                bomberPublic.Add(new BomberPublic(layouts[(int)Layouts.BomberPublicBody],
                                                  layouts[(int)Layouts.BomberPublicEyes],
                                                  new Vector2(220 + i * 60, 95),
                                                  random));

            for (int i = 0; i < 19; i++)
                bomberPublic.Add(new BomberPublic(layouts[(int)Layouts.BomberPublicBody],
                                                  layouts[(int)Layouts.BomberPublicEyes],
                                                  new Vector2(150 + i * 60, 225),
                                                  random));

            // Poster centred horizontally at x 720 (1440 >> 1); Update watches the first poster's
            // IsFInished to end the screen.
            posters.Add(new FaddingPoster(new Vector2(viewport.Width >> 1, 360), 5.0f, 1.0f, 0, 255, 120, 30, int.MaxValue, layouts[(int)Layouts.WinnerPoster]));

            game.Sound.PlayMusic("victory", Sound.PlayMusicMode.StopIfDifferent);

            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            base.UnloadContent();
        }

        public override void Update(GameTime gameTime)
        {
            game.Sound.Update();

            if (quitCounter > 0)
                quitCounter--;

            // Steps of 2 from 0 land exactly on 254, which the exit check below tests for.
            if (bQuit && fadeoutAlpha < 254)
                fadeoutAlpha += 2;

            bomberSeqs[0].Update();
            bomberSeqs[1].Update();
            bomberSeqs[2].Update();

            foreach (BomberPublic bp in bomberPublic)
                bp.Update();

            // Two new confetti pieces are spawned every update.
            confetti.Add(new Confetti(layouts[(int)Layouts.Confetti], viewport.Width, random));
            confetti.Add(new Confetti(layouts[(int)Layouts.Confetti], viewport.Width, random));
            foreach (Confetti item in confetti)
            {
                item.Update();
                if (item.IsOut(viewport.Height))
                {
                    confettiRemove.Add(item);
                }
            }
            // Pieces that left the bottom are removed after the loop, because removing from a List
            // while a foreach walks it throws InvalidOperationException.
            foreach (Confetti item in confettiRemove)
            {
                confetti.Remove(item);
            }
            confettiRemove.Clear();

            foreach (FaddingPoster poster in posters)
                poster.Update();

            // Input is ignored until quitCounter has run down, so a held button from the match
            // can't skip the screen at once.
            if (quitCounter == 0 && GamePadAnyButtonPressed())
                bQuit = true;

            if (posters[0].IsFInished || fadeoutAlpha == 254)
            {
                // A host ends and disposes its session here. Once Session is null, a later update
                // that still meets the exit condition takes the else branch and posts the menu
                // message. Clients nulled their session in Initialize and offline games never had
                // one, so they go straight to the else branch.
                if (game.Session != null)
                {
                    if (game.Session.IsHost)
                    {
                        game.Session.EndGame();
                        game.Session.Dispose();
                        game.Session = null;
                    }
                }
                else
                {
                    // MessageList is shared through Game1.mutexMessages, so the add happens
                    // between WaitOne and ReleaseMutex.
                    Game1.mutexMessages.WaitOne();
                    game.MessageList.Add(new Message(Message.MessageType.MenuScreen));
                    Game1.mutexMessages.ReleaseMutex();
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Draw everything to the render target
            game.Graphics.GraphicsDevice.SetRenderTarget(0, game.gameScreenBuffer);
            DepthStencilBuffer oldBuffer = game.Graphics.GraphicsDevice.DepthStencilBuffer;
            game.Graphics.GraphicsDevice.DepthStencilBuffer = game.gameDepthStencilBuffer;
            // Draw order sets layering: background, crowd, podium bombers, confetti, poster, then
            // the fade overlay on top.
            game.GraphicsDevice.Viewport = viewport;

            game.SpriteBatch.Begin();

            game.SpriteBatch.Draw(layouts[(int)Layouts.Background], Vector2.Zero, Color.White);

            foreach (BomberPublic bp in bomberPublic)
                bp.Draw(game.SpriteBatch);

            game.SpriteBatch.Draw(layouts[0], new Vector2(670, 420), bomberSeqs[0].Frame, Color.White);
            game.SpriteBatch.Draw(layouts[1], v2nd, bomberSeqs[1].Frame, Color.White);
            game.SpriteBatch.Draw(layouts[2], v3rd, bomberSeqs[2].Frame, Color.White);

            foreach (Confetti item in confetti)
                item.Draw(game.SpriteBatch);

            foreach (FaddingPoster poster in posters)
                poster.Draw(game.SpriteBatch);

            // The background texture is drawn again, tinted black with alpha fadeoutAlpha, and
            // darkens the whole scene as the fade advances.
            game.SpriteBatch.Draw(layouts[(int)Layouts.Background], Vector2.Zero, new Color(Color.Black, fadeoutAlpha));

            game.SpriteBatch.End();

            // Draw render target and letter/pillarbox to back buffer
            game.Graphics.GraphicsDevice.SetRenderTarget(0, null);
            game.Graphics.GraphicsDevice.DepthStencilBuffer = oldBuffer;
            game.SpriteBatch.Begin();
            if (game.IsWidescreen)
            {
                game.SpriteBatch.Draw(game.gameScreenBuffer.GetTexture(), new Rectangle(0, 0, game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height), new Rectangle(0, 0, viewport.Width, viewport.Height), Color.White);
            }
            else
            {
                // The centre 1080x810 of the 1440x810 scene is cropped, with 180 trimmed from each
                // side for a 4:3 output.
                game.SpriteBatch.Draw(game.gameScreenBuffer.GetTexture(), new Rectangle(0, 0, game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height), new Rectangle(180, 0, 1080, 810), Color.White);
            }
            game.SpriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// One animated spectator in the crowd: a tinted body with untinted eyes drawn over it,
        /// using the same frame.
        /// </summary>
        class BomberPublic
        {
            private AnimSprite animSequence;
            private Vector2 position;
            private Texture2D spriteBody;
            private Texture2D spriteEyes;
            private Color color;

            public BomberPublic(Texture2D body, Texture2D eyes, Vector2 position, Random random)
            {
                this.spriteBody = body;
                this.spriteEyes = eyes;
                this.position = position;
                // Each channel is from 100 to 255, so no spectator gets a very dark tint.
                this.color = new Color((byte)random.Next(100, 256), (byte)random.Next(100, 256), (byte)random.Next(100, 256));

                List<int[]> anims = new List<int[]>();
                int[] auxSeq;

                // One of three animation variants is picked at random. The start frame is random
                // within that variant's range: 0 to 14, 45 to 59 or 15 to 44. That way the crowd
                // doesn't move in unison.
                int aux = random.Next(0, 3);
                switch (aux)
                {
                    case 0:
                        auxSeq = new int[] { 0, 14 }; anims.Add(auxSeq);
                        animSequence = new AnimSprite(spriteBody.Width, spriteBody.Height, 15, 4, anims);
                        animSequence.CurrentFrame = random.Next(0, 15);
                        break;

                    case 1:
                        auxSeq = new int[] { 45, 59 }; anims.Add(auxSeq);
                        animSequence = new AnimSprite(spriteBody.Width, spriteBody.Height, 15, 4, anims);
                        animSequence.CurrentFrame = random.Next(45, 60);
                        break;

                    case 2:
                        auxSeq = new int[] { 15, 29, 15, -1, 30, 44, 30, -1 }; anims.Add(auxSeq);
                        animSequence = new AnimSprite(spriteBody.Width, spriteBody.Height, 15, 4, anims);
                        animSequence.CurrentFrame = random.Next(15, 45);
                        break;
                }
            }

            public void Update()
            {
                animSequence.Update();
            }
            public void Draw(SpriteBatch spriteBatch)
            {
                spriteBatch.Draw(spriteBody, position, animSequence.Frame, color);
                spriteBatch.Draw(spriteEyes, position, animSequence.Frame, Color.White);
            }
        }

        /// <summary>
        /// Reports true when any of the four pads holds a face, Back, Start, stick-click or
        /// shoulder button. It also reports true when reading a pad throws, or when all four pads
        /// are disconnected, so a game with no controller can still leave the screen.
        /// </summary>
        bool GamePadAnyButtonPressed()
        {
            bool bClicked = false;

            int disconnected = 0;
            for (int i = 0; i < 4; i++)
            {
                try
                {
                    GamePadState padState;
                    if (GamePad.GetState(Auxfunc.NumToPlayerIndex(i)).IsConnected)
                        padState = GamePad.GetState(Auxfunc.NumToPlayerIndex(i));
                    else
                    {
                        disconnected++;
                        continue;
                    }

                    if (padState.IsButtonDown(Buttons.A))
                        bClicked = true;

                    if (padState.IsButtonDown(Buttons.B))
                        bClicked = true;

                    if (padState.IsButtonDown(Buttons.X))
                        bClicked = true;

                    if (padState.IsButtonDown(Buttons.Y))
                        bClicked = true;

                    if (padState.IsButtonDown(Buttons.Back))
                        bClicked = true;

                    if (padState.IsButtonDown(Buttons.Start))
                        bClicked = true;

                    if (padState.IsButtonDown(Buttons.LeftStick))
                        bClicked = true;

                    if (padState.IsButtonDown(Buttons.RightStick))
                        bClicked = true;

                    if (padState.IsButtonDown(Buttons.LeftShoulder))
                        bClicked = true;

                    if (padState.IsButtonDown(Buttons.RightShoulder))
                        bClicked = true;

                    // Stops polling further pads once a press is found.
                    if (bClicked)
                        break;
                }
                catch (Exception)
                {
                    bClicked = true;
                }
            }

            if (disconnected == 4)
                bClicked = true;

            return bClicked;
        }
    }
}
