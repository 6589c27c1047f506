/*
 * Lets the main player adjust how much of the display the game image covers. Update reads the
 * triggers and grows or shrinks an inset kept in the game's offset array. Draw fills the game
 * buffer with light gray and stretches it, over black, into a rectangle inset by that amount, then
 * adds button pictures and three outlined messages as instructions. Nothing happens until a font
 * and all three entries of Strings are supplied from outside. Leaving the screen is requested by
 * posting a ReturnToMenuScreen message to the game's shared list under Game1.mutexMessages.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using XmlContentShared;


namespace Bomber_Boing.Screens
{
    public class ScreenSizeScreen : DrawableGameComponent
    {
        private Game1 game;
        private SpriteFont font;
        /// <summary>
        /// Three instruction texts that callers fill through Strings; Update and Draw do nothing
        /// while any of them is null.
        /// </summary>
        private string[] msgs;
        /// <summary>
        /// Button pictures, indexed 0 to 2 in the order they are loaded in LoadContent and placed
        /// in Draw.
        /// </summary>
        private Texture2D[] layouts;

        public ScreenSizeScreen(Microsoft.Xna.Framework.Game game)
            : base(game)
        {
            // The cast requires the host game to be a Game1; any other Game throws
            // InvalidCastException here.
            this.game = (Game1)game;
            this.font = null;
            this.msgs = new string[3];
        }

        public SpriteFont Font
        {
            get
            {
                return font;
            }
            set
            {
                font = value;
            }
        }

        public string[] Strings
        {
            get
            {
                // Returns the array itself, which is how callers set the messages.
                return msgs;
            }
        }

        public override void Initialize()
        {
            // Allocated before base.Initialize because DrawableGameComponent.Initialize calls
            // LoadContent, which writes into this array.
            layouts = new Texture2D[3];
            base.Initialize();
        }

        protected override void LoadContent()
        {
            try
            {
                layouts[0] = game.Content.Load<Texture2D>("Menus/xboxControllerButtonBFull");
                layouts[1] = game.Content.Load<Texture2D>("Menus/xboxControllerLeftTriggerFull");
                layouts[2] = game.Content.Load<Texture2D>("Menus/xboxControllerRightTriggerFull");
            }
            catch (Exception)
            {
                // If an asset cannot be loaded, this reports to the game and switches the
                // component off, so Update and Draw no longer run with unset textures.
                game.LoadError();
                this.Enabled = false;
                this.Visible = false;
                return;
            }
            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            // Sound keeps updating even while the screen is still waiting for its font and texts.
            game.Sound.Update();

            if ((font == null) ||
                (msgs[0] == null) ||
                (msgs[1] == null) ||
                (msgs[2] == null))
            {
                return;
            }

            GamePadState curGamePadState;

            //confere se o controle ainda esta conectado e ta tudo ok,
            //se ainda estiver entao volta pro menu, se nao o cara ta vendo o componente errado,
            //então como ele nao pode interagir com nada aqui, volta pro menu
            curGamePadState = GamePad.GetState(MenuScreen.mainPlayerIndex.Value);

            // This only posts the message; the rest of Update still runs this frame.
            if (!curGamePadState.IsConnected)
            {
                Game1.mutexMessages.WaitOne();
                game.MessageList.Add(new Message(Message.MessageType.ReturnToMenuScreen));
                Game1.mutexMessages.ReleaseMutex();
            }
            //end confere


            if (GamePad.GetState(MenuScreen.mainPlayerIndex.Value).Buttons.B == ButtonState.Pressed
                || GamePad.GetState(MenuScreen.mainPlayerIndex.Value).IsButtonDown(Buttons.Back))
            {
                Game1.mutexMessages.WaitOne();
                game.MessageList.Add(new Message(Message.MessageType.ReturnToMenuScreen));
                Game1.mutexMessages.ReleaseMutex();
            }

            //aqui é o que faz mudar o tamanho da tela
            GamePadTriggers triggers = GamePad.GetState(MenuScreen.mainPlayerIndex.Value).Triggers;
            // Holding the right trigger past 0.2 lowers the vertical inset by one pixel per frame,
            // down to 0, which enlarges the image. The horizontal inset follows at 4:3; for
            // example, vertical 30 becomes 29 and horizontal becomes (int)(29*4/3) = 38.
            if (triggers.Right > 0.2f)
            {
                if (game.gameBufferLocationOffset[1] > 0)
                {
                    --game.gameBufferLocationOffset[1];
                    game.gameBufferLocationOffset[0] = (int)(game.gameBufferLocationOffset[1] * 4.0f / 3.0f);

                }
            }

            if (GamePad.GetState(MenuScreen.mainPlayerIndex.Value).Triggers.Left > 0.2f)
            {
                // Holding the left trigger raises the inset up to a quarter of the viewport
                // height, for example 180 on a 720-line viewport. With both triggers held, both
                // branches run in the same frame.
                if(game.gameBufferLocationOffset[1] < (game.Graphics.GraphicsDevice.Viewport.Height >> 2))
                {
                    ++game.gameBufferLocationOffset[1];
                    game.gameBufferLocationOffset[0] = (int)(game.gameBufferLocationOffset[1] * 4.0f / 3.0f);
                }
            }

            base.Update(gameTime);

        }

        public override void Draw(GameTime gameTime)
        {
            if ((font == null) ||
                (msgs[0] == null) ||
                (msgs[1] == null) ||
                (msgs[2] == null))
            {
                return;
            }
            
            //achei por base aquele problema que reseta a cor do buffer de profundidade na hora da mudança na textura destino
            //bem, dü setar o buffer
            game.Graphics.GraphicsDevice.SetRenderTarget(0, game.gameScreenBuffer);

            // Keeps the device's own depth buffer so it can be restored once drawing goes back to
            // the screen.
            DepthStencilBuffer depth = game.Graphics.GraphicsDevice.DepthStencilBuffer;
            //se não setar aqui dá erro!
            game.Graphics.GraphicsDevice.DepthStencilBuffer = game.gameDepthStencilBuffer;
            

            // The game buffer ends up as a plain light gray field, which becomes the preview area
            // stretched into destRect below.
            game.GraphicsDevice.Clear(Color.LightGray);

            game.SpriteBatch.Begin();

            


            game.SpriteBatch.End();

            //printa as coisas que aparecem na tela em modo widescreen, obvio!
            //pois esta api ba api ba e virada pro widescreen
            if (game.GraphicsDevice.DisplayMode.Height == 480 && game.IsWidescreen)
            {
                game.Graphics.GraphicsDevice.SetRenderTarget(0, game.bufferSDTV);
            }
            else
            {
                game.Graphics.GraphicsDevice.SetRenderTarget(0, null);
                game.Graphics.GraphicsDevice.DepthStencilBuffer = depth;
            }

            // Everything outside destRect stays black, which shows how much of the display is left
            // unused.
            game.GraphicsDevice.Clear(Color.Black);

            game.SpriteBatch.Begin();


            //a parte do tamanho da tela diferente
            //man nem lembro como conseguir esses valores, mas acho q eh isso aqui ae
            Rectangle destRect = new Rectangle(game.GameBufferLocation.X + game.GameBufferLocationOffset[0],
                game.GameBufferLocation.Y + game.GameBufferLocationOffset[1],
                game.GameBufferLocation.Width - (game.GameBufferLocationOffset[0] << 1),
                    game.GameBufferLocation.Height - (game.GameBufferLocationOffset[1] << 1));

            game.SpriteBatch.Draw(game.gameScreenBuffer.GetTexture(), destRect, Color.White);


            //instruções nas telas mais parecem os dos pés

            Viewport viewport = game.GraphicsDevice.Viewport;

            // The instruction layout is laid out for 1080 lines; a 720-line viewport gives a scale
            // of 0.667.
            float scale = viewport.Height * 1.0f / 1080.0f;
            // Widescreen positions scale with the viewport; the other branch uses fixed pixel
            // positions and scales only the picture size.
            if (game.IsWidescreen)
            {
                game.SpriteBatch.Draw(layouts[0], new Vector2(920.0f * scale, 784.0f * scale),
                    null, Color.White, 0, Vector2.Zero, new Vector2(scale, scale), SpriteEffects.None, 0.0f);

                game.SpriteBatch.Draw(layouts[1], new Vector2(862.0f * scale, 200.0f * scale),
                    null, Color.White, 0, Vector2.Zero, new Vector2(scale, scale), SpriteEffects.None, 0.0f);

                game.SpriteBatch.Draw(layouts[2], new Vector2(970.0f * scale, 200.0f * scale),
                    null, Color.White, 0, Vector2.Zero, new Vector2(scale, scale), SpriteEffects.None, 0.0f);
            }
            else
            {
                game.SpriteBatch.Draw(layouts[0], new Vector2(325.0f, 462.0f),
                    null, Color.White, 0, Vector2.Zero, new Vector2(scale, scale), SpriteEffects.None, 0.0f);

                game.SpriteBatch.Draw(layouts[1], new Vector2(337.0f, 112.0f),
                    null, Color.White, 0, Vector2.Zero, new Vector2(scale, scale), SpriteEffects.None, 0.0f);

                game.SpriteBatch.Draw(layouts[2], new Vector2(412.0f, 112.0f),
                    null, Color.White, 0, Vector2.Zero, new Vector2(scale, scale), SpriteEffects.None, 0.0f);
            }


            // The three texts sit at heights 864, 400 and 600 of the 1080-line layout, drawn white
            // with a black outline and scaled like the pictures.
            Auxfunc.DrawFontOutlinedFull(game.SpriteBatch, font, msgs[0]
                , MenuText.GetPosition(new Vector2(-1.0f, 864.0f * scale), font
                    , game.GraphicsDevice.Viewport.Width, msgs[0], scale)
                , Color.White, Color.Black, 2, new Vector2(scale, scale));

            Auxfunc.DrawFontOutlinedFull(game.SpriteBatch, font, msgs[1]
                , MenuText.GetPosition(new Vector2(-1.0f, 400.0f * scale), font
                    , game.GraphicsDevice.Viewport.Width, msgs[1], scale)
                , Color.White, Color.Black, 2, new Vector2(scale, scale));

            Auxfunc.DrawFontOutlinedFull(game.SpriteBatch, font, msgs[2]
                , MenuText.GetPosition(new Vector2(-1.0f, 600.0f * scale), font
                    , game.GraphicsDevice.Viewport.Width, msgs[2], scale)
                , Color.White, Color.Black, 2, new Vector2(scale, scale));

            game.SpriteBatch.End();

            //desenha no buffer principal se for, pra tirar a borda azul do widescreen não utilizado..
            if (game.GraphicsDevice.DisplayMode.Height == 480 && game.IsWidescreen)
            {
                game.Graphics.GraphicsDevice.SetRenderTarget(0, null);
                game.Graphics.GraphicsDevice.DepthStencilBuffer = depth;
                game.SpriteBatch.Begin();
                game.SpriteBatch.Draw(game.bufferSDTV.GetTexture(),
                    new Microsoft.Xna.Framework.Rectangle(0, 0,
                    game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height),
                    Color.White);
                game.SpriteBatch.End();
            }
            

            base.Draw(gameTime);
        }
    }
}
