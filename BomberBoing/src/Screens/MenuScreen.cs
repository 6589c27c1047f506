/*
 * Drives the game's front-end menus. It reads the main player's gamepad each frame, moves a
 * highlight over the options of the current MenuScreenLayout, and passes each accepted option to
 * DoAction. DoAction switches layouts, opens Guide dialogs or queues messages to the game under
 * Game1.mutexMessages. Layouts and their texts come from a per-language content dictionary keyed
 * by menu name, and szCurrentMenu names the active one so Update, Draw and Back can branch on it.
 * Online play is a state machine that Update advances while the "Network" layout is shown: it
 * creates or finds a session asynchronously, joins it, waits for settings and readiness, then
 * starts the match. Everything is drawn into a 1440×810 buffer and then scaled to the real
 * viewport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using XmlContentShared;

namespace Bomber_Boing.Screens
{
    /// <summary>
    /// Initialize must run before LoadContent. It allocates the thumbnail arrays that LoadContent
    /// fills and fixes the virtual viewport size that Draw renders into.
    /// </summary>
    public class MenuScreen : DrawableGameComponent
    {
        #region Enums

        /// <summary>
        /// Indices into the shared NetworkSessionProperties: slot 0 holds a SessionType, slot 1 a
        /// GameMode, and slot 2 the scenario index, which is written only when slot 1 is not
        /// WorldMatch. CreateSession and JoinSession write these slots by number, so the values
        /// must stay 0, 1 and 2.
        /// </summary>
        public enum SessionProperty : int
        {
            Type = 0,
            GameMode = 1,
            ScenarioSelected = 2
        }

        /// <summary>
        /// Stored in session property slot 0. JoinSession always searches with Public in that slot,
        /// so sessions created as Private never match its searches.
        /// </summary>
        enum SessionType : int
        {
            Public = 0,
            Private
        }

        /// <summary>
        /// The online flow the player chose; DoAction maps the option strings quick, play, create,
        /// join and friends onto these values. Quick and Play fall back to hosting when no joinable
        /// session is found, Join reports an error instead, and Create and FriendCreate skip
        /// searching.
        /// </summary>
        enum NetworkOption : int
        {
            Quick = 0,
            Play,
            Create,
            Join,
            FriendCreate
        }

        /// <summary>
        /// Indices into the Texts list of the "Misc" layout. Dialogs use title/body pairs:
        /// LoadOptions uses 13 and 14, Quit uses 15 and 16, NoYes uses 17 and 18 as button labels,
        /// and errors start at 23 with two texts per error code. ScreenSize uses 0 plus the unnamed
        /// 1 and 2, and ScenarioDescription holds one text per scenario in the ten entries 3 to 12.
        /// </summary>
        enum MiscStrings : int
        {
            ScreenSize = 0,
            ScenarioDescription = 3,
            LoadOptions = 13,
            Quit = 15,
            NoYes = 17,
            UseController = 19,
            Start = 20,
            JoinNow = 21,
            LocalPlayers = 22,
            ErrorDescription = 23
        }

        /// <summary>
        /// Stored in property slot 1 and compared with Options[0] of "Main". WorldMatch must stay 0
        /// because Update tests the received slot against 0 and CreateSession writes the literal 0
        /// for it.
        /// </summary>
        enum GameMode : int
        {
            WorldMatch = 0,
            ScenarioMatch
        }

        /// <summary>
        /// Online progress while "Network" is shown. None picks Create or Searching from
        /// networkOption, and NetworkCreate and NetworkSearching poll async calls. A joining client
        /// waits in WaitingID for the host's settings, and NetworkJoined waits for the start
        /// condition. NetworkBegin is set once the play screen has been requested, and no Update
        /// branch acts on it.
        /// </summary>
        public enum State
        {
            None,
            NetworkCreate,
            NetworkSearching,
            NetworkJoined,
            WaitingID,
            NetworkBegin
        }

        #endregion

        #region Constants

        /// <summary>
        /// All three are frame counts, decremented once per Update call. timeOut bounds WaitingID,
        /// findCount bounds how long JoinSession gathers ping data before joining the best session,
        /// and readyCount delays the move to the play screen after the session starts playing.
        /// </summary>
        const int timeOut = 1800;
        const int findCount = 3600;
        const int readyCount = 180;

        #endregion

        #region Fields

        private Game1 game;
        private SpriteFont font;
        private Viewport viewport;


        /// <summary>
        /// Per-language layouts keyed by menu name, such as "Main", "Options", "Network Menu" or
        /// "Misc". Layouts are looked up by name throughout, so a missing key throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<string, MenuScreenLayout> menuOptions;

        private Dictionary<string, Texture2D> menuImages;
        /// <summary>
        /// Working copies for the "Controllers" layout: Current starts as game.PlayerControllers
        /// and New as three -1 slots, where -1 marks an empty slot. Back merges them into
        /// game.PlayerControllers with the New entries first.
        /// </summary>
        private List<int> playerControllersCurrent = new List<int>();
        private List<int> playerControllersNew = new List<int>();

        private MenuScreenLayout currentScreen;

        /// <summary>
        /// Bitmasks of MenuScreenLayout.Action flags for this frame and the previous one. An action
        /// fires only on the frame its bit turns on, so holding a direction moves the highlight a
        /// single step.
        /// </summary>
        uint lastUIState;
        uint currentUIState;
        GamePadState lastState;
        GamePadState currentState;

        /// <summary>
        /// Alpha of the highlight box. Update moves it one step per frame in the direction of
        /// alphaInc, bouncing between 100 and 200 so the box pulses.
        /// </summary>
        byte optionMarkAlpha;
        int alphaInc;

        private Texture2D optionSelected;
        private Texture2D[] stageThumbs;
        private Texture2D[] bomberThumbs;

        /// <summary>
        /// Controller badges indexed by pad number 0 to 3, used for both columns of the Controllers
        /// layout.
        /// </summary>
        private Texture2D[] guideButtons;

        private Texture2D bombSprite;
        private AnimSprite bombAnimSprite;

        private Texture2D lets;
        private Texture2D go;

        private Texture2D networkwait;
        /// <summary>
        /// Spinner angle in radians, advanced in Draw rather than in Update.
        /// </summary>
        private float networkwaitRot;

        private Texture2D xboxControllerButtonY;

        /// <summary>
        /// Name of the active layout. Update, Draw and Back branch on it, and GoToPlayScreen reads
        /// it to decide which match to start, so it must match the layout keys.
        /// </summary>
        private string szCurrentMenu;

        private State state;

        /// <summary>
        /// Next slot in playerControllersNew to fill; the Controllers scan stops once it passes 2,
        /// so at most three pads are accepted.
        /// </summary>
        private int playerControllerIndex;

        /// <summary>
        /// Pad that controls the menus, chosen on the "Start" layout by pressing A or Start.
        /// Because it is static it survives when a new MenuScreen is built, so LoadContent can skip
        /// "Start" if that pad is still connected.
        /// </summary>
        public static PlayerIndex? mainPlayerIndex = null;

        /// <summary>
        /// Frames left in WaitingID before the attempt ends with SessionTimeout.
        /// </summary>
        private int timeOutCounter;

        /// <summary>
        /// Language the screen was loaded with. Back compares it with the Options choice to decide
        /// whether the menus must be reloaded.
        /// </summary>
        private int languageID;

        #endregion

        #region Properties

        NetworkOption networkOption;
        /// <summary>
        /// When set, the next Update swallows a Back press still held from the screen that returned
        /// here, then clears the flag.
        /// </summary>
        public bool Returning
        { get; set; }

        /// <summary>
        /// Shared session properties. They are written before a create or find, overwritten in
        /// WaitingID by the host's settings, and read when the match starts to pick the mode and
        /// scenario.
        /// </summary>
        public static NetworkSessionProperties networkProperties;
        /// <summary>
        /// Pending BeginCreate or BeginFind, or null when none is pending. DoAction waits for and
        /// ends any pending call before it acts.
        /// </summary>
        IAsyncResult networkResult;
        AvailableNetworkSessionCollection availableSessions;
        /// <summary>
        /// findCounter counts down frames of ping gathering; readyCounter counts down frames after
        /// the session starts playing.
        /// </summary>
        int findCounter;
        int readyCounter;
        /// <summary>
        /// Set once a find has returned sessions, so JoinSession stops calling EndFind and moves to
        /// choosing among them.
        /// </summary>
        bool bFoundSessions;
        TimeSpan minPing;
        AvailableNetworkSession joinSession;
        /// <summary>
        /// Every create and find uses PlayerMatch, so hosts and searchers always agree on the
        /// session type.
        /// </summary>
        const NetworkSessionType networkSessionType = NetworkSessionType.PlayerMatch;
        /// <summary>
        /// Sessions whose Join threw. They are skipped when picking the lowest ping, and once the
        /// list covers every found session the search gives up.
        /// </summary>
        List<AvailableNetworkSession> joinSessionFail;

        #endregion

        #region Constructor

        public MenuScreen(Game game)
            : base(game)
        {
            // The cast means the component must be constructed with a Game1, whose members it uses
            // throughout.
            this.game = (Game1)game;
        }

        #endregion

        public override void Initialize()
        {
            this.game.State = Game1.GameState.Menu;
            networkResult = null;
            languageID = game.LanguageID;
            // A session is kept only when arriving through an invite, which LoadContent then
            // enters; otherwise any leftover session from an earlier match is disposed.
            if (this.game.Session != null && !this.game.JoinInvite)
            {
                this.game.Session.Dispose();
                this.game.Session = null;
            }
            this.viewport = game.GraphicsDevice.Viewport;
            // Layout uses a fixed 1440×810 space. Draw renders into game.gameScreenBuffer with
            // this viewport and then scales the result to the real one.
            viewport.Width = 1440;
            viewport.Height = 810;
            // With alpha at 200, the first Update flips alphaInc to -1, so the pulse starts by
            // fading.
            alphaInc = 1;
            optionMarkAlpha = 200;
            stageThumbs = new Texture2D[10];
            bomberThumbs = new Texture2D[3];
            guideButtons = new Texture2D[4];
            game.bUndraw = false;
            state = State.None;
            // Clears win counts and per-match request flags on the three bombers so a new match
            // starts fresh.
            for (int i = 0; i < 3; i++)
            {
                game.Bombers[i].MustPlay = true;
                game.Bombers[i].Victorias = 0;
                game.Bombers[i].bRequestPause = false;
                game.Bombers[i].bRequestDraw = false;
                game.Bombers[i].bRequestQuit = false;
            }

            // Both states start with Accept set, so a button still held from the previous screen
            // cannot trigger an option on the first frame.
            lastUIState = (uint)MenuScreenLayout.Action.Accept;
            currentUIState = (uint)MenuScreenLayout.Action.Accept;
            this.Returning = false;

            this.game.SetPresenceMode(GamerPresenceMode.AtMenu);
            base.Initialize();
        }

        protected override void LoadContent()
        {
            try
            {
                // Font and layouts are loaded per language. If either load fails, LoadError is
                // called and the component disables and hides itself, so Update and Draw never run
                // without them.
                this.font = game.Content.Load<SpriteFont>("Fonts/MenuFont_" + Game1.GetLanguageByID(game.LanguageID));
            }
            catch (Exception)
            {
                game.LoadError();
                this.Enabled = false;
                this.Visible = false;
                return;
            }
            // SpriteMenu is read by position: 0 bomb sheet, 1 and 2 the start banners, 3 spinner,
            // 4 highlight, 5 to 8 the four controller badges, 9 the Y button, 10 to 19 stage
            // thumbnails, and 20 to 22 bomber thumbnails.
            bombSprite = game.SpriteMenu[0];
            lets = game.SpriteMenu[1];
            go = game.SpriteMenu[2];
            networkwait = game.SpriteMenu[3];
            optionSelected = game.SpriteMenu[4];
            for (int i = 0; i < 4; i++)
            {
                guideButtons[i] = game.SpriteMenu[i + 5];
            }
            xboxControllerButtonY = game.SpriteMenu[9];
            for (int i = 0; i < 10; i++)
            {
                stageThumbs[i] = game.SpriteMenu[i + 10];
            }
            for (int i = 0; i < 3; i++)
            {
                bomberThumbs[i] = game.SpriteMenu[i + 20];
            }
            List<int[]> BombSprite = new List<int[]>();
            int j;
            BombSprite.Add(new int[3] { 0, 7, 1});
            bombAnimSprite = new AnimSprite(bombSprite.Width, bombSprite.Height, 4, 2, BombSprite);
            try
            {
                this.menuOptions = game.Content.Load<Dictionary<string, MenuScreenLayout>>("Texts/menus_" + Game1.GetLanguageByID(game.LanguageID));
            }
            catch (Exception)
            {
                game.LoadError();
                this.Enabled = false;
                this.Visible = false;
                return;
            }
            try
            {
                // "Start" is skipped only when a main pad is already known and still connected. If
                // reading the pad state throws, "Start" is used as well.
                if (MenuScreen.mainPlayerIndex == null || !(GamePad.GetState(MenuScreen.mainPlayerIndex.Value).IsConnected))
                {
                    // muestra la locura esa de APRETA BOTON A
                    currentScreen = menuOptions["Start"];
                    szCurrentMenu = "Start";
                }
                else
                {
                    // muestra el mneu de siempre
                    currentScreen = menuOptions["Main"];
                    szCurrentMenu = "Main";
                }
            }
            catch (Exception)
            {
                currentScreen = menuOptions["Start"];
                szCurrentMenu = "Start";
            }
            menuImages = game.MenuImages;
            // Each layout image names its texture; this resolves every name to the loaded texture
            // and resets the highlight to the first option on every layout.
            foreach (KeyValuePair<string, MenuScreenLayout> current in menuOptions)
            {
                for (j = 0; j < current.Value.Images.Count; j++)
                {
                    current.Value.Images[j].Texture = game.MenuImages[current.Value.Images[j].Image];
                }
                current.Value.OptionSelected = 0;
            }
            // Options[1] of "Options" is the music volume step (0 to 3 in AdjustMusicVolume) and
            // Options[2] is the language; both are seeded from the saved values.
            menuOptions["Options"].Options[1].ValueSelected = game.MusicVolume;
            menuOptions["Options"].Options[2].ValueSelected = game.LanguageID;
            AdjustMusicVolume();
            game.Sound.PlayMusic("menu", Sound.PlayMusicMode.StopIfDifferent);

            // With game.JoinInvite set, the session kept by Initialize is entered directly. The
            // main pad is taken from its first local gamer, and the screen goes straight to
            // "Network" in WaitingID, as a client does after JoinSession.
            if (game.JoinInvite)
            {
                MenuScreen.networkProperties = new NetworkSessionProperties();
                try
                {
                    MenuScreen.mainPlayerIndex = game.Session.LocalGamers[0].SignedInGamer.PlayerIndex;
                }
                catch (Exception)
                {
                    MenuScreen.mainPlayerIndex = null;
                    game.ErrorCode = Game1.GameErrorCode.SessionCouldNotJoin;
                    if (game.Session != null)
                    {
                        game.Session.Dispose();
                        game.Session = null;
                    }
                    DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Start");
                    game.JoinInvite = false;
                }
                if (game.JoinInvite)
                {
                    try
                    {
                        // State is set to WaitingID after the layout switch, so Update waits for
                        // the host's settings instead of starting a new search from None.
                        DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Network");
                        this.HookSessionEvents();
                        game.SetPresenceMode(GamerPresenceMode.WaitingInLobby);
                        game.Session.Update();
                        timeOutCounter = timeOut;
                        readyCounter = readyCount;
                        state = State.WaitingID;
                    }
                    catch (Exception)
                    {
                        MenuScreen.mainPlayerIndex = null;
                        game.ErrorCode = Game1.GameErrorCode.SessionCouldNotJoin;
                        if (game.Session != null)
                        {
                            game.Session.Dispose();
                            game.Session = null;
                        }
                        DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Start");
                    }

                    game.JoinInvite = false;

                }
            }
            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            game.Sound.Update();
            bombAnimSprite.Update();

            // Example: at 200, alphaInc becomes -1, and the alpha then falls 199, 198 … 100, where
            // it flips back to +1. (byte)-1 is 255 in unchecked arithmetic, and adding 255 to a
            // byte wraps around, which subtracts one.
            if (optionMarkAlpha == 200 || optionMarkAlpha == 100)
            {
                alphaInc *= -1;
            }
            optionMarkAlpha += (byte)alphaInc;

            // Volume changes apply live while the Options layout is open, so the player hears each
            // step before leaving.
            if (szCurrentMenu == "Options")
            {
                if (game.MusicVolume != menuOptions["Options"].Options[1].ValueSelected)
                {
                    game.MusicVolume = menuOptions["Options"].Options[1].ValueSelected;
                    AdjustMusicVolume();
                }
            }
            else if (szCurrentMenu == "Controllers")
            {
                // Each pad pressing Y or Start is appended to the new order once. Example with
                // Current [0,1,2]: pad 2 pressed first gives New [2,-1,-1] and Current [-1,1,2].
                // Pad 2 still sits in Current, so the inner loop replaces it with the lowest pad
                // in neither list, 0, leaving Current [-1,1,0].
                for (int i = 0; i < 4; i++)
                {
                    GamePadState gps = GamePad.GetState(Auxfunc.NumToPlayerIndex(i));
                    if (gps.IsButtonDown(Buttons.Y) || gps.IsButtonDown(Buttons.Start))
                    {
                        // Stops scanning pads once three have been assigned.
                        if (playerControllerIndex > 2)
                            break;
                        if (!playerControllersNew.Contains(i))
                        {
                            playerControllersNew[playerControllerIndex] = i;
                            playerControllersCurrent[playerControllerIndex] = -1;
                            playerControllerIndex++;
                            for (int j = 0; playerControllersCurrent.Contains(i) && j < 4; j++)
                            {
                                if (!(playerControllersCurrent.Contains(j) ||
                                    playerControllersNew.Contains(j)))
                                {
                                    playerControllersCurrent[playerControllersCurrent.IndexOf(i)] = j;
                                    break;
                                }
                            }
                        }
                    }
                }

            }
            else if (szCurrentMenu == "Start")
            {
                // Waits here until a pad presses A or Start; that pad becomes the main one, and
                // the next Update moves to "Main". Both UI states are set to Accept so the same
                // press does not also accept the first Main option. Returning early keeps the
                // disconnect check below from reading a null index.
                if (MenuScreen.mainPlayerIndex == null)
                {
                    for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
                    {
                        if (GamePad.GetState(i).IsButtonDown(Buttons.A) || GamePad.GetState(i).IsButtonDown(Buttons.Start))
                        {
                            currentUIState = (uint)MenuScreenLayout.Action.Accept;
                            lastUIState = (uint)MenuScreenLayout.Action.Accept;
                            MenuScreen.mainPlayerIndex = i;
                            break;
                        }
                    }
                    return;
                }
                else
                {
                    DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Main");
                    return;
                }
            }
            else if (szCurrentMenu == "Network Menu")
            {
                // Manages local online players. Y adds that pad's signed-in gamer (two at most),
                // and X removes it. A disconnected pad also removes its gamer, because the skip
                // below applies only to connected pads.
                PlayerIndex local = PlayerIndex.One;
                while (local <= PlayerIndex.Four)
                {
                    if (GamePad.GetState(local).IsButtonDown(Buttons.Y) &&
                        this.game.LocalGamers.Count < 2 &&
                        Gamer.SignedInGamers[local] != null &&
                        !this.game.LocalGamers.Contains(Gamer.SignedInGamers[local]))
                    {
                        try
                        {
                            this.game.LocalGamers.Add(Gamer.SignedInGamers[local]);
                            // A pair where both are guests, or neither may play online, cannot go
                            // online. This records AtLeastOneGamerGold, which ShowError displays
                            // later in this Update, and drops both gamers.
                            if (this.game.LocalGamers.Count == 2 &&
                                ((this.game.LocalGamers[0].IsGuest &&
                                this.game.LocalGamers[1].IsGuest) ||
                                (!this.game.LocalGamers[0].Privileges.AllowOnlineSessions &&
                                !this.game.LocalGamers[1].Privileges.AllowOnlineSessions)))
                            {
                                game.ErrorCode = Game1.GameErrorCode.AtLeastOneGamerGold;
                                this.game.LocalGamers.Clear();
                            }
                            // After an add, a non-guest second gamer is moved to the front, since
                            // entering "Network" requires gamer 0 not to be a guest.
                            if (this.game.LocalGamers.Count == 2 && !this.game.LocalGamers[1].IsGuest)
                                this.game.LocalGamers.Reverse();
                        }
                        catch (Exception)
                        {

                        }
                    }
                    if (!GamePad.GetState(local).IsButtonDown(Buttons.X) && GamePad.GetState(local).IsConnected)
                    {
                        local++;
                        continue;
                    }
                    if (this.game.LocalGamers.Count > 0 && Gamer.SignedInGamers[local] != null)
                    {
                        try
                        {
                            this.game.LocalGamers.Remove(Gamer.SignedInGamers[local]);
                        }
                        catch (Exception)
                        {

                        }
                    }
                    local++;
                }
                // Drops local gamers whose SignedInGamer object has been disposed; any exception
                // here is ignored.
                try
                {
                    foreach (SignedInGamer current in this.game.LocalGamers)
                        if (current.IsDisposed)
                            this.game.LocalGamers.Remove(current);
                }
                catch (Exception)
                {

                }
            }
            else if (szCurrentMenu == "Network")
            {
                // The session is pumped every frame here so its events and packets are processed
                // while the lobby is shown.
                if (this.game.Session != null)
                {
                    this.game.Session.Update();
                }
                // None means a fresh attempt. Resetting free bombers and clearing networkResult
                // make the next branch start a new async call.
                if (this.state == State.None)
                {
                    this.game.ResetFreeBombers();
                    networkResult = null;
                    switch (networkOption)
                    {
                        case NetworkOption.Quick:
                            state = State.NetworkSearching;
                            break;
                        case NetworkOption.Play:
                        case NetworkOption.Join:
                            state = State.NetworkSearching;
                            break;
                        case NetworkOption.Create:
                        case NetworkOption.FriendCreate:
                            state = State.NetworkCreate;
                            break;
                    }
                }
                else if (state == State.NetworkSearching)
                {
                    // Searching and creating both discard any session still held. The helpers are
                    // then called every frame until they change state.
                    if (game.Session != null)
                    {
                        game.Session.Dispose();
                        game.Session = null;
                    }
                    JoinSession();
                }
                else if (state == State.NetworkCreate)
                {
                    if (this.game.Session != null)
                    {
                        this.game.Session.Dispose();
                        this.game.Session = null;
                    }
                    CreateSession();
                }
                else if ((state == State.NetworkJoined && (game.Session.SessionState == NetworkSessionState.Playing ||
                    (game.Session.AllGamers.Count == 3 || (game.Session.AllGamers.Count == 2 && game.Session.IsHost &&
                    (GamePad.GetState(game.LocalGamers[0].PlayerIndex).IsButtonDown(Buttons.Y) ||
                    (game.Session.LocalGamers.Count > 1 && GamePad.GetState(game.LocalGamers[1].PlayerIndex).IsButtonDown(Buttons.Y))))))) &&
                    game.Session.IsEveryoneReady)
                {
                    if (game.Session.SessionState != NetworkSessionState.Playing)
                    {
                        // Records the gamer count before play starts so that a drop during the
                        // countdown below is noticed.
                        game.AllGamers = game.Session.AllGamers.Count;
                    }
                    if (game.Session.IsHost && game.Session.SessionState != NetworkSessionState.Playing)
                    {
                        // Only the host starts the game; clients see SessionState become Playing
                        // through Session.Update.
                        game.Session.StartGame();
                    }
                    if (game.Session.SessionState == NetworkSessionState.Playing)
                    {
                        // Waits readyCount frames after play starts before leaving for the play
                        // screen; meanwhile Draw shows the start banners.
                        if (readyCounter > 0)
                        {
                            readyCounter--;
                            return;
                        }
                        // comprobacion
                        if (game.Session.AllGamers.Count < game.AllGamers || game.Session.AllGamers.Count < 2)
                        {
                            // se han desconectado jugadores
                            game.ErrorCode = Game1.GameErrorCode.SessionEnded;
                            state = State.None;
                            DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Main");
                            if (game.Session != null)
                            {
                                game.Session.Dispose();
                                game.Session = null;
                            }
                            return;
                        }
                        // All three names are cleared first so a bomber without a gamer has an
                        // empty name; each gamer's Tag is cast to its Bomber to receive the
                        // gamertag.
                        for (int i = 0; i < 3; i++)
                        {
                            game.Bombers[i].PlayerName = "";
                        }
                        foreach (NetworkGamer current in game.Session.AllGamers)
                        {
                            ((Bomber)current.Tag).PlayerName = current.Gamertag;
                        }
                        // szCurrentMenu is set directly, without changing currentScreen, because
                        // GoToPlayScreen picks the match from it. "Main" with option 0 at 0 starts
                        // a WorldMatch, while "Scenario Selection" takes the scenario from
                        // property slot 2; for example, slot 2 = 3 gives stages 10 to 12.
                        if (MenuScreen.networkProperties[(int)MenuScreen.SessionProperty.GameMode] == 0)
                        {
                            szCurrentMenu = "Main";
                            menuOptions["Main"].Options[0].ValueSelected = 0;
                        }
                        else
                        {
                            szCurrentMenu = "Scenario Selection";
                            menuOptions["Scenario Selection"].Options[0].ValueSelected = MenuScreen.networkProperties[(int)MenuScreen.SessionProperty.ScenarioSelected].Value;
                        }
                        DoAction(GameOption.OptionActions.GoToPlayScreen, null);
                        state = State.NetworkBegin;
                    }
                }
                else if (this.state == State.WaitingID)
                {
                    // Client side: a packet from a remote gamer whose first byte is 0 carries the
                    // host's mode and scenario as two Int32 values. Receiving it marks this local
                    // gamer ready.
                    foreach (LocalNetworkGamer localGamer in game.Session.LocalGamers)
                    {
                        if (localGamer.IsDataAvailable)
                        {
                            NetworkGamer gamer;
                            localGamer.ReceiveData(game.NetworkReader, out gamer);
                            if (!gamer.IsLocal &&
                                game.NetworkReader.ReadByte() == 0)
                            {
                                MenuScreen.networkProperties[(int)SessionProperty.GameMode] = game.NetworkReader.ReadInt32();
                                MenuScreen.networkProperties[(int)SessionProperty.ScenarioSelected] = game.NetworkReader.ReadInt32();
                                localGamer.IsReady = true;
                            }
                        }
                    }
                    // Binds each local gamer's Bomber to the pad its signed-in gamer uses.
                    foreach (LocalNetworkGamer localGamer in game.Session.LocalGamers)
                    {
                        ((Bomber)localGamer.Tag).InputIndex = Auxfunc.PlayerIndexToNum(localGamer.SignedInGamer.PlayerIndex);
                    }
                    int ready = 0;
                    foreach (LocalNetworkGamer localGamer in game.Session.LocalGamers)
                    {
                        if (localGamer.IsReady)
                            ready++;
                    }
                    // Once every local gamer has received the settings, the state moves to
                    // NetworkJoined. The timeout counts down only while in WaitingID; below zero
                    // the session is dropped with SessionTimeout and the menu returns to "Main".
                    if (ready == game.Session.LocalGamers.Count)
                        state = State.NetworkJoined;
                    timeOutCounter--;
                    if (timeOutCounter < 0)
                    {
                        if (game.Session != null)
                        {
                            game.Session.Dispose();
                            game.Session = null;
                        }
                        ShowError(Game1.GameErrorCode.SessionTimeout);
                        DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Main");
                        state = State.None;
                    }
                }

            }
            // Outside the "Network" layout, losing the main pad backs out of the current layout
            // (committing Options or Controllers changes), forgets the pad and returns to "Start".
            if (!GamePad.GetState(MenuScreen.mainPlayerIndex.Value).IsConnected && szCurrentMenu != "Network")
            {
                Back();
                MenuScreen.mainPlayerIndex = null;
                DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Start");
                return;
            }
            // While the Guide or a message box is open, no menu input is read; only the session
            // keeps being pumped.
            if (Guide.IsVisible)
            {
                if (game.Session != null)
                {
                    game.Session.Update();
                }
                return;
            }

            // Shows any pending error code as a message box. EndShowErrorMessage resets the code
            // to None, and the Guide check above prevents a second box while one is open.
            ShowError(game.ErrorCode);

            lastUIState = currentUIState;
            currentUIState = 0;
            lastState = currentState;
            // Marking Back in both states means a Back still held from the returning screen sees
            // no new bit this frame.
            if (Returning)
            {
                Returning = false;
                lastUIState = (uint)MenuScreenLayout.Action.Back;
                currentUIState = (uint)MenuScreenLayout.Action.Back;
            }
            currentState = GamePad.GetState(MenuScreen.mainPlayerIndex.Value);
            // Directions are exclusive: only the first match among up, left, down and right is
            // recorded, with a stick deadzone of 0.2.
            if (currentState.DPad.Up == ButtonState.Pressed || currentState.ThumbSticks.Left.Y > 0.2f)
                currentUIState |= (uint)MenuScreenLayout.Action.Up;
            else if (currentState.DPad.Left == ButtonState.Pressed || currentState.ThumbSticks.Left.X < -0.2f)
                currentUIState |= (uint)MenuScreenLayout.Action.Left;
            else if (currentState.DPad.Down == ButtonState.Pressed || currentState.ThumbSticks.Left.Y < -0.2f)
                currentUIState |= (uint)MenuScreenLayout.Action.Down;
            else if (currentState.DPad.Right == ButtonState.Pressed || currentState.ThumbSticks.Left.X > 0.2f)
                currentUIState |= (uint)MenuScreenLayout.Action.Right;
            // Accept and Back need a new button press compared with lastState, and their bit must
            // also be new compared with lastUIState.
            if ((currentState.Buttons.A == ButtonState.Pressed && lastState.Buttons.A != ButtonState.Pressed) ||
                (currentState.IsButtonDown(Buttons.Start) && !lastState.IsButtonDown(Buttons.Start)))
                currentUIState |= (uint)MenuScreenLayout.Action.Accept;
            if ((currentState.Buttons.B == ButtonState.Pressed && lastState.Buttons.B != ButtonState.Pressed) ||
                (currentState.IsButtonDown(Buttons.Back) && !lastState.IsButtonDown(Buttons.Back)))
                currentUIState |= (uint)MenuScreenLayout.Action.Back;

            // Up and down move the highlight by one; layouts without options ignore them.
            if ((currentUIState & (uint)MenuScreenLayout.Action.Up) != 0 &&
                (lastUIState & (uint)MenuScreenLayout.Action.Up) == 0 &&
                this.currentScreen.Options.Count > 0)
            {
                this.currentScreen.OptionSelected--;
            }
            if ((currentUIState & (uint)MenuScreenLayout.Action.Down) != 0 &&
                (lastUIState & (uint)MenuScreenLayout.Action.Down) == 0 &&
                this.currentScreen.Options.Count > 0)
            {
                this.currentScreen.OptionSelected++;
            }
            // Left and right change the value of an option that has a list of values, and
            // otherwise move the highlight like up and down.
            if ((currentUIState & (uint)MenuScreenLayout.Action.Left) != 0 &&
                (lastUIState & (uint)MenuScreenLayout.Action.Left) == 0 &&
                this.currentScreen.Options.Count > 0)
            {
                if (this.currentScreen.Options[this.currentScreen.OptionSelected].Values.Count > 0)
                    this.currentScreen.Options[this.currentScreen.OptionSelected].ValueSelected--;
                else
                    this.currentScreen.OptionSelected--;
            }
            if ((currentUIState & (uint)MenuScreenLayout.Action.Right) != 0 &&
                (lastUIState & (uint)MenuScreenLayout.Action.Right) == 0 &&
                this.currentScreen.Options.Count > 0)
            {
                if (this.currentScreen.Options[this.currentScreen.OptionSelected].Values.Count > 0)
                    this.currentScreen.Options[this.currentScreen.OptionSelected].ValueSelected++;
                else
                    this.currentScreen.OptionSelected++;
            }
            // Accept runs the highlighted option's action with its description, for example a
            // GoToMenuScreenLayout whose description names the target layout.
            if ((currentUIState & (uint)MenuScreenLayout.Action.Accept) != 0 &&
                (lastUIState & (uint)MenuScreenLayout.Action.Accept) == 0 &&
                this.currentScreen.Options.Count > 0)
            {
                this.DoAction(this.currentScreen.Options[this.currentScreen.OptionSelected].Action,
                    this.currentScreen.Options[this.currentScreen.OptionSelected].ActionDescription);
            }
            if ((currentUIState & (uint)MenuScreenLayout.Action.Back) != 0 &&
                (lastUIState & (uint)MenuScreenLayout.Action.Back) == 0)
            {
                this.Back();
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Called every frame in NetworkCreate. The first call fills the properties and starts
        /// BeginCreate. Later calls poll it and, once it is done, end it, mark every local gamer
        /// ready and move to NetworkJoined. A failure at either step switches to the "Network
        /// Error" layout.
        /// </summary>
        private void CreateSession()
        {
            if (networkResult == null)
            {
                // For FriendCreate, creation does not begin while the Guide is visible.
                if (Guide.IsVisible && networkOption == NetworkOption.FriendCreate)
                    return;
                MenuScreen.networkProperties = new NetworkSessionProperties();
                // tipo de sesion
                if (networkOption == NetworkOption.FriendCreate)
                    MenuScreen.networkProperties[0] = (int)MenuScreen.SessionType.Private;
                else
                    MenuScreen.networkProperties[0] = (int)MenuScreen.SessionType.Public;
                // tipo de partida
                if (menuOptions["Network Menu"].Options[1].ValueSelected == 0)
                    MenuScreen.networkProperties[1] = 0;// PW
                else
                    MenuScreen.networkProperties[1] = 1;// Scenario
                if (MenuScreen.networkProperties[1] != 0)
                    MenuScreen.networkProperties[2] = menuOptions["Network Menu"].Options[2].ValueSelected;

                try
                {
                    // Up to three gamers. For FriendCreate every slot not taken by a local gamer
                    // is private, so one local gamer leaves two private slots; other options
                    // reserve none.
                    networkResult = NetworkSession.BeginCreate(MenuScreen.networkSessionType, this.game.LocalGamers,
                         3, networkOption == NetworkOption.FriendCreate ? 3 - this.game.LocalGamers.Count : 0,
                         MenuScreen.networkProperties, null, null);
                }
                catch (Exception)
                {
                    DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Network Error");
                    return;
                }
            }
            if (networkResult.IsCompleted)
            {
                try
                {
                    game.Session = NetworkSession.EndCreate(networkResult);
                    HookSessionEvents();
                    try
                    {
                        // The host's own gamers are ready at once, so IsEveryoneReady then waits
                        // only on joiners.
                        foreach (LocalNetworkGamer localGamer in game.Session.LocalGamers)
                        {
                            localGamer.IsReady = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    this.game.SetPresenceMode(GamerPresenceMode.WaitingInLobby);
                    this.game.Session.Update();
                    // Binds each local Bomber to its pad, as WaitingID does for clients.
                    foreach (LocalNetworkGamer localGamer in game.Session.LocalGamers)
                    {
                        ((Bomber)localGamer.Tag).InputIndex = Auxfunc.PlayerIndexToNum(localGamer.SignedInGamer.PlayerIndex);
                    }
                    this.state = State.NetworkJoined;
                    // For FriendCreate, opens the friends list for the first local gamer, or for
                    // the second when the first has communication blocked.
                    if (networkOption == NetworkOption.FriendCreate && !Guide.IsVisible && game.Session != null)
                    {
                        try
                        {
                            Guide.ShowFriends(game.LocalGamers[0].Privileges.AllowCommunication == GamerPrivilegeSetting.Blocked ?
                                game.LocalGamers[1].PlayerIndex : game.LocalGamers[0].PlayerIndex);
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
                catch (Exception)
                {
                    DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Network Error");
                }
            }
        }

        /// <summary>
        /// Called every frame in NetworkSearching. The first call resets the search and starts
        /// BeginFind. Once the find completes with results, each later call refreshes the
        /// lowest-ping choice and joins when time runs out, Y is pressed, or every session reports
        /// quality-of-service data. A successful join hooks events and enters WaitingID.
        /// </summary>
        private void JoinSession()
        {

            if (networkResult == null)
            {
                availableSessions = null;
                bFoundSessions = false;
                findCounter = findCount;
                this.joinSessionFail = new List<AvailableNetworkSession>();
                MenuScreen.networkProperties = new NetworkSessionProperties();
                MenuScreen.networkProperties[0] = (int)MenuScreen.SessionType.Public;

                // si esta buscando una sesion, sus propiedades deben ser justo para comprobar
                // que alguna sesion cumple esas propiedades. Si una sesion no esta disponible
                // con estas propiedades, se crea una ella
                if (networkOption == NetworkOption.Play || networkOption == NetworkOption.Join)
                {
                    // tipo de partida
                    if (menuOptions["Network Menu"].Options[1].ValueSelected == 0)
                        MenuScreen.networkProperties[1] = (int)GameMode.WorldMatch;
                    else
                        MenuScreen.networkProperties[1] = (int)GameMode.ScenarioMatch;
                    if (MenuScreen.networkProperties[1] != 0)
                        MenuScreen.networkProperties[2] = menuOptions["Network Menu"].Options[2].ValueSelected;
                }

                try
                {
                    networkResult = NetworkSession.BeginFind(MenuScreen.networkSessionType, this.game.LocalGamers, MenuScreen.networkProperties, null, null);
                }
                catch (Exception)
                {
                    DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Network Error");
                    return;
                }
            }
            if (networkResult.IsCompleted && !bFoundSessions)
            {
                try
                {
                    availableSessions = NetworkSession.EndFind(networkResult);
                    // With no sessions, Quick and Play fall back to hosting, with networkResult
                    // cleared so CreateSession begins a fresh BeginCreate. Join shows
                    // SessionNotFound and returns to "Network Menu".
                    if (availableSessions.Count < 1)
                    {
                        networkResult = null;
                        if (networkOption == NetworkOption.Quick || networkOption == NetworkOption.Play)
                        {
                            this.state = State.NetworkCreate;
                        }
                        else
                        {
                            ShowError(Game1.GameErrorCode.SessionNotFound);
                            state = State.None;
                            DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Network Menu");
                        }
                        return;
                    }
                    // minPing starts at the maximum so the first session with ping data becomes
                    // the choice; until then the first listed session is the target.
                    minPing = TimeSpan.MaxValue;
                    joinSession = availableSessions[0];
                    bFoundSessions = true;
                }
                catch (Exception)
                {
                    DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Network Error");
                    return;
                }
            }
            if (bFoundSessions)
            {
                // nQOS counts sessions whose ping data has arrived. Example: three sessions at 80,
                // 40 and 60 ms, all available, make the loop pick the 40 ms one. Because nQOS then
                // equals 3, it is joined without waiting for findCounter.
                int nQOS = 0;
                for (int i = 0; i < availableSessions.Count; i++)
                {
                    if (availableSessions[i].QualityOfService.IsAvailable)
                        nQOS++;
                    if (availableSessions[i].QualityOfService.IsAvailable &&
                        availableSessions[i].QualityOfService.AverageRoundtripTime < minPing &&
                        !joinSessionFail.Contains(availableSessions[i]))
                    {
                        minPing = availableSessions[i].QualityOfService.AverageRoundtripTime;
                        joinSession = availableSessions[i];
                    }
                }
                // When every found session has refused a join, Quick and Play switch to hosting,
                // and Join reports SessionCouldNotJoin.
                if (joinSessionFail.Count >= availableSessions.Count)
                {
                    // Wrong flow, couldn't find a spot... create one.
                    networkResult = null;
                    if (networkOption == NetworkOption.Quick || networkOption == NetworkOption.Play)
                    {
                        this.state = State.NetworkCreate;
                    }
                    else
                    {
                        ShowError(Game1.GameErrorCode.SessionCouldNotJoin);
                        state = State.None;
                        DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Network Menu");
                    }
                    return;
                }
                findCounter--;

                // si se pulsa Y, se deja de buscar
                try
                {
                    GamePadState gpState = GamePad.GetState(game.LocalGamers[0].PlayerIndex);
                    if (gpState.IsButtonDown(Buttons.Y) ||
                        (game.LocalGamers.Count > 1 &&
                        GamePad.GetState(game.LocalGamers[1].PlayerIndex).IsButtonDown(Buttons.Y)))
                        findCounter = 0;
                }
                catch (Exception)
                {

                }
                if (findCounter < 0 || nQOS >= availableSessions.Count)
                {
                    try
                    {
                        // A failed join records the session and resets minPing so the next frame
                        // chooses again among the rest. Meanwhile the target becomes the first
                        // session not yet refused.
                        game.Session = NetworkSession.Join(joinSession);
                    }
                    catch (Exception)
                    {
                        this.joinSessionFail.Add(joinSession);
                        minPing = TimeSpan.MaxValue;
                        // the next try goes to a session that has not refused yet
                        joinSession = availableSessions.FirstOrDefault(session => !joinSessionFail.Contains(session));
                        return;
                    }
                    // A joined session needs the game's event handlers and the host's settings
                    // packet, so the screen waits in WaitingID with a fresh timeout.
                    this.HookSessionEvents();
                    this.game.SetPresenceMode(GamerPresenceMode.WaitingInLobby);
                    game.Session.Update();
                    timeOutCounter = timeOut;
                    state = State.WaitingID;
                }
            }
        }

        /// <summary>
        /// Draws the layout into game.gameScreenBuffer with its own depth buffer, then restores the
        /// back buffer and stretches part of that buffer over the real viewport.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            game.Graphics.GraphicsDevice.SetRenderTarget(0, game.gameScreenBuffer);
            DepthStencilBuffer pastDepthStencil = game.Graphics.GraphicsDevice.DepthStencilBuffer;
            game.Graphics.GraphicsDevice.DepthStencilBuffer = game.gameDepthStencilBuffer;

            game.GraphicsDevice.Viewport = viewport;
            game.GraphicsDevice.Clear(Color.Black);
            game.SpriteBatch.Begin();

            // Draw order: layout images, texts scaled to their width, the pulsing highlight and
            // bombs, the option texts, then layout-specific extras.
            foreach (MenuImage current in this.currentScreen.Images)
            {
                game.SpriteBatch.Draw(current.Texture, current.Position, Color.White);
            }

            foreach (MenuText current in this.currentScreen.Texts)
            {
                Auxfunc.DrawFontOutlinedFull(game.SpriteBatch, this.font, current.Text,
                    current.GetPosition(this.font, this.viewport.Width), Color.White,
                    Color.Black, 2, Auxfunc.FontScale(this.font, current.Text, current.Width));
            }

            if (this.currentScreen.Options.Count > 0)
            {
                // The highlight box spans the option text plus 10 pixels on each side. The two
                // bombs sit left of it and past its right end, offset by a quarter of the sheet
                // width.
                game.SpriteBatch.Draw(optionSelected,
                    new Rectangle((int)this.currentScreen.Options[this.currentScreen.OptionSelected].GetPosition(this.font, this.viewport.Width).X - 10,
                    (int)this.currentScreen.Options[this.currentScreen.OptionSelected].GetPosition(this.font, this.viewport.Width).Y,
                    (int)this.font.MeasureString(this.currentScreen.Options[this.currentScreen.OptionSelected].GetText()).X + 20,
                    (int)this.font.MeasureString(this.currentScreen.Options[this.currentScreen.OptionSelected].GetText()).Y), Color.FromNonPremultiplied(255, 255, 255, optionMarkAlpha));
                game.SpriteBatch.Draw(bombSprite,
                    new Vector2((int)this.currentScreen.Options[this.currentScreen.OptionSelected].GetPosition(this.font, this.viewport.Width).X - 20 - (bombSprite.Width >> 2),
                    (int)this.currentScreen.Options[this.currentScreen.OptionSelected].GetPosition(this.font, this.viewport.Width).Y - 5), bombAnimSprite.Frame, Color.White);
                game.SpriteBatch.Draw(bombSprite,
                    new Vector2((int)this.currentScreen.Options[this.currentScreen.OptionSelected].GetPosition(this.font, this.viewport.Width).X + 20 -
                    (bombSprite.Width >> 2) + (int)this.font.MeasureString(this.currentScreen.Options[this.currentScreen.OptionSelected].GetText()).X + 50,
                    (int)this.currentScreen.Options[this.currentScreen.OptionSelected].GetPosition(this.font, this.viewport.Width).Y - 5), bombAnimSprite.Frame, Color.White);
            }

            foreach (GameOption current in this.currentScreen.Options)
            {
                // Toggle_Setting options are drawn light blue and all others yellow.
                Auxfunc.DrawFontOutlinedFull(game.SpriteBatch, this.font, current.GetText(),
                    current.GetPosition(this.font, this.viewport.Width),
                    current.Action == GameOption.OptionActions.Toggle_Setting ? Color.LightBlue : Color.Yellow,
                    Color.Black, 2, Vector2.One);
            }

            if(szCurrentMenu == "Controllers")
            {
                // Three rows 150 px apart from y=210: the bomber thumbnail, the badge of its
                // current pad, then the badge of its newly chosen pad; empty slots (-1) draw
                // nothing.
                for (int i = 0; i < 3; i++)
                {
                    game.SpriteBatch.Draw(bomberThumbs[i],
                        new Vector2(320.0f, i * 150 + 210), Color.White);
                }
                for (int i = 0; i < 3; i++)
                {
                    if (this.playerControllersCurrent[i] != -1)
                    {
                        game.SpriteBatch.Draw(guideButtons[this.playerControllersCurrent[i]],
                            new Vector2(586.0f, i * 150 + 210), Color.White);
                    }
                }
                for (int i = 0; i < 3; i++)
                {
                    if (this.playerControllersNew[i] != -1)
                    {
                        game.SpriteBatch.Draw(guideButtons[this.playerControllersNew[i]],
                            new Vector2(853.0f, i * 150 + 210), Color.White);
                    }
                }
            }
            else if (szCurrentMenu == "Scenario Selection")
            {
                // Only offline: shows the preview thumbnail for the selected scenario, so scenario
                // 2 shows stageThumbs[2] and Misc text 5.
                if (this.game.Session == null)
                {
                    game.SpriteBatch.Draw(stageThumbs[this.currentScreen.Options[0].ValueSelected],
                        new Vector2(464.0f, 185.0f), Color.White);
                    // The scenario descriptions start at Misc text MiscStrings.ScenarioDescription, one
                    // entry per scenario value.
                    int index = (int)MiscStrings.ScenarioDescription;
                    Auxfunc.DrawFontOutlinedFull(game.SpriteBatch, font,
                        menuOptions["Misc"].Texts[this.currentScreen.Options[0].ValueSelected + index].Text,
                        menuOptions["Misc"].Texts[this.currentScreen.Options[0].ValueSelected + index].GetPosition(this.font, this.viewport.Width),
                        Color.White, Color.Black, 2, Auxfunc.FontScale(font,
                        menuOptions["Misc"].Texts[this.currentScreen.Options[0].ValueSelected + index].Text, menuOptions["Misc"].Texts[this.currentScreen.Options[0].ValueSelected + index].Width));
                }
            }
            else if (szCurrentMenu == "Network")
            {
                int x;
                // The spinner shows until play begins, at x 1210 on 4:3 or 100 px from the right
                // on widescreen, rotating around (64, 70) of its texture.
                if (game.Session == null || game.Session.SessionState != NetworkSessionState.Playing)
                {
                    if (!game.IsWidescreen)
                    {
                        x = 1210;
                    }
                    else
                    {
                        x = viewport.Width - 100;
                    }
                    networkwaitRot += 0.025f;
                    game.SpriteBatch.Draw(networkwait,
                        new Vector2(x - networkwait.Width, viewport.Height - networkwait.Height - 50),
                        null, Color.White, networkwaitRot,
                        new Vector2(64.0f, 70.0f), 1.0f, SpriteEffects.None, 0.0f);
                }

                if (game.Session != null)
                {
                    // Each gamer gets its bomber thumbnail centred horizontally, in rows 200 px
                    // apart from y=96, with the gamertag 110 px below, scaled to fit 800 px. An
                    // exception while drawing one gamer is swallowed so the rest still draw.
                    for (int i = 0; i < game.Session.AllGamers.Count; i++)
                    {
                        try
                        {
                            game.SpriteBatch.Draw(bomberThumbs[((Bomber)game.Session.AllGamers[i].Tag).BomberIndex],
                                new Vector2((viewport.Width >> 1) -
                                (bomberThumbs[((Bomber)game.Session.AllGamers[i].Tag).BomberIndex].Width >> 1),
                                i * 200 + 96),
                                Color.White);
                            Auxfunc.DrawFontOutlinedFull(game.SpriteBatch,
                                font,
                                game.Session.AllGamers[i].Gamertag,
                                MenuText.GetPosition(new Vector2(-1.0f, i * 200 + 206), font, viewport.Width, game.Session.AllGamers[i].Gamertag, Auxfunc.FontScale(font, game.Session.AllGamers[i].Gamertag, 800).X),
                                Color.White, Color.Black, 2, Auxfunc.FontScale(font, game.Session.AllGamers[i].Gamertag, 800));
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // Only a host with exactly two gamers sees the Y prompt, which matches the
                    // early-start condition in Update.
                    if (game.Session.AllGamers.Count == 2 && game.Session.IsHost)
                    {
                        game.SpriteBatch.Draw(xboxControllerButtonY, new Vector2(720, 668), Color.White);
                        Auxfunc.DrawFontOutlinedFull(game.SpriteBatch, font, menuOptions["Misc"].Texts[(int)MiscStrings.Start].Text,
                            MenuText.GetPosition(new Vector2(820.0f, 688.0f), font, viewport.Width, menuOptions["Misc"].Texts[(int)MiscStrings.Start].Text, Auxfunc.FontScale(font, menuOptions["Misc"].Texts[(int)MiscStrings.Start].Text, 300).X),
                            Color.White, Color.Black, 2, Auxfunc.FontScale(font, menuOptions["Misc"].Texts[(int)MiscStrings.Start].Text, 300));
                    }
                    // A non-host that has found sessions and still has search time left is shown
                    // the Y prompt to join at once.
                    if (!game.Session.IsHost && bFoundSessions && state == State.NetworkSearching &&
                        this.findCounter > 0)
                    {
                        game.SpriteBatch.Draw(xboxControllerButtonY, new Vector2(720, 668), Color.White);
                        Auxfunc.DrawFontOutlinedFull(game.SpriteBatch, font, menuOptions["Misc"].Texts[(int)MiscStrings.JoinNow].Text,
                            MenuText.GetPosition(new Vector2(820.0f, 688.0f), font, viewport.Width, menuOptions["Misc"].Texts[(int)MiscStrings.JoinNow].Text, Auxfunc.FontScale(font, menuOptions["Misc"].Texts[(int)MiscStrings.JoinNow].Text, 300).X),
                            Color.White, Color.Black, 2, Auxfunc.FontScale(font, menuOptions["Misc"].Texts[(int)MiscStrings.JoinNow].Text, 300));
                    }
                    if (game.Session.SessionState == NetworkSessionState.Playing)
                    {
                        // Once playing, the two banners flank the centre line. On 4:3 they stay
                        // inside the slice Draw later shows (x 205 to 1235); on widescreen they
                        // sit 50 px in from the edges.
                        if (!game.IsWidescreen)
                        {
                            x = 205;
                            int right = 1235;
                            game.SpriteBatch.Draw(lets, new Vector2(x + 25,
                                (viewport.Height >> 1) - lets.Height / 2), Color.White);
                            game.SpriteBatch.Draw(go, new Vector2(right - 25 - go.Width,
                                (viewport.Height >> 1) - go.Height / 2), Color.White);
                        }
                        else
                        {
                            x = viewport.X + 50;
                            int right = viewport.Width - 50;
                            game.SpriteBatch.Draw(lets, new Vector2(x + 25,
                                (viewport.Height >> 1) - lets.Height / 2), Color.White);
                            game.SpriteBatch.Draw(go, new Vector2(right - 25 - go.Width,
                                (viewport.Height >> 1) - go.Height / 2), Color.White);
                        }
                    }
                }
            }
            else if (szCurrentMenu == "Network Menu")
            {
                // Lists up to two local gamertags under the heading; when fewer gamers exist, the
                // missing entries throw and the catch skips them.
                Auxfunc.DrawFontOutlinedFull(game.SpriteBatch, font, menuOptions["Misc"].Texts[(int)MiscStrings.LocalPlayers].Text,
                    new Vector2(330.0f, 514.0f), Color.White, Color.Black, 2,
                    MenuText.FontScale(font, menuOptions["Misc"].Texts[(int)MiscStrings.LocalPlayers].Text, 380));
                try
                {
                    Auxfunc.DrawFontOutlinedFull(game.SpriteBatch, font, game.LocalGamers[0].Gamertag,
                        new Vector2(330.0f, 562.0f), Color.White, Color.Black, 2,
                        MenuText.FontScale(font, game.LocalGamers[0].Gamertag, 380));
                    Auxfunc.DrawFontOutlinedFull(game.SpriteBatch, font, game.LocalGamers[1].Gamertag,
                        new Vector2(330.0f, 610.0f), Color.White, Color.Black, 2,
                        MenuText.FontScale(font, game.LocalGamers[1].Gamertag, 380));
                }
                catch (Exception)
                {
                }
            }
            
            game.SpriteBatch.End();


            // Restores the back buffer and the previous depth buffer before compositing.
            game.Graphics.GraphicsDevice.SetRenderTarget(0, null);
            game.Graphics.GraphicsDevice.DepthStencilBuffer = pastDepthStencil;

            game.SpriteBatch.Begin();
            // 4:3 screens take the centre 1080×810 of the 1440×810 buffer (x 180 to 1260), which
            // is itself 4:3; widescreen takes the whole buffer. Either part is stretched to the
            // real viewport.
            if (!this.game.IsWidescreen)
                game.SpriteBatch.Draw(game.gameScreenBuffer.GetTexture(), new Rectangle(0, 0, game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height), new Rectangle(180, 0, 1080, 810), Color.White);
            else
                game.SpriteBatch.Draw(game.gameScreenBuffer.GetTexture(), new Rectangle(0, 0, game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height), new Rectangle(0, 0, viewport.Width, viewport.Height), Color.White);
            game.SpriteBatch.End();
            base.Draw(gameTime);
        }

        /// <summary>
        /// Carries out a menu action. First it finishes any pending create or find, blocking until
        /// it completes, so no async network call stays pending after the action. A session created
        /// this way is disposed at once.
        /// </summary>
        private void DoAction(GameOption.OptionActions action, string actionDescription)
        {
            if (networkResult != null)
            {
                if (this.state == State.NetworkCreate)
                {
                    try
                    {
                        while (!networkResult.IsCompleted)
                        {
                            System.Threading.Thread.Sleep(1);
                        }
                        var tempSession = NetworkSession.EndCreate(networkResult);
                        tempSession.Dispose();
                    }
                    catch (Exception)
                    {
                        // mega error. another error ;)
                    }
                }
                else if (this.state == State.NetworkSearching)
                {
                    try
                    {
                        while (!networkResult.IsCompleted)
                        {
                            System.Threading.Thread.Sleep(1);
                        }
                        NetworkSession.EndFind(networkResult);
                    }
                    catch (Exception)
                    {
                        // mega error. another error ;)
                    }
                }
                networkResult = null;
            }
            switch (action)
            {
                case GameOption.OptionActions.GoToMenuScreenLayout:
                    // Entering "Network" requires at least one local gamer, all of them allowed
                    // online sessions, and the first not a guest. Otherwise the action sets
                    // AtLeastOneGamerGold and stays on the current layout.
                    if (actionDescription == "Network")
                    {
                        if (this.game.LocalGamers.Count < 1 ||
                            !this.game.LocalGamers[0].Privileges.AllowOnlineSessions ||
                            (this.game.LocalGamers.Count > 1 &&
                            !this.game.LocalGamers[1].Privileges.AllowOnlineSessions) ||
                            this.game.LocalGamers[0].IsGuest)
                        {
                            game.ErrorCode = Game1.GameErrorCode.AtLeastOneGamerGold;
                            return;
                        }
                        this.game.State = Game1.GameState.NetworkManagement;
                    }
                    else
                    {
                        this.game.State = Game1.GameState.Menu;
                    }
                    // In trial mode, "Network Menu" is replaced by "Trial Network Warning".
                    if (Guide.IsTrialMode && actionDescription == "Network Menu")
                    {
                        this.game.State = Game1.GameState.Menu;
                        DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Trial Network Warning");
                        return;
                    }
                    // Opening "Controllers" snapshots the current assignment and clears the three
                    // new slots, so reassignment starts fresh.
                    if (actionDescription == "Controllers")
                    {
                        playerControllersCurrent.Clear();
                        playerControllersCurrent.AddRange(game.PlayerControllers);
                        playerControllersNew.Clear();
                        playerControllersNew.Add(-1);
                        playerControllersNew.Add(-1);
                        playerControllersNew.Add(-1);
                        playerControllerIndex = 0;
                    }
                    this.currentScreen = this.menuOptions[actionDescription];
                    this.szCurrentMenu = actionDescription;
                    break;
                case GameOption.OptionActions.Toggle_Setting:
                    break;
                case GameOption.OptionActions.Navigate_Between_Options:
                    break;
                case GameOption.OptionActions.GoToNetworkScreen:
                    // Each new online attempt gets the full readyCount delay after play starts.
                    readyCounter = readyCount;
                    switch (actionDescription)
                    {
                        case "quick":
                            networkOption = NetworkOption.Quick;
                            break;
                        case "play":
                            networkOption = NetworkOption.Play;
                            break;
                        case "create":
                            networkOption = NetworkOption.Create;
                            break;
                        case "join":
                            networkOption = NetworkOption.Join;
                            break;
                        case "friends":
                            networkOption = NetworkOption.FriendCreate;
                            break;
                        // Unknown descriptions return without switching to "Network".
                        default:
                            return;
                    }
                    // Switching to "Network" lets Update run the flow chosen by networkOption,
                    // subject to the privilege check above.
                    DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Network");
                    break;
                case GameOption.OptionActions.GoToScreenSizeScreen:
                    {
                        // Queues a ScreenSizeScreen message with Misc texts 0 to 2. The message
                        // list is shared, so access is guarded by Game1.mutexMessages.
                        ScreenSizeScreenData data = new ScreenSizeScreenData();
                        data.font = this.font;
                        data.msgs[0] = menuOptions["Misc"].Texts[(int)MiscStrings.ScreenSize].Text;
                        data.msgs[1] = menuOptions["Misc"].Texts[1].Text;
                        data.msgs[2] = menuOptions["Misc"].Texts[2].Text;
                        Game1.mutexMessages.WaitOne();
                        game.MessageList.Add(new Message(Message.MessageType.ScreenSizeScreen, data));
                        Game1.mutexMessages.ReleaseMutex();
                    }
                    break;
                case GameOption.OptionActions.GoToPlayScreen:
                    // Random.Next excludes its upper bound, so one of bgm1 to bgm4 is picked.
                    game.GameMusic = "bgm" + game.RandomNumber.Next(1, 5);
                    if (game.Session == null)
                    {
                        // Offline names default to "Player n". Each signed-in gamer's tag then
                        // replaces the name of the bomber whose PlayerControllers slot holds that
                        // gamer's pad.
                        for (int i = 0; i < 3; i++)
                        {
                            game.Bombers[i].InputIndex = game.PlayerControllers[i];
                            game.Bombers[i].PlayerName = "Player " + (i + 1);
                        }
                        try
                        {
                            foreach (SignedInGamer current in Gamer.SignedInGamers)
                            {
                                game.Bombers[game.PlayerControllers.IndexOf(Auxfunc.PlayerIndexToNum(current.PlayerIndex))].PlayerName = current.Gamertag;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        this.game.SetPresenceMode(GamerPresenceMode.OnlineVersus);
                    }
                    // In trial mode, World Match first shows a warning, scenarios past stage 15
                    // are refused, and confirming the warning plays stages 1 to 15 only.
                    if (Guide.IsTrialMode)
                    {
                        if (this.szCurrentMenu == "Main")
                        {
                            if (this.menuOptions["Main"].Options[0].ValueSelected == 0)
                            {
                                this.DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Trial World Match Warning");
                            }
                            else
                            {
                                this.DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Scenario Selection");
                            }
                        }
                        else if (this.szCurrentMenu == "Scenario Selection")
                        {
                            // Example: scenario 4 starts at stage 13 and plays; scenario 5 would
                            // start at 16, above 15, so the warning layout shows instead.
                            if (this.currentScreen.Options[0].ValueSelected * 3 + 1 > 15)
                            {
                                this.DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Trial Scenario Selection Warning");
                            }
                            else
                            {
                                this.game.playStageRange[0] = this.currentScreen.Options[0].ValueSelected * 3 + 1;
                                this.game.playStageRange[1] = this.currentScreen.Options[0].ValueSelected * 3 + 3;
                                this.game.Mode = Game1.GameMode.ScenarioMatch;
                                Game1.mutexMessages.WaitOne();
                                game.MessageList.Add(new Message(Message.MessageType.PlayStage, this.game.playStageRange[0]));
                                Game1.mutexMessages.ReleaseMutex();
                            }
                        }
                        else if (this.szCurrentMenu == "Trial World Match Warning")
                        {
                            this.game.playStageRange[0] = 1;
                            this.game.playStageRange[1] = 15;
                            this.game.Mode = Game1.GameMode.WorldMatch;
                            Game1.mutexMessages.WaitOne();
                            game.MessageList.Add(new Message(Message.MessageType.PlayStage, this.game.playStageRange[0]));
                            Game1.mutexMessages.ReleaseMutex();
                        }
                    }
                    else
                    {
                        switch (szCurrentMenu)
                        {
                            case "Main":
                                // In the full game, World Match plays stages 1 to 30. The other
                                // mode opens "Scenario Selection", whose accept comes back here
                                // with szCurrentMenu set to it.
                                if (menuOptions["Main"].Options[0].ValueSelected == (int)GameMode.WorldMatch)
                                {
                                    game.playStageRange[0] = 1;
                                    game.playStageRange[1] = 30;
                                    game.Mode = Game1.GameMode.WorldMatch;
                                    if (game.Session == null)
                                    {
                                        this.game.SetPresenceMode(GamerPresenceMode.LocalVersus);
                                    }
                                    Game1.mutexMessages.WaitOne();
                                    game.MessageList.Add(new Message(Message.MessageType.PlayStage, game.playStageRange[0]));
                                    Game1.mutexMessages.ReleaseMutex();
                                }
                                else
                                {
                                    DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Scenario Selection");
                                }
                                break;
                            case "Scenario Selection":
                                // Each scenario spans three stages: scenario n covers stages 3n+1
                                // to 3n+3, and play starts at the first by queuing a PlayStage
                                // message.
                                game.playStageRange[0] = menuOptions["Scenario Selection"].Options[0].ValueSelected * 3 + 1;
                                game.playStageRange[1] = menuOptions["Scenario Selection"].Options[0].ValueSelected * 3 + 3;
                                game.Mode = Game1.GameMode.ScenarioMatch;
                                if (game.Session == null)
                                {
                                    this.game.SetPresenceMode(GamerPresenceMode.LocalVersus);
                                }
                                Game1.mutexMessages.WaitOne();
                                game.MessageList.Add(new Message(Message.MessageType.PlayStage, game.playStageRange[0]));
                                Game1.mutexMessages.ReleaseMutex();
                                break;
                        }
                    }
                    break;
                case GameOption.OptionActions.Exit:
                    if (!Guide.IsVisible)
                    {
                        try
                        {
                            // The body is Misc text 16, then the UseController text, then the main
                            // pad's number counted from 1, then ")". EndShowQuit handles the
                            // choice.
                            Guide.BeginShowMessageBox((PlayerIndex)MenuScreen.mainPlayerIndex,
                            menuOptions["Misc"].Texts[(int)MiscStrings.Quit].Text,
                            menuOptions["Misc"].Texts[(int)MiscStrings.Quit + 1].Text + menuOptions["Misc"].Texts[(int)MiscStrings.UseController].Text + (Auxfunc.PlayerIndexToNum(MenuScreen.mainPlayerIndex.Value) + 1) + ")",
                            new string[] { menuOptions["Misc"].Texts[(int)MiscStrings.NoYes].Text, 
                        menuOptions["Misc"].Texts[(int)MiscStrings.NoYes+1].Text},
                            0,
                            MessageBoxIcon.Alert,
                            EndShowQuit,
                            null);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    break;
                case GameOption.OptionActions.ChangeStorageDevice:
                    if (!Guide.IsVisible)
                    {
                        try
                        {
                            // EndSelectStorage receives the chosen device and then offers to load
                            // options.
                            Guide.BeginShowStorageDeviceSelector(new AsyncCallback(EndSelectStorage), null);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    break;
                // BuyGame returns to "Main" before opening the Marketplace; a failure shows
                // "Buying Error".
                case GameOption.OptionActions.BuyGame:
                    DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Main");
                    if (!Guide.IsVisible)
                    {
                        try
                        {
                            Guide.ShowMarketplace((PlayerIndex)MenuScreen.mainPlayerIndex);
                        }
                        catch (Exception)
                        {
                            DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Buying Error");
                        }
                    }
                    break;
                // SignIn leaves for "Main" unless on "Network Menu", where new gamers can then be
                // added with Y. The Guide sign-in shows two panes and offers online profiles only.
                case GameOption.OptionActions.SignIn:
                    if (szCurrentMenu != "Network Menu")
                    {
                        DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Main");
                    }
                    if (!Guide.IsVisible)
                    {
                        try
                        {
                            Guide.ShowSignIn(2, true);
                        }
                        catch (Exception)
                        {
                            DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Network Error");
                        }
                    }
                    break;
            }
        }

        private void EndShowMessage(IAsyncResult result)
        {
            Guide.EndShowMessageBox(result);
        }

        /// <summary>
        /// Ends the error box and clears the error code so ShowError stops; a NetworkTotalError
        /// exits the game instead.
        /// </summary>
        private void EndShowErrorMessage(IAsyncResult result)
        {
            Guide.EndShowMessageBox(result);
            if (game.ErrorCode == Game1.GameErrorCode.NetworkTotalError)
            {
                this.game.Exit();
            }
            game.ErrorCode = Game1.GameErrorCode.None;
        }

        /// <summary>
        /// Each code has a title at Misc text 23 + 2·code and a body right after it; for example,
        /// code 2 uses texts 27 and 28. With None, nothing is shown.
        /// </summary>
        private void ShowError(Game1.GameErrorCode code)
        {
            game.ErrorCode = code;

            if (game.ErrorCode != Game1.GameErrorCode.None && !Guide.IsVisible)
            {
                try
                {
                    Guide.BeginShowMessageBox((PlayerIndex)MenuScreen.mainPlayerIndex,
                        menuOptions["Misc"].Texts[(int)MiscStrings.ErrorDescription + ((int)game.ErrorCode << 1)].Text,
                        menuOptions["Misc"].Texts[(int)MiscStrings.ErrorDescription + ((int)game.ErrorCode << 1) + 1].Text + menuOptions["Misc"].Texts[(int)MiscStrings.UseController].Text + (Auxfunc.PlayerIndexToNum(MenuScreen.mainPlayerIndex.Value) + 1) + ")",
                        new string[] { "Ok" },
                        0,
                        MessageBoxIcon.Warning,
                        EndShowErrorMessage,
                        null);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Uses Misc texts 25 and 26 directly, returns to "Main" and resets the state.
        /// EndShowErrorMessage then exits the game because the code is NetworkTotalError.
        /// </summary>
        private void NetworkTotalError()
        {
            game.ErrorCode = Game1.GameErrorCode.NetworkTotalError;

            if (!Guide.IsVisible)
            {
                try
                {
                    Guide.BeginShowMessageBox((PlayerIndex)MenuScreen.mainPlayerIndex,
                        menuOptions["Misc"].Texts[(int)MiscStrings.ErrorDescription + 2].Text,
                        menuOptions["Misc"].Texts[(int)MiscStrings.ErrorDescription + 3].Text + menuOptions["Misc"].Texts[(int)MiscStrings.UseController].Text + (Auxfunc.PlayerIndexToNum(MenuScreen.mainPlayerIndex.Value) + 1) + ")",
                        new string[] { "Ok" },
                        0,
                        MessageBoxIcon.Error,
                        EndShowErrorMessage,
                        null);
                    DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Main");
                    state = State.None;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// With a device chosen and the Guide closed, asks whether to load the saved options.
        /// </summary>
        private void EndSelectStorage(IAsyncResult result)
        {
            game.Storage = Guide.EndShowStorageDeviceSelector(result);
            if (game.Storage != null && !Guide.IsVisible)
            {
                try
                {
                    Guide.BeginShowMessageBox((PlayerIndex)MenuScreen.mainPlayerIndex,
                        menuOptions["Misc"].Texts[(int)MiscStrings.LoadOptions].Text,
                        menuOptions["Misc"].Texts[(int)MiscStrings.LoadOptions + 1].Text + menuOptions["Misc"].Texts[(int)MiscStrings.UseController].Text + (Auxfunc.PlayerIndexToNum(MenuScreen.mainPlayerIndex.Value) + 1) + ")",
                        new string[] { menuOptions["Misc"].Texts[(int)MiscStrings.NoYes].Text,
                        menuOptions["Misc"].Texts[(int)MiscStrings.NoYes + 1].Text},
                        0,
                        MessageBoxIcon.None,
                        EndLoadOptions,
                        null);
                }
                catch (Exception)
                {
                }
            }

        }

        /// <summary>
        /// Button 1 is the second label, NoYes+1, so only that choice exits; a cancelled box gives
        /// no value.
        /// </summary>
        private void EndShowQuit(IAsyncResult result)
        {
            int? exitChoice = Guide.EndShowMessageBox(result);
            if (exitChoice.HasValue)
            {
                if (exitChoice == 1)
                {
                    this.game.Exit();
                }
            }
        }

        /// <summary>
        /// After a successful load, the Options layout values and the music volume are synced again
        /// from the game.
        /// </summary>
        private void EndLoadOptions(IAsyncResult result)
        {
            int? choice = Guide.EndShowMessageBox(result);
            if (choice.HasValue)
            {
                if (choice == 1)
                {
                    // load options
                    if (game.LoadOptions())
                    {
                        menuOptions["Options"].Options[1].ValueSelected = game.MusicVolume;
                        menuOptions["Options"].Options[2].ValueSelected = game.LanguageID;
                        AdjustMusicVolume();
                    }
                }
            }
        }

        /// <summary>
        /// Maps volume steps 0 to 3 onto SetMusicVolume levels -96, -48, -24 and 0. Step 0 also
        /// stops the music, other steps call PlayMusic with StopIfDifferent for the menu track, and
        /// any other value acts like step 2.
        /// </summary>
        private void AdjustMusicVolume()
        {
            switch (game.MusicVolume)
            {
                case 0:
                    game.Sound.SetMusicVolume(-96);
                    game.Sound.StopMusic();
                    break;
                case 1:
                    game.Sound.SetMusicVolume(-48);
                    game.Sound.PlayMusic("menu", Sound.PlayMusicMode.StopIfDifferent);
                    break;
                case 2:
                    game.Sound.SetMusicVolume(-24);
                    game.Sound.PlayMusic("menu", Sound.PlayMusicMode.StopIfDifferent);
                    break;
                case 3:
                    game.Sound.SetMusicVolume(0);
                    game.Sound.PlayMusic("menu", Sound.PlayMusicMode.StopIfDifferent);
                    break;
                default:
                    game.Sound.SetMusicVolume(-24);
                    game.Sound.PlayMusic("menu", Sound.PlayMusicMode.StopIfDifferent);
                    break;
            }
        }

        /// <summary>
        /// Packs a gamertag into consecutive session property ints, four characters per int with
        /// the first character in the highest byte. Example: "ABCD" becomes
        /// (65&lt;&lt;24)+(66&lt;&lt;16)+(67&lt;&lt;8)+68. A negative offset places the ints at the
        /// end, and an offset without room throws ArgumentOutOfRangeException.
        /// </summary>
        private void GamertagToNetworkSessionProperties(string gamertag, ref NetworkSessionProperties netprop, int offset)
        {
            if (netprop == null)
            {
                netprop = new NetworkSessionProperties();
            }

            string gt = gamertag;
            while (gt == "")
            {
                gt += '\0';
            }
            // Pads with null characters to a multiple of four, so a 5-character tag becomes 8
            // characters, or two ints.
            while (gt.Length % 4 != 0)
            {
                gt += '\0';
            }

            int index = offset;

            // Example: a 12-character tag needs 3 ints, so offset -1 puts it in the last three
            // slots, starting at Count-3.
            if (index < 0)
                index = netprop.Count - (gt.Length >> 2);

            if (index > netprop.Count - (gt.Length >> 2) || index < 0)
                throw new ArgumentOutOfRangeException("offset", "Needed more space.");

            for (int i = 0; i < gt.Length; i += 4)
            {
                netprop[(i >> 2) + index] =
                        (gt[i] << 24) +
                    (gt[i + 1] << 16) +
                    (gt[i + 2] << 8) +
                    gt[i + 3];
            }
        }

        /// <summary>
        /// Leaves the current layout. Nothing happens while a session is playing. In the "Network"
        /// lobby the session is dropped and "Network Menu" shown; Options saves and may reload;
        /// Controllers commits; Start stays; any other layout goes to "Main".
        /// </summary>
        private void Back()
        {
            if (game.Session != null && game.Session.SessionState == NetworkSessionState.Playing)
            {
            }
            // while NetworkSessionState.Playing, no se puede salir de la sala
            else if (szCurrentMenu == "Network" && game.Session != null &&
                game.Session.SessionState != NetworkSessionState.Playing)
            {
                game.Session.Dispose();
                game.Session = null;
                game.SetPresenceMode(GamerPresenceMode.AtMenu);
                DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Network Menu");
                state = State.None;
            }
            else if (szCurrentMenu == "Options")
            {
                // If the language changed, a MenuScreen message is queued instead of navigating,
                // since LoadContent loads the font and texts for the current language.
                game.LanguageID = menuOptions["Options"].Options[2].ValueSelected;
                game.SaveOptions();
                if (languageID != game.LanguageID)
                {
                    languageID = game.LanguageID;
                    Game1.mutexMessages.WaitOne();
                    game.MessageList.Add(new Message(Message.MessageType.MenuScreen, null));
                    Game1.mutexMessages.ReleaseMutex();
                }
                else
                {
                    DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Main");
                    state = State.None;
                }
            }
            else if (szCurrentMenu == "Controllers")
            {
                // Rebuilds the order with newly pressed pads first, then the remaining current
                // ones. Example: New [2,-1,-1] and Current [-1,1,0] give [2,1,0].
                game.PlayerControllers.Clear();
                for (int i = 0; i < 3; i++)
                {
                    if (playerControllersNew[i] != -1)
                    {
                        game.PlayerControllers.Add(playerControllersNew[i]);
                    }
                }
                for (int i = 0; i < 3; i++)
                {
                    if (playerControllersCurrent[i] != -1)
                    {
                        game.PlayerControllers.Add(playerControllersCurrent[i]);
                    }
                }
                DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Options");
                state = State.None;
            }
            else if (szCurrentMenu == "Start")
            {
                return;
            }
            else
            {
                DoAction(GameOption.OptionActions.GoToMenuScreenLayout, "Main");
                state = State.None;
            }
        }

        /// <summary>
        /// Forwards session events to the game's handlers. It runs for every session this screen
        /// creates or joins, including the invite path.
        /// </summary>
        private void HookSessionEvents()
        {
            game.Session.GamerJoined += new EventHandler<GamerJoinedEventArgs>(game.GamerJoinedEventHandler);
            game.Session.GamerLeft += new EventHandler<GamerLeftEventArgs>(game.GamerLeftEventHandler);
            game.Session.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(game.SessionEndedEventHandler);
        }
    }
}
