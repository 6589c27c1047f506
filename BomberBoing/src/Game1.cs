using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;
using XmlContentShared;

namespace Bomber_Boing
{
    /// <summary>
    /// Main class of the application
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        #region Declaración de enumerados públicos

        public enum GameState
        {
            Menu,
            NetworkManagement,
            Playing,
            Victory
        }

        public enum GameScreenSize
        {
            Width = 1440,
            Height = 1080
        }

        public enum LayoutScreenSize
        {
            Width = 480,
            Height = 1080
        }

        public enum LayoutsIndex
        {
            Ready,
            Go,
            PlayerBlueLayout,
            PlayerGreenLayout,
            PlayerYellowLayout,
            Draw,
            RequestPause,
            RequestDraw,
            RequestQuit,
            Undraw,
            Pause,
            Quit,
            Wins,
            ButtonB,
            Count
        }

        public enum SpritesIndex
        {
            BomberAzul,
            BomberVerde,
            BomberAmarillo,
            BomberReventado,
            Bomb,
            Explosion,
            BomberAzulVictory,
            BomberVerdeVictory,
            BomberAmarilloVictory,
            Meteor,
            Count
        }

        public enum PacketType
        {
            // colocación inicial de los bombers
            BomberIDs,
            // inicialización del suelo
            StageFloorInit,
            // el jugador está listo para seguir con el juego
            PlayerReady,
            // anula pausa o peticiones
            Undraw,
            // datos del bomber
            BomberData,
            BomberDataPosition,
            // realiza un disparo con una bomba
            FireBomb,
            // explosión de la bomba
            BombExplode,
            // realiza un disparo con la bomba especial
            FireMeteor,
            // explosión de la bomba especial
            MeteorExplode,
            // explosión en el mapa
            SetExplosion,
            // un bomber es eliminado
            BomberDead,
            // Victoria
            PlayerWins,
            // Fin de partida
            DrawGame,
            // El jugador amenaza con salir
            QuitGame,
            // elimina una baldosa
            FloorRemove,
            // Petición de empate
            RequestDraw,
            // Petición de salir
            RequestQuit
        }

        public enum GameErrorCode
        {
            None,
            NetworkTotalError,
            SessionEnded,
            HostSessionEnded,
            SessionTimeout,
            SessionNotFound,
            SessionCouldNotJoin,
            MorePlayersNeeded,
            AtLeastOneGamerGold
        }

        public enum GameMode
        {
            WorldMatch,
            ScenarioMatch
        }

        #endregion

        #region Declaración de constantes de clase

        // cantidad de imágenes de menú
        private const int menuSpritesCount = 23;

        // desplazamiento en el array de menúes de las images de las pantallas del menú de configuración del número de jugadores
        public const int menuStageThumbOffset = 10;

        // desplazamiento en el array de menúes de las images de las pantallas del menú donde se selecciona el color del bomber
        public const int menuBomberThumbOffset = 20;

        #endregion

        #region Declaración de constantes de la clase

        public GamerServicesComponent GamerService { get { return gamerService; } }

        #endregion

        #region Declaración de variables de la clase

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        GamerServicesComponent gamerService;

        // lista con los mensajes que hay que procesar
        List<Message> messages = new List<Message>();

        #endregion

        #region Public Variables

        public RenderTarget2D gameScreenBuffer;
        public RenderTarget2D layoutScreenBuffer;
        public RenderTarget2D bufferSDTV;
        public DepthStencilBuffer gameDepthStencilBuffer;    // buffer de profundidad para toda la aplicación

        #endregion

        #region Atributos de la clase

        public List<Message> MessageList { get { return messages; } }

        public Sound Sound { get; private set; }

        /// <summary>
        /// Si se ha cargado totalmente los recursos del juego
        /// </summary>
        private volatile bool bMainContentLoaded;

        public bool MainContentLoaded { get { return bMainContentLoaded; } }

        // posición del buffer de juego dentro de la imagen de salida
        private Rectangle gameBufferLocation;

        public Rectangle GameBufferLocation { get { return gameBufferLocation; } }

        // factor de escala a utilizar en el buffer de juego
        private float fBufferScaleFactor;

        // desplazamiento del buffer de juego por si el televisor no muestra la imagen correctamente
        public int[] gameBufferLocationOffset = new int[2];

        public int[] GameBufferLocationOffset { get { return gameBufferLocationOffset; } }

        // índices de cada jugador en la coleción de gamers
        private PlayerIndex[] signedInGamersPlayerIndex = { PlayerIndex.One, PlayerIndex.Two };

        public PlayerIndex[] SignedInGamersPlayerIndex { get { return signedInGamersPlayerIndex; } }

        // bomber de cada jugador
        private Bomber[] bombers;

        public Bomber[] Bombers { get { return bombers; } }

        // imágenes del juego
        private Texture2D[] sprites;

        public Texture2D[] Sprites { get { return sprites; } }

        // imágenes del interfaz gráfico del juego
        private Texture2D[] layouts;

        public Texture2D[] SpriteLayouts { get { return layouts; } }

        // imágenes de los menúes
        private Texture2D[] menuSprites;

        public Texture2D[] SpriteMenu { get { return menuSprites; } }

        // imágenes del escenario de la pantalla de la victoria
        private Texture2D[] victorySprites;

        public int[] playerVictory;

        public Texture2D[] SpriteVictory { get { return victorySprites; } }

        // imágenes del resto de menúes
        public Dictionary<string, Texture2D> MenuImages { get; private set; }

        // fuente sólo para el juego
        public SpriteFont GameFont { get; private set; }

        // escenario de juego
        Stage stage;

        public Stage Stage { get { return stage; } }

        // indica si se ha finalizado el dibujo de las peticiones de pausa, empate, salir, etc
        public bool bUndraw;

        // valores de inicio y final de forma secuencial que especifican el rango de escenarios que participan en el juego
        public int[] playStageRange = new int[2];

        // modo de juego
        private GameMode gameMode;

        public GameMode Mode
        {
            get { return gameMode; }
            set { gameMode = value; }
        }

        // generador de números aleatorios
        Random random;

        // comprueba si se está en un dispositivo sd
        public bool IsWidescreen { get; private set; }

        public System.Random RandomNumber { get { return random; } }

        private GameState state;

        public GameState State
        {
            get { return state; }
            set { state = value; }
        }

        // volumen inicial de la música
        public int MusicVolume { get; set; }

        // música del juego
        public string GameMusic { get; set; }

        // dispositivo de almacenamiento
        public StorageDevice Storage { get; set; }

        // identificador de la lengua seleccionada
        public int LanguageID { get; set; }

        public GameErrorCode ErrorCode { get; set; }

        // lista para guardar los códigos de los mandos de cada jugador
        public List<int> PlayerControllers { get; private set; }

        // sesión de juego
        NetworkSession networkSession;

        public NetworkSession Session
        {
            get { return networkSession; }
            set { networkSession = value; }
        }

        // información a enviar por red.
        PacketWriter packetWriter = new PacketWriter();

        public PacketWriter NetworkWriter { get { return packetWriter; } }

        // almacén de los valores que se reciben por red.
        PacketReader packetReader = new PacketReader();

        public PacketReader NetworkReader { get { return packetReader; } }

        // Lista de bombers que controla el jugador local.
        List<int> localBombers = new List<int>();

        public List<int> LocalBombers { get { return localBombers; } }

        // Lista de bombers que controjla el jugador remoto.
        List<int> remoteBombers = new List<int>();

        public List<int> RemoteBombers { get { return remoteBombers; } }

        // número máximo de participantes en la sesión
        public int AllGamers { get; set; }

        // si la sesión ha sido iniciada desde los invites
        public bool JoinInvite { get; set; }

        // comprueba si se ha comprobado que un jugador tiene abierta una sesión de juego antes de mostrarle la pantalla de inicio o el menú.
        public bool StartedScreen { get; set; }

        // Lista con los identificadores de los dispositivos
        List<SignedInGamer> localGamers = new List<SignedInGamer>();

        public List<SignedInGamer> LocalGamers { get { return localGamers; } }

        #endregion

        #region Declaración de cierre sincrónico

        // cierre para la actualización de las texturas
        private static readonly object _sync = new object();

        #endregion

        #region Declaración de mutex

        // mutex para la cola de mensajes
        public static System.Threading.Mutex mutexMessages = new System.Threading.Mutex();

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor de la clase
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            // la Xbox 360 presenta a 1280x720 por defecto; MonoGame en escritorio no
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.PreferMultiSampling = false;
            graphics.SynchronizeWithVerticalRetrace = false;
            SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(SignedInGamer_SignedIn);
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);
            
            // Indicamos que active el componente de red
            gamerService = new GamerServicesComponent(this);
            this.Components.Add(gamerService);
        }
        #endregion

#region Eventos de la clase

        /// <summary>
        /// Si se ingresa un gamer en los mandos.
        /// </summary>
        /// <param name="sender">Parámetro no utilizado</param>
        /// <param name="e">Datos del jugador que ha accedido.</param>
        void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
        {
            if (networkSession == null)
            {
                try
                {
                    // poner el mismo nombre del gamer a su bomber
                    bombers[PlayerControllers.IndexOf(Auxfunc.PlayerIndexToNum(e.Gamer.PlayerIndex))].PlayerName = e.Gamer.Gamertag;
                }
                catch (Exception)
                {
                }
            }
            // si estamos en el menú, ponemos la orden de actualización de la pantalla
            if (State == GameState.NetworkManagement)
            {
                // Sign-in events can arrive outside the update loop, so the queue is only touched
                // while holding the mutex.
                mutexMessages.WaitOne();
                MessageList.Add(new Message(Message.MessageType.MenuScreen, null));
                mutexMessages.ReleaseMutex();
            }
        }

        /// <summary>
        /// Si se quita un gamer en los mandos.
        /// </summary>
        /// <param name="sender">Parámetro no utilizado.</param>
        /// <param name="e">Datos de la propiedad que ha salido.</param>
        void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            if (networkSession == null)
            {
                try
                {
                    // poner el nombre por defecto al bomber
                    bombers[PlayerControllers.IndexOf(Auxfunc.PlayerIndexToNum(e.Gamer.PlayerIndex))].PlayerName = "Player " + (PlayerControllers.IndexOf(Auxfunc.PlayerIndexToNum(e.Gamer.PlayerIndex)) + 1);
                }
                catch (Exception)
                {
                }
            }
            // si estamos en el menú, ponemos la orden de actualización de la pantalla
            if (State == GameState.NetworkManagement)
            {
                mutexMessages.WaitOne();
                MessageList.Add(new Message(Message.MessageType.MenuScreen, null));
                mutexMessages.ReleaseMutex();
            }
        }

#endregion

#region Public Members
        /// <summary>
        /// Get the sprite batch
        /// </summary>
        public SpriteBatch SpriteBatch { get { return spriteBatch; } }
        /// <summary>
        /// Get the graphics manager
        /// </summary>
        public GraphicsDeviceManager Graphics { get { return graphics; } }
        #endregion


#region Ayudante de la clase

        /// <summary>
        /// Carga los contenidos del juego.
        /// </summary>
        private void LoadMainContent()
        {
            try
            {
                // bloqueamos para que ningún thread pueda acceder al recurso
                lock (_sync)
                {
                    GameFont = Content.Load<SpriteFont>("Fonts/GameScreenFont");
                    #region Carga de las imágenes de juego

                    sprites[(int)SpritesIndex.BomberAzul] = Content.Load<Texture2D>("Sprites/Bomber Blue");
                    sprites[(int)SpritesIndex.BomberVerde] = Content.Load<Texture2D>("Sprites/Bomber Green");
                    sprites[(int)SpritesIndex.BomberAmarillo] = Content.Load<Texture2D>("Sprites/Bomber Yellow");
                    sprites[(int)SpritesIndex.BomberReventado] = Content.Load<Texture2D>("Sprites/Bomber reventado");
                    sprites[(int)SpritesIndex.Bomb] = Content.Load<Texture2D>("Sprites/bomb");
                    sprites[(int)SpritesIndex.Explosion] = Content.Load<Texture2D>("Sprites/explosion");
                    sprites[(int)SpritesIndex.BomberAzulVictory] = Content.Load<Texture2D>("Sprites/Bomber azul victoria");
                    sprites[(int)SpritesIndex.BomberVerdeVictory] = Content.Load<Texture2D>("Sprites/Bomber verde victoria");
                    sprites[(int)SpritesIndex.BomberAmarilloVictory] = Content.Load<Texture2D>("Sprites/Bomber amarillo victoria");
                    sprites[(int)SpritesIndex.Meteor] = Content.Load<Texture2D>("Sprites/meteorito");

                    #endregion

                    #region Carga de las imágenes del interfaz

                    layouts[(int)LayoutsIndex.Ready] = Content.Load<Texture2D>("Layouts/ready");
                    layouts[(int)LayoutsIndex.Go] = Content.Load<Texture2D>("Layouts/go");
                    layouts[(int)LayoutsIndex.PlayerBlueLayout] = Content.Load<Texture2D>("Layouts/playerBlueLayout");
                    layouts[(int)LayoutsIndex.PlayerGreenLayout] = Content.Load<Texture2D>("Layouts/playerGreenLayout");
                    layouts[(int)LayoutsIndex.PlayerYellowLayout] = Content.Load<Texture2D>("Layouts/playerYellowLayout");
                    layouts[(int)LayoutsIndex.Draw] = Content.Load<Texture2D>("Layouts/draw game");
                    layouts[(int)LayoutsIndex.RequestPause] = Content.Load<Texture2D>("Layouts/requestPause");
                    layouts[(int)LayoutsIndex.RequestDraw] = Content.Load<Texture2D>("Layouts/requestDraw");
                    layouts[(int)LayoutsIndex.RequestQuit] = Content.Load<Texture2D>("Layouts/requestQuit");
                    layouts[(int)LayoutsIndex.Undraw] = Content.Load<Texture2D>("Layouts/undraw game");
                    layouts[(int)LayoutsIndex.Pause] = Content.Load<Texture2D>("Layouts/pause");
                    layouts[(int)LayoutsIndex.Quit] = Content.Load<Texture2D>("Layouts/quit");
                    layouts[(int)LayoutsIndex.Wins] = Content.Load<Texture2D>("Layouts/wins");
                    layouts[(int)LayoutsIndex.ButtonB] = Content.Load<Texture2D>("Menus/xboxControllerButtonBFull");

                    #endregion

                    #region Inicialización  de los personajes

                    // Bombers are built only after every sprite is loaded, because each one
                    // receives the full sprite array.
                    for (int i = 0; i < 3; i++)
                    {
                        // inicialización de los bombers
                        bombers[i] = new Bomber(sprites, i);
                        bombers[i].Reset(i);
                    }

                    #endregion

                    #region Carga de las imágenes de los menúes

                    menuSprites[0] = Content.Load<Texture2D>("Menus/menu_bomb");
                    menuSprites[1] = Content.Load<Texture2D>("Menus/lets");
                    menuSprites[2] = Content.Load<Texture2D>("Menus/go_menu");
                    menuSprites[3] = Content.Load<Texture2D>("Menus/networkwait");
                    menuSprites[4] = Content.Load<Texture2D>("Menus/option selected");
                    menuSprites[5] = Content.Load<Texture2D>("Menus/xboxControllerButtonGuide1");
                    menuSprites[6] = Content.Load<Texture2D>("Menus/xboxControllerButtonGuide2");
                    menuSprites[7] = Content.Load<Texture2D>("Menus/xboxControllerButtonGuide3");
                    menuSprites[8] = Content.Load<Texture2D>("Menus/xboxControllerButtonGuide4");
                    menuSprites[9] = Content.Load<Texture2D>("Menus/xboxControllerButtonY");

                    // Loads stage1 to stage10 into menu slots 10-19. The loop bound equals the
                    // offset, so the thumbs end exactly where menuBomberThumbOffset (20) begins.
                    for (int i = 0; i < menuStageThumbOffset; i++)
                        menuSprites[menuStageThumbOffset + i] = Content.Load<Texture2D>("Menus/stage" + (i + 1));

                    // Loads bomberthumb0 to bomberthumb2 into slots 20-22, which are the last
                    // three of the 23 menu slots.
                    for (int i = 0; i < 3; i++)
                        menuSprites[menuBomberThumbOffset + i] = Content.Load<Texture2D>("Menus/bomberthumb" + i);

                    // carga de las imágenes de los menúes situadas en los layouts
                    // cargamos el layout en memoria
                    Dictionary<string, MenuScreenLayout> menuScreenLayout = Content.Load<Dictionary<string, MenuScreenLayout>>("Texts/menus_en");

                    MenuImages = new Dictionary<string, Texture2D>();

                    foreach (KeyValuePair<string, MenuScreenLayout> screenPair in menuScreenLayout)
                    {
                        for (int j = 0; j < screenPair.Value.Images.Count; j++)
                        {
                            // Several menu screens can reference the same image, so each path is
                            // loaded once and then shared.
                            if (!MenuImages.ContainsKey(screenPair.Value.Images[j].Image))
                                MenuImages.Add(screenPair.Value.Images[j].Image, Content.Load<Texture2D>(screenPair.Value.Images[j].Image));
                        }
                        // inicializo para futuras navegaciones de menú
                        screenPair.Value.OptionSelected = 0;
                    }

                    #endregion

                    #region Cargamos las imágenes de la victoria

                    victorySprites[0] = Content.Load<Texture2D>("Layouts/victory background");
                    victorySprites[1] = Content.Load<Texture2D>("Layouts/confetti");
                    victorySprites[2] = Content.Load<Texture2D>("Layouts/winner");
                    victorySprites[3] = Content.Load<Texture2D>("Layouts/Bomber publico_body");
                    victorySprites[4] = Content.Load<Texture2D>("Layouts/Bomber publico_eyes");

                    #endregion

                    // indicamos que ya hemos acabado de cargar los contenidos.
                    bMainContentLoaded = true;

                }
            }
            catch (Exception)
            {
                // indica que hay algún error crítico y hay que cerrar el juego
                LoadError();
            }
        }

        /// <summary>
        /// Inicializa los elementos del juego
        /// </summary>
        protected override void Initialize()
        {
            random = new Random();

            Storage = null;

            ErrorCode = GameErrorCode.None;

            PlayerControllers = new List<int>();
            PlayerControllers.Add(0);
            PlayerControllers.Add(1);
            PlayerControllers.Add(2);
            // inicializo los datos de música
            this.Sound = new Sound();

            // compruebo si estamos en una pantalla widescreen
            IsWidescreen = graphics.GraphicsDevice.CreationParameters.Adapter.IsWideScreen;

            // inicializo el buffer de color del escenario de juego
            gameScreenBuffer = new RenderTarget2D(graphics.GraphicsDevice, (int)GameScreenSize.Width, (int)GameScreenSize.Height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);

            // salgo si la salida de juego es standard
            if (graphics.GraphicsDevice.DisplayMode.Height == 480 && IsWidescreen)
            {
                // si es 480p declaramos el buffer widescreen
                bufferSDTV = new RenderTarget2D(graphics.GraphicsDevice, graphics.GraphicsDevice.Viewport.Height * 16 / 9, graphics.GraphicsDevice.Viewport.Height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
            }

            // inicializo el buffer de profundidad del escenario de juego, que es el mismo que el de toda la aplicación, para no tener que cambiar constantemente de buffer de profundidad
            gameDepthStencilBuffer = new DepthStencilBuffer(graphics.GraphicsDevice, gameScreenBuffer.Width, gameScreenBuffer.Height, graphics.GraphicsDevice.DepthStencilBuffer.Format, MultiSampleType.None, 0);

            // inicializo el buffer de color del interfaz gráfico de juego
            layoutScreenBuffer = new RenderTarget2D(graphics.GraphicsDevice, (int)LayoutScreenSize.Width, (int)LayoutScreenSize.Height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);

            // guardo el factor de escala del buffer de juego
            fBufferScaleFactor = (float)graphics.GraphicsDevice.Viewport.Height / (float)GameScreenSize.Height;

            // calculo la posición del buffer de juego en el viewport
            int widthViewport = graphics.GraphicsDevice.Viewport.Width;

            // salgo si la salida de juego es standard
            if (graphics.GraphicsDevice.DisplayMode.Height == 480 && IsWidescreen)                
                widthViewport = bufferSDTV.Width;

            // Right-aligns the scaled 1440x1080 game buffer inside the output width and leaves the
            // space on the left for the layout panel. Example: a 720-line viewport gives a scale
            // of 720/1080 = 0.667, so the buffer is 960x720. On a 1280-wide viewport it then
            // starts at x = 1280 - 960 = 320.
            gameBufferLocation = new Rectangle(widthViewport - (int)((float)GameScreenSize.Width * fBufferScaleFactor), 0, (int)((float)GameScreenSize.Width * fBufferScaleFactor), (int)((float)GameScreenSize.Height * fBufferScaleFactor));

            // iniciamos los sprites
            sprites = new Texture2D[(int)SpritesIndex.Count];
            layouts = new Texture2D[(int)LayoutsIndex.Count];
            // Menu slots run 0-9 for fixed images, 10-19 for stage thumbs and 20-22 for bomber
            // thumbs, for 23 slots in all. Changing either offset requires changing this count as
            // well.
            menuSprites = new Texture2D[menuSpritesCount];
            victorySprites = new Texture2D[5];
            MenuImages = new Dictionary<string, Texture2D>();
            bombers = new Bomber[3];

            // array que guarda el ganador de cada bomber
            playerVictory = new int[3];

            // inicializo las listas de bombers controlados por el jugador local y las que controla el jugador remoto en caso de juego en red
            localBombers = new List<int>();
            remoteBombers = new List<int>();
            ResetFreeBombers();

            bMainContentLoaded = false;

            StartedScreen = true;

            // The first screen is queued rather than created here, so it is built in the first
            // Update, after LoadContent has run.
            mutexMessages.WaitOne();
            // pasamos a la pantalla de inicio para comprobar si un jugar tiene un juego abierto al entrar al juego
            messages.Add(new Message(Message.MessageType.StartScreen, null));
            mutexMessages.ReleaseMutex();

            // no hay una sesión pendiente de unirse
            JoinInvite = false;

            // finalizo la incialización.
            base.Initialize();
        }

        /// <summary>
        /// Método que se llama al cargar los contenidos
        /// </summary>
        protected override void LoadContent()
        {
            // inicializo el spritebatch
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // cargamos los archivos con las bancas de sonido
            if (!this.Sound.Load("Content/Audio/Bomber Boing.xgs", "Content/Audio/Wave Bank.xwb", "Content/Audio/Sound Bank.xsb", "Content/Audio/Wave Musics.xwb", "Content/Audio/Sound Musics.xsb"))
            {
                LoadError();
                messages.Clear();
            }
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            Content.Dispose();
        }
#pragma warning disable 168
        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // The mutex is held across the whole queue drain, including CleanComponents with its
            // sleeps and LoadMainContent. Event handlers that enqueue messages in the meantime
            // block until the drain finishes.
            mutexMessages.WaitOne();
            // ordenamos la lista de mensajes siguiendo el estilo de pila
            while (messages.Count > 0)
            {
                // nos pasan a la función la primera posición
                Message message = messages[0];
                switch (message.Type)
                {
                    // ponemos el mensaje para que componga la pantalla con todos los contenidos estáticos del juego y cuente 3,2,1 y lanze los eventos
                    case Message.MessageType.PlayStage:
                        CleanComponents();
                        stage = new Stage((int)message.Data, this);

                        // In local play all three bombers are controlled by this console. In
                        // network play the lists are filled by the join handler instead.
                        if (networkSession == null)
                        {
                            remoteBombers.Clear();
                            localBombers.Clear();
                            localBombers.Add(0);
                            localBombers.Add(1);
                            localBombers.Add(2);
                        }

                        // inicializamos la pantalla de juego
                        Components.Add(new Bomber_Boing.Screens.GameScreen(this));
                        break;
                    // volvemos a la pantalla de mensajes, pero poniendo el banner de victoria
                    case Message.MessageType.PlayerVictory:
                        CleanComponents();
                        // The data must be an int array with one entry per bomber, matching the
                        // length of playerVictory.
                        playerVictory = (int[])message.Data;
                        // inicializamos la pantalla de victoria
                        Components.Add(new Bomber_Boing.Screens.VictoryScreen(this));
                        break;
                    // inicializa el menú
                    case Message.MessageType.MenuScreen:
                        CleanComponents();
                        Components.Add(new Bomber_Boing.Screens.MenuScreen(this));
                        break;
                    case Message.MessageType.ScreenSizeScreen:
                        // desactivo el componente actual
                        ((DrawableGameComponent)Components[1]).Enabled = false;
                        ((DrawableGameComponent)Components[1]).Visible = false;
                        Components.Add(new Bomber_Boing.Screens.ScreenSizeScreen(this));
                        ((Bomber_Boing.Screens.ScreenSizeScreen)Components[2]).Font = ((ScreenSizeScreenData)message.Data).font;
                        for (int i = 0; i < 3; i++)
                            ((Bomber_Boing.Screens.ScreenSizeScreen)Components[2]).Strings[i] = ((ScreenSizeScreenData)message.Data).msgs[i];
                        break;
                    case Message.MessageType.ReturnToMenuScreen:
                        // desactivo el componente que crea la pantalla de ayuda
                        GameComponent auxComponents = (GameComponent)Components[2];
                        Components.Remove(auxComponents);
                        auxComponents.Dispose();

                        // activo el componente actual
                        ((Bomber_Boing.Screens.MenuScreen)Components[1]).Returning = true;
                        ((DrawableGameComponent)Components[1]).Enabled = true;
                        ((DrawableGameComponent)Components[1]).Visible = true;
                        break;
                    // carga de los contenidos
                    case Message.MessageType.LoadContent:
                        // cargamos los contenidos del juego
                        LoadMainContent();
                        break;
                    // pantalla de inicio
                    case Message.MessageType.StartScreen:
                        CleanComponents();
                        Components.Add(new Bomber_Boing.Screens.StartScreen(this));
                        break;
                }

                // quitamos el mensaje
                messages.RemoveAt(0);
            }
            mutexMessages.ReleaseMutex();

            base.Update(gameTime);
        }
#pragma warning restore 168

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
        #endregion

        #region Métodos de la clase

        /// <summary>
        /// Función que devuelve el siguiente escenario en modo secuencial, teniendo en cuenta la posición inicial y final del rango de juego
        /// </summary>
        /// <param></param>
        /// <returns>Número de escenario</returns>
        public int NextStage(int number)
        {
            int nextStage = number + 1;

            // Wraps round within the inclusive range set in playStageRange. Example: with a range
            // of 1 to 5, the stage after 5 is 1.
            if (nextStage > playStageRange[1])
                nextStage = playStageRange[0];

            return nextStage;
        }

        /// <summary>
        /// Limpia los componentes salvo el StartScreen cargado inicialmente
        /// </summary>
        private void CleanComponents()
        {
            // Index 0 belongs to the gamer services component added in the constructor, so with
            // fewer than two components there is no screen to remove.
            if (Components.Count < 2)
                return;

            // Always removes index 1, so later components shift down into that slot. Because Count
            // shrinks while i grows, this loop can stop before all of them are gone, and the wait
            // below covers whatever is left.
            for (int i = 0; i < Components.Count; i++)
            {
                GameComponent auxComponent = (GameComponent)Components[1];
                Components.Remove(auxComponent);
                auxComponent.Dispose();
                auxComponent = null;
            }

            // Waits until only the first component is left in the collection, which is the
            // GamerServicesComponent added in the constructor. The update loop blocks here if that
            // count is never reached.
            while (Components.Count > 1)
                // dormimos 1 ms, por si acaso
                System.Threading.Thread.Sleep(1);

            // damos tiempo a que todo haya sido liberado
            System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// Limpia las listas de bombers locales y remotos
        /// </summary>
        public void ResetFreeBombers()
        {
            localBombers.Clear();
            remoteBombers.Clear();
        }

        /// <summary>
        /// Lee las opciones del juego.
        /// </summary>
        /// <returns>Devuelve true si lo ha conseguido y false si no.</returns>
        public bool LoadOptions()
        {
            bool result = true;

            // Once this check passes, Storage is known to be non-null, so the later else branch is
            // never taken.
            if (Storage == null)
                return false;

            if (Storage != null)
            {
                try
                {
                    using StorageContainer storageContainer = Storage.OpenContainer("Bomber Boing");

                    string pathFile = Path.Combine(storageContainer.Path, "options.sav");

                    if (File.Exists(pathFile))
                    {
                        // lo abrimos
                        using FileStream fileStream = File.Open(pathFile, FileMode.Open);
                        using BinaryReader binaryReader = new BinaryReader(fileStream);

                        // The read order must match the write order in SaveOptions: two offsets,
                        // volume, language, then three controller numbers. A shorter file throws
                        // and the method returns false.
                        gameBufferLocationOffset[0] = binaryReader.ReadInt32();
                        gameBufferLocationOffset[1] = binaryReader.ReadInt32();
                        MusicVolume = binaryReader.ReadInt32();
                        LanguageID = binaryReader.ReadInt32();
                        // The controller list is cleared before the reads. If a read fails
                        // partway, the list may hold fewer than three entries.
                        PlayerControllers.Clear();
                        PlayerControllers.Add(binaryReader.ReadInt32());
                        PlayerControllers.Add(binaryReader.ReadInt32());
                        PlayerControllers.Add(binaryReader.ReadInt32());

                        binaryReader.Close();
                        fileStream.Close();
                        storageContainer.Dispose();
                    }
                    else
                        result = false;
                }
                catch (Exception)
                {
                    result = false;
                }

            }
            else
                result = false;

            return result;
        }

        /// <summary>
        /// Guarda las opciones del juego.
        /// </summary>
        /// <returns>Devuelve true si lo ha conseguido y false si no.</returns>
        public bool SaveOptions()
        {
            try
            {
                // salir si no hay memoria suficiente disponible
                if (Storage == null || Storage.FreeSpace < 1024)
                    return false;

                // si tenemos los datos
                // abrimos el apartado sleep para los datos del juego
                using StorageContainer storageContainer = Storage.OpenContainer("Bomber Boing");

                string pathFile = Path.Combine(storageContainer.Path, "options.sav");

                // OpenOrCreate does not truncate the file, but every save writes the same seven
                // Int32 values, so an existing file is fully overwritten.
                using FileStream fileStream = File.Open(pathFile, FileMode.OpenOrCreate);
                using BinaryWriter binaryWriter = new BinaryWriter(fileStream);

                binaryWriter.Write(gameBufferLocationOffset[0]);
                binaryWriter.Write(gameBufferLocationOffset[1]);
                binaryWriter.Write(MusicVolume);
                binaryWriter.Write(LanguageID);
                
                foreach (int player in PlayerControllers)
                    binaryWriter.Write(player);
                binaryWriter.Close();
                fileStream.Close();

                storageContainer.Dispose();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Da valores a las opciones del juego.
        /// </summary>
        public void SetDefaultOptionValues()
        {
            // valores por defecto en caso de que se desconecte el dispositivo de almacenamiento o no se pueda recuperar un valor
            GameBufferLocationOffset[0] = 0;
            GameBufferLocationOffset[1] = 0;
            MusicVolume = 2;
            LanguageID = 0;
            PlayerControllers.Clear();
            PlayerControllers.Add(0);
            PlayerControllers.Add(1);
            PlayerControllers.Add(2);
        }

        /// <summary>
        /// Retorna el identificador de idioma en base a su ID.
        /// </summary>
        /// <param name="ID">Identificador de idioma asignado en el juego</param>
        /// <returns>si existe devuelve su nombre y si no, el del sistema</returns>
        public static string GetLanguageByID(int ID)
        {
            // ID 0 and any unknown ID both fall back to the system language.
            switch (ID)
            {
                // usar el idioma del sistema
                case 0:
                    return Auxfunc.GetSystemLanguage();
                // inglés
                case 1:
                    return "en";
                // español
                case 2:
                    return "es";
                default:
                    return Auxfunc.GetSystemLanguage();
            }
        }

        /// <summary>
        /// Devuelve el playerIndex del gamertag principal
        /// </summary>
        /// <returns></returns>
        public PlayerIndex GetMainPlayerIndex()
        {
            PlayerIndex mainPlayerIndex = PlayerIndex.One;
            // Prefers the first signed-in gamer. Otherwise it takes the first slot whose mapped
            // controller is connected, and returns the slot index rather than the controller
            // number.
            if (Gamer.SignedInGamers.Count > 0)
                mainPlayerIndex = GetSignedInGamerPlayerIndex(0).Value;
            else
                for (int i = 0; i < 3; i++)
                {
                    if (GamePad.GetState(Auxfunc.NumToPlayerIndex(PlayerControllers[i])).IsConnected)
                    {
                        mainPlayerIndex = Auxfunc.NumToPlayerIndex(i);
                        break;
                    }
                }

            return mainPlayerIndex;
        }

        /// <summary>
        /// Recupera le playerIndex correspondiente a un gamer firmado en la colección
        /// </summary>
        /// <param name="Index">posicion en la colecicón</param>
        /// <returns>Un nulleable con el playerindex</returns>
        public PlayerIndex? GetSignedInGamerPlayerIndex(int Index)
        {
            PlayerIndex? auxPlayerIndex = null;

            int pos = 0;

            if (Gamer.SignedInGamers.Count > 0)
            {
                // Walks controllers One to Four and counts only those with a signed-in gamer.
                // Index selects the n-th signed-in gamer, and null is returned if there are fewer.
                for (PlayerIndex playerIndex = PlayerIndex.One; playerIndex <= PlayerIndex.Four; ++playerIndex)
                {
                    if (Gamer.SignedInGamers[playerIndex] != null)
                    {
                        // comprobamos si en ese índice hay un gamer válido
                        if (pos == Index)
                        {
                            auxPlayerIndex = playerIndex;
                            break;
                        }
                        pos++;
                    }
                }
            }

            return auxPlayerIndex;
        }

        /// <summary>
        /// Recupera los playerindex correspondiente a los gamers firmados en la colección de gamers
        /// </summary>
        public void FindSignedInGamerPlayerIndexes()
        {
            for (int i = 0; i < 2; i++)
            {
                try
                {
                    // Copies up to two local gamers. A missing entry leaves the previous index
                    // unchanged.
                    SignedInGamersPlayerIndex[i] = LocalGamers[i].PlayerIndex;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Muestra un mensaje de error crítico. Es exclusivo para los errores de carga de assets.
        /// </summary>
        public void LoadError()
        {
            if (!Guide.IsVisible)
            {
                try
                {
                    // If no menu player is known, the first signed-in gamer takes precedence over
                    // the first connected pad.
                    PlayerIndex? auxPlayerIndex = Bomber_Boing.Screens.MenuScreen.mainPlayerIndex.HasValue ? Bomber_Boing.Screens.MenuScreen.mainPlayerIndex.Value : Auxfunc.GetFirstGamepPadConnected();

                    if (!Bomber_Boing.Screens.MenuScreen.mainPlayerIndex.HasValue)
                    {
                        for (PlayerIndex playerIndex = PlayerIndex.One; playerIndex <= PlayerIndex.Four; ++playerIndex)
                        {
                            if (Gamer.SignedInGamers[playerIndex] != null)
                            {
                                auxPlayerIndex = playerIndex;
                                break;
                            }
                        }
                    }

                    // The message numbers controllers from 1. Example: PlayerIndex.Two is shown as
                    // 2.
                    Guide.BeginShowMessageBox(auxPlayerIndex.Value, Bomber_Boing.Properties.Resources.LoadError_Title, Bomber_Boing.Properties.Resources.LoadError_Text1 + " " + (Auxfunc.PlayerIndexToNum(auxPlayerIndex.Value) + 1) + " " + Bomber_Boing.Properties.Resources.LoadError_Text2, new[] { "Ok" }, 0, MessageBoxIcon.Error, EndLoadError, null);
                }
                catch (Exception)
                {
                    // If even the message box cannot be shown, the game exits immediately.
                    Exit();
                }
            }
        }

        /// <summary>
        /// Indica que el juego puede ser cerrado tras el mensaje de error. Exclusivo para los errores de carga de assets.
        /// </summary>
        /// <param name="result">resultado de la finalización del mensaje</param>
        private void EndLoadError(IAsyncResult result)
        {
            Guide.EndShowMessageBox(result);
            Exit();
        }

        /// <summary>
        /// Establece el modo de prescencia del los gamertag que tiene abierto el juego
        /// </summary>
        /// <param name="mode">El modo de prescencia que se quiere aplicar al gamer</param>
        public void SetPresenceMode(GamerPresenceMode mode)
        {
            try
            {
                foreach (SignedInGamer gamer in SignedInGamer.SignedInGamers)
                {
                    gamer.Presence.PresenceMode = mode;
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

#region Métodos ejecutados por eventos

        /// <summary>
        /// Si un nuevo jugador se une a la sesión
        /// </summary>
        /// <param name="sender">Objeto que lanza el evento</param>
        /// <param name="e">Datos del Gamer</param>
        public void GamerJoinedEventHandler(object sender, GamerJoinedEventArgs e)
        {
            // A gamer's position in AllGamers picks the bomber, so the join order decides which
            // bomber each gamer controls.
            int gamerIndex = networkSession.AllGamers.IndexOf(e.Gamer);

            // asiganmos el bomber al gamer
            e.Gamer.Tag = bombers[gamerIndex];

            // lo guardamos en la lista correspondiente
            if (e.Gamer.IsLocal)
                localBombers.Add(gamerIndex);
            else
                remoteBombers.Add(gamerIndex);

            // en caso de que el nuevo gamer sea remoto, le mandamos información de los bombers que controla y si el server permite añadir un mayor número de jugadores
            if (networkSession.IsHost && !e.Gamer.IsLocal)
            {
                // códigos de bombers disponibles
                packetWriter.Write((byte)PacketType.BomberIDs);
                // The reader must read these fields in the same order: packet type, the value from
                // networkProperties[1], then an int from networkProperties[2] that falls back to
                // 0.
                packetWriter.Write(Bomber_Boing.Screens.MenuScreen.networkProperties[1].Value);

                // propiedades añadidas de juego
                packetWriter.Write(Bomber_Boing.Screens.MenuScreen.networkProperties[2].HasValue ? Bomber_Boing.Screens.MenuScreen.networkProperties[2].Value : 0);

                // Sent reliably from the first local gamer to the new remote gamer only.
                networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable, e.Gamer);

                networkSession.Update();
            }
        }

        /// <summary>
        /// Si un jugador local o remoto se sale de la sesión
        /// </summary>
        /// <param name="sender">Objeto que lanza el evento</param>
        /// <param name="e">Datos del gamer</param>
        public void GamerLeftEventHandler(object sender, GamerLeftEventArgs e)
        {
            // en caso de quedarse un único jugador y haber empezado la partida
            if (State == GameState.Playing)
            {
                // indico que la sesión ha terminado
                ErrorCode = GameErrorCode.SessionEnded;
                // limpiamos las listas de bombers de cada jugador
                ResetFreeBombers();
                // mostramos la pantalla de error
                if (messages.Count < 1 || (messages.Count > 0 && messages[messages.Count - 1].Type != Message.MessageType.MenuScreen))
                {
                    mutexMessages.WaitOne();
                    messages.Add(new Message(Message.MessageType.MenuScreen, null));
                    mutexMessages.ReleaseMutex();
                }
            }
            else if (State == GameState.NetworkManagement)
            {
                // Tag was set to the gamer's bomber when the gamer joined.
                Bomber auxBomber = (Bomber)e.Gamer.Tag;

                // eliminamos a los bombers de la lista pertinente
                if (e.Gamer.IsLocal)
                    localBombers.Remove(auxBomber.BomberIndex);
                else
                    remoteBombers.Remove(auxBomber.BomberIndex);

                // reasignamos los input a los gamer locales
                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                {
                    // After someone leaves, AllGamers positions shift, so the local gamers are
                    // rebound to bombers and to their own controllers.
                    gamer.Tag = bombers[networkSession.AllGamers.IndexOf(gamer)];
                    ((Bomber)gamer.Tag).InputIndex = Auxfunc.PlayerIndexToNum(gamer.SignedInGamer.PlayerIndex);
                }
            }
        }

        /// <summary>
        /// Si la sesión ha sido cerrada
        /// </summary>
        /// <param name="sender">Objeto que lanza el evento</param>
        /// <param name="e">Argumentos unitilizados</param>
        public void SessionEndedEventHandler(object sender, NetworkSessionEndedEventArgs e)
        {
            // en caso de que estén jugando, indicamos que la partida ha sido terminada
            if (State == GameState.Playing || (State == GameState.NetworkManagement && !networkSession.IsHost))
            {
                // limpiamos las listas de bombers de cada jugador
                ResetFreeBombers();
                // mostramos la pantalla de error en caso de que no seamos anfitriones
                try
                {
                    // Reading IsHost can throw once the session has ended, and the empty catch
                    // ignores that.
                    if (!networkSession.IsHost)
                        ErrorCode = GameErrorCode.HostSessionEnded;
                }
                catch (Exception)
                {
                }

                // mostramos la pantalla de error
                if (messages.Count < 1 || (messages.Count > 0 && messages[messages.Count - 1].Type != Message.MessageType.MenuScreen))
                {
                    mutexMessages.WaitOne();
                    messages.Add(new Message(Message.MessageType.MenuScreen, null));
                    mutexMessages.ReleaseMutex();
                }
            }
        }
        #endregion

#region Métodos para los invites

        /// <summary>
        /// Simula a aceptar una invitación recibida
        /// </summary>
        public void SimulateInviteJoin()
        {
            SignedInGamer auxGamer = null;

            if (!Auxfunc.GetFirstSignedInGamer(ref auxGamer))
                return;

            // guardo el gamer que entra la primera vez
            // hay que pasar el gamer que acepta la invitación en el primer lugar para que pueda recoger esta sesión

            // para que puedan salir la información de los dos gamers locales
            SignedInGamer auxGamer1 = null;
            // The gamer who accepts must come first so that the joined session is attached to that
            // gamer. A second local gamer already in the list is kept in second place.
            if (localGamers.Count == 0)
            {
                localGamers.Add(auxGamer);
            }
            else if (localGamers.Count == 1)
            {
                if (!localGamers.Contains(auxGamer))
                {
                    auxGamer1 = localGamers[0];
                    localGamers.Clear();
                    localGamers.Add(auxGamer);
                    localGamers.Add(auxGamer1);
                }
            }
            else
            {
                if (localGamers.IndexOf(auxGamer) != 0)
                {
                    if (localGamers.Count > 1)
                        auxGamer1 = localGamers[0];
                }
                else
                {
                    if (localGamers.Count > 1)
                        auxGamer1 = localGamers[1];
                }
                localGamers.Clear();
                localGamers.Add(auxGamer);
                if (auxGamer1 != null)
                    localGamers.Add(auxGamer1);
            }

            AvailableNetworkSessionCollection availableSessions;
            NetworkSessionProperties networkSessionProperties = new NetworkSessionProperties();

            JoinInvite = true;

            ResetFreeBombers();

            // unimos a la partida
            try
            {
                availableSessions = NetworkSession.Find(NetworkSessionType.SystemLink, localGamers, networkSessionProperties);

                // Joins the first SystemLink session found. With no sessions, the index throws and
                // the join error code is set.
                using (availableSessions)
                    networkSession = NetworkSession.Join(availableSessions[0]);
            }
            catch (Exception)
            {
                JoinInvite = false;
                ErrorCode = GameErrorCode.SessionCouldNotJoin;
            }

            // preparamos el menú para que muestre los controles de red
            mutexMessages.WaitOne();
            // Unless the menu is already queued first, any pending messages are replaced by a
            // single menu screen. With fewer than two components no screen exists yet, so the menu
            // is forced.
            if (Components.Count < 2 || messages.Count < 1 || messages.Count > 0 && messages[0].Type != Message.MessageType.MenuScreen)
            {
                messages.Clear();
                messages.Add(new Message(Message.MessageType.MenuScreen, null));
            }
            mutexMessages.ReleaseMutex();
        }

        /// <summary>
        /// Acepta la sesión recibida, sea cual sea la pantalla de estado en la que se encuentra el juego.
        /// </summary>
        public void NetworkSession_InviteAccepted(object sender, InviteAcceptedEventArgs e)
        {
            // An invite is ignored while a session is in the Playing state. Any other existing
            // session is disposed before the invited one is joined.
            if (networkSession == null || networkSession.SessionState != NetworkSessionState.Playing)
            {
                if (networkSession != null)
                {
                    networkSession.Dispose();
                    networkSession = null;
                }

                JoinInvite = true;

                ResetFreeBombers();
                try
                {
                    // para que puedan salir la información de los dos gamers locales
                    SignedInGamer auxGamer = Gamer.SignedInGamers[e.Gamer.PlayerIndex];

                    SignedInGamer auxGamer1 = null;

                    if (localGamers.Count == 0)
                    {
                        localGamers.Add(auxGamer);
                    }
                    else if (localGamers.Count == 1)
                    {
                        if (!localGamers.Contains(auxGamer))
                        {
                            auxGamer1 = localGamers[0];
                            localGamers.Clear();
                            localGamers.Add(auxGamer);
                            localGamers.Add(auxGamer1);
                        }
                    }
                    else
                    {
                        if (localGamers.IndexOf(auxGamer) != 0)
                        {
                            if (localGamers.Count > 1)
                                auxGamer1 = localGamers[0];
                        }
                        else
                        {
                            if (localGamers.Count > 1)
                                auxGamer1 = localGamers[1];
                        }
                        localGamers.Clear();
                        localGamers.Add(auxGamer);
                        if (auxGamer1 != null)
                            localGamers.Add(auxGamer1);
                    }

                    // The gamer who accepted the invite is first in localGamers when this join is
                    // made.
                    networkSession = NetworkSession.JoinInvited(localGamers);
                }
                catch (Exception)
                {
                    JoinInvite = false;
                    ErrorCode = GameErrorCode.SessionCouldNotJoin;
                }

                // preparamos el menú para que muestre los controles de red
                mutexMessages.WaitOne();
                if (Components.Count < 2 || messages.Count < 1 || messages.Count > 0 && messages[0].Type != Message.MessageType.MenuScreen)
                {
                    messages.Clear();
                    messages.Add(new Message(Message.MessageType.MenuScreen, null));
                }
                mutexMessages.ReleaseMutex();
            }
        }
        #endregion
    }
}
