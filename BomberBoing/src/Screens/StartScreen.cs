/*
 * Runs the startup sequence. LoadContent posts a LoadContent message. Update plays any queued
 * posters one at a time, then asks the player for a storage device. Once the game reports its main
 * content loaded and the options have been read, Update posts a MenuScreen message. While a game
 * invite is being joined, Update only services the network session. Draw renders the current
 * poster into the shared game buffer through a fixed 1440×810 viewport, then stretches it to the
 * screen, cropping the sides for 4:3 output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;

namespace Bomber_Boing.Screens
{
    public class StartScreen : DrawableGameComponent
    {
        private Game1 game;
        private Texture2D[] logos;
        private Texture2D loading;
        /// <summary>
        /// Set before the storage selector opens so the device is requested only once; cleared
        /// again if opening fails, which makes the next Update retry.
        /// </summary>
        private bool bStorageSelected;
        /// <summary>
        /// Set by EndSelectStorage once options are loaded or given defaults; Update waits for it
        /// before leaving this screen.
        /// </summary>
        private bool bOptionsLoaded;
        /// <summary>
        /// A copy of the device viewport resized to 1440×810, a 16:9 drawing area that does not
        /// depend on the real resolution.
        /// </summary>
        private Viewport viewport;
        private List<FaddingPoster> posters = new List<FaddingPoster>();

        public StartScreen(Microsoft.Xna.Framework.Game game) : base(game)
        {
            this.game = (Game1)game;
        }

        public override void Initialize()
        {
            logos = new Texture2D[2];
            viewport = game.GraphicsDevice.Viewport;
            viewport.Width = 1440;
            viewport.Height = 810;

            base.Initialize();
        }

        protected override void LoadContent()
        {
            try
            {
                loading = game.Content.Load<Texture2D>("Menus/loading");
            }
            catch (Exception)
            {
                game.LoadError();
                this.Enabled = false;
                this.Visible = false;
                return;
            }
            if (game.JoinInvite)
            {
                // When joining an invite, StartedScreen is cleared before content loading is
                // requested.
                game.StartedScreen = false;
            }
            Game1.mutexMessages.WaitOne();
            game.MessageList.Add(new Message(Message.MessageType.LoadContent));
            Game1.mutexMessages.ReleaseMutex(); 
            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            // The session is updated even while an invite is being joined, so networking keeps
            // running while the rest of Update is skipped.
            if (game.Session != null)
            {
                game.Session.Update();
            }

            if (game.JoinInvite)
            {
                return;
            }

            //begin screen logic...

            if (posters.Count > 0)
            {
                // Only the first poster is active; it is removed once finished, and the next one
                // starts on a later Update.
                posters[0].Update();
                if (posters[0].IsFInished)
                {
                    posters.RemoveAt(0);
                }
            }

            // Storage is requested only after all posters have finished, while the system guide is
            // closed and no device is set yet.
            if (!Guide.IsVisible && !bStorageSelected && posters.Count < 1 && game.Storage == null)
            {
                bStorageSelected = true;
                try
                {
                    Guide.BeginShowStorageDeviceSelector(new AsyncCallback(EndSelectStorage), null);
                }
                catch (Exception)
                {
                    bStorageSelected = false;
                }
            }

            // The move to the menu needs both the game's content load and the options read in
            // EndSelectStorage.
            if (game.MainContentLoaded && bOptionsLoaded && posters.Count < 1 && !Guide.IsVisible)
            {
                Game1.mutexMessages.WaitOne();
                game.MessageList.Add(new Message(Message.MessageType.MenuScreen));
                Game1.mutexMessages.ReleaseMutex();

                // The invite handler is attached at the same point the menu message is posted.
                Microsoft.Xna.Framework.Net.NetworkSession.InviteAccepted += new EventHandler<InviteAcceptedEventArgs>(game.NetworkSession_InviteAccepted); 
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            //achei por base aquele problema que reseta a cor do buffer de profundidade na hora da mudança na textura destino
            //bem, dü setar o buffer
            game.Graphics.GraphicsDevice.SetRenderTarget(0, game.gameScreenBuffer);

            DepthStencilBuffer depth = game.Graphics.GraphicsDevice.DepthStencilBuffer;
            //se não setar aqui dá erro!
            game.Graphics.GraphicsDevice.DepthStencilBuffer = game.gameDepthStencilBuffer;
            
            // Posters are drawn through the 1440×810 viewport whatever the screen size.
            game.GraphicsDevice.Viewport = viewport;
            game.GraphicsDevice.Clear(Color.Black);

            //draw the posters
            game.SpriteBatch.Begin();

            if (posters.Count > 0)
            {
                posters[0].Draw(game.SpriteBatch);
            }

            game.SpriteBatch.End();
            
            
            //e, de volta ao buffer principal
            //só muda a textura aqui
            game.Graphics.GraphicsDevice.SetRenderTarget(0, null);
            game.Graphics.GraphicsDevice.DepthStencilBuffer = depth;
            

            game.SpriteBatch.Begin();
            
            // Widescreen copies the whole 1440×810 area. Otherwise a 1080×810 (4:3) slice starting
            // at x = 180, which is (1440 − 1080) / 2, is stretched over the screen.
            if (game.IsWidescreen)
            {
                game.SpriteBatch.Draw(game.gameScreenBuffer.GetTexture(),
                new Microsoft.Xna.Framework.Rectangle(0, 0,
                    game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height),
                new Rectangle(0, 0, viewport.Width, viewport.Height), Color.White);
            }
            else
            {
                //o 180 de offset aqui eh pra centralizar corretamente
                game.SpriteBatch.Draw(game.gameScreenBuffer.GetTexture(),
                new Microsoft.Xna.Framework.Rectangle(0, 0,
                    game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height),
                new Rectangle(180, 0, 1080, 810), Color.White);
            }

            game.SpriteBatch.End();

            base.Draw(gameTime);
        }

        private void EndSelectStorage(IAsyncResult result)
        {
            // Callback for the storage selector: stores the chosen device, falls back to default
            // options when LoadOptions returns false, and then sets the flag that Update polls.
            game.Storage = Guide.EndShowStorageDeviceSelector(result);
            if (!game.LoadOptions())
            {
                game.SetDefaultOptionValues();
            }
            bOptionsLoaded = true;
        }
    }
}
