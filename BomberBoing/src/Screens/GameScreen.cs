/*
 * Runs one round from floor setup to result. Initialize resets the three bombers; the host builds
 * the floor and sends it to the other consoles. Each Update pumps the session, reads packets,
 * advances the front poster and steps the round state. While playing, the stage, bombers, bombs,
 * meteors and explosions add events to msgList, and HandleMessages then sends them and clears the
 * list. Requests, round ends and match ends change the state and the poster queue, and the next
 * screen is asked for through PostMessage on the shared game message list. Draw builds the field
 * and the player panels in two off-screen buffers, then composes them on the output.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace Bomber_Boing.Screens
{
    /// <summary>
    /// Play screen: one round on game.Stage. It shows Ready and Go, plays until at most one playing
    /// bomber is left, shows the result and asks for the next stage or the victory screen. In a
    /// network game the host decides the floor, meteors, drilling, deaths and results, and the
    /// other consoles replay what it sends.
    /// </summary>
    public class GameScreen : DrawableGameComponent
    {
        #region Enums

        /// <summary>
        /// Drives Update: Starting waits for the Ready and Go posters and the floor, Playing runs
        /// UpdatePlay, Paused waits for a local B press, and RoundOver, DrawGame and QuitGame wait
        /// for the poster queue to empty before moving on.
        /// </summary>
        enum RoundState
        {
            Starting,
            Playing,
            Paused,
            RoundOver,
            DrawGame,
            QuitGame
        }

        #endregion

        #region Fields

        private Game1 game;
        /// <summary>
        /// Taken from game.Stage in Initialize, before base.Initialize; LoadContent reads it for
        /// the texture names, so that order matters.
        /// </summary>
        private Stage stage;
        private Texture2D background;
        private Texture2D floorTile;
        private RoundState state;

        /// <summary>
        /// Meteors of this round; on a client it is also filled from FireMeteor packets, and
        /// MeteorList exposes it to stage.Update, which is given this screen.
        /// </summary>
        private List<Meteor> meteors = new List<Meteor>();
        private List<Explosion> explosions = new List<Explosion>();
        /// <summary>
        /// Bombs announced by FireBomb packets; they are updated as remote and dropped when dead or
        /// when an explode packet names their ID.
        /// </summary>
        private List<Bomb> remoteBombs = new List<Bomb>();
        /// <summary>
        /// Events raised during one play frame; HandleMessages applies deaths, sends the rest and
        /// clears the list.
        /// </summary>
        private List<InGameNetworkMessage> msgList = new List<InGameNetworkMessage>();
        /// <summary>
        /// Poster queue: only the first entry is updated and drawn, so posters play one after
        /// another in the order ShowPoster added them.
        /// </summary>
        private List<FaddingPoster> posters = new List<FaddingPoster>();

        // last input sent for each remote bomber
        private uint[] remoteInput = new uint[3];

        // name shown under the poster: the round's winner, or who made a request; null for none
        private string winnerName;

        // a client waits for the host's floor before playing
        private bool bFloorReady;

        // true once the last stage of the range has been played: the next unique leader takes the match
        private static bool bOvertime;

        #endregion

        #region Constructor

        public GameScreen(Game game)
            : base(game)
        {
            this.game = (Game1)game;
        }

        #endregion

        #region Properties

        public Game1 ScreenGame { get { return game; } }

        public List<Meteor> MeteorList { get { return meteors; } }

        /// <summary>
        /// With no session the game counts as host, so the local game builds the floor and ends
        /// rounds itself.
        /// </summary>
        private bool IsHost { get { return game.Session == null || game.Session.IsHost; } }

        #endregion

        public override void Initialize()
        {
            game.State = Game1.GameState.Playing;
            stage = game.Stage;
            // Indexes 0 to 2 are used throughout as both bomber index and network bomber id.
            for (int i = 0; i < 3; i++)
            {
                game.Bombers[i].Reset(i);
                // in a network game a bomber that no gamer has doesn't play
                if (game.Session != null)
                {
                    // A bomber plays only if some gamer's Tag refers to that same Bomber object;
                    // with no session MustPlay keeps whatever Reset gave it.
                    game.Bombers[i].MustPlay = false;
                    foreach (NetworkGamer gamer in game.Session.AllGamers)
                    {
                        if (gamer.Tag == game.Bombers[i])
                            game.Bombers[i].MustPlay = true;
                    }
                }
            }

            // a match starts on the first stage of the range with nobody ahead
            if (stage.Number == game.playStageRange[0] && Array.TrueForAll(game.Bombers, bomber => bomber.Victorias == 0))
                bOvertime = false;

            // A client starts without a floor and only leaves Starting once a StageFloorInit
            // packet sets this.
            bFloorReady = IsHost;
            if (IsHost)
            {
                stage.GenerateFloor();
                if (game.Session != null)
                {
                    // Packet layout: type byte, then one byte per cell with x in the outer loop
                    // and y in the inner, the same order ReceivePackets reads it in.
                    game.NetworkWriter.Write((byte)Game1.PacketType.StageFloorInit);
                    for (int x = 0; x < (int)Stage.FloorSize.Width; x++)
                        for (int y = 0; y < (int)Stage.FloorSize.Height; y++)
                            game.NetworkWriter.Write(stage.floor[x, y]);
                    game.Session.LocalGamers[0].SendData(game.NetworkWriter, SendDataOptions.Reliable);
                }
            }
            state = RoundState.Starting;
            base.Initialize();
        }

        protected override void LoadContent()
        {
            try
            {
                // If a texture fails to load, the screen turns itself off and skips the music and
                // posters below.
                background = game.Content.Load<Texture2D>("Stages/" + stage.BackgroundName);
                floorTile = game.Content.Load<Texture2D>("Stages/" + stage.FloorTileName[0]);
            }
            catch (Exception)
            {
                game.LoadError();
                this.Enabled = false;
                this.Visible = false;
                return;
            }
            game.Sound.PlayMusic(game.GameMusic, Sound.PlayMusicMode.StopIfDifferent);
            // Ready is queued before Go, so Go shows only after Ready finishes.
            ShowPoster(Game1.LayoutsIndex.Ready, "ready");
            ShowPoster(Game1.LayoutsIndex.Go, "go");
            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            game.Sound.Update();
            if (game.Session != null)
            {
                // Session.Update runs before any packet is read, so this frame's packets are
                // available below.
                game.Session.Update();
                // the session handlers may have ended the game
                if (game.Session == null || game.State != Game1.GameState.Playing)
                    return;
                // what comes after the round is over is for the next round's screen
                if (state != RoundState.RoundOver)
                    ReceivePackets();
            }

            if (posters.Count > 0)
            {
                posters[0].Update();
                if (posters[0].IsFInished)
                {
                    // SetRequest raises game.bUndraw when it shows the Undraw poster; it is
                    // lowered here once that poster is done.
                    if (posters[0].Sprite == game.SpriteLayouts[(int)Game1.LayoutsIndex.Undraw])
                        game.bUndraw = false;
                    posters.RemoveAt(0);
                }
            }

            switch (state)
            {
                case RoundState.Starting:
                    // Play starts only when both posters have gone and, on a client, the host's
                    // floor has come.
                    if (posters.Count < 1 && bFloorReady)
                        state = RoundState.Playing;
                    break;
                case RoundState.Playing:
                    UpdatePlay();
                    break;
                case RoundState.Paused:
                    // ButtonB to go on
                    foreach (int index in game.LocalBombers)
                    {
                        // Reads the pad directly, not the bomber's input state; the break only
                        // leaves the loop, so one press resumes once.
                        if (GamePad.GetState(Auxfunc.NumToPlayerIndex(game.Bombers[index].InputIndex)).IsButtonDown(Buttons.B))
                        {
                            // The false flag tells the other consoles to resume, as ReceivePackets
                            // does with a PlayerReady false.
                            SendRequest(Game1.PacketType.PlayerReady, index, false);
                            Resume();
                            break;
                        }
                    }
                    break;
                case RoundState.RoundOver:
                    if (posters.Count < 1)
                        NextRound();
                    break;
                case RoundState.DrawGame:
                case RoundState.QuitGame:
                    // Asked every frame until the screen changes; PostMessage keeps only one
                    // message of each type.
                    if (posters.Count < 1)
                        PostMessage(new Message(Message.MessageType.MenuScreen));
                    break;
            }

            base.Update(gameTime);
        }

        #region Play

        /// <summary>
        /// One frame of play: input, bombers, bombs, meteors, explosions and their messages.
        /// </summary>
        private void UpdatePlay()
        {
            // Runs first so that the meteors and messages it adds are handled in this same frame.
            stage.Update(this, msgList);

            for (int i = 0; i < 3; i++)
            {
                Bomber bomber = game.Bombers[i];
                // Bombers without a gamer are skipped for input, update and bombs alike.
                if (!bomber.MustPlay)
                    continue;
                bool bLocal = game.LocalBombers.Contains(i);
                if (bLocal)
                {
                    bomber.UpdateInput();
                    CheckRequests(i);
                    // A request may have paused or ended the game; the rest of the frame is
                    // skipped then.
                    if (state != RoundState.Playing)
                        return;
                }
                else
                {
                    // A remote bomber replays the last input its console sent, kept until a newer
                    // BomberData packet replaces it.
                    bomber.SetCurrentInput(remoteInput[i]);
                }
                if (bomber.bAlive)
                    bomber.Update(stage, explosions, game.Sound, !bLocal, msgList);
                // Each local bomber sends two reliable packets per frame: its input bits, then its
                // position, which receivers copy directly.
                if (bLocal && game.Session != null)
                {
                    game.NetworkWriter.Write((byte)Game1.PacketType.BomberData);
                    game.NetworkWriter.Write((byte)i);
                    game.NetworkWriter.Write(bomber.CurrentInputState);
                    SendPacket();
                    game.NetworkWriter.Write((byte)Game1.PacketType.BomberDataPosition);
                    game.NetworkWriter.Write((byte)i);
                    game.NetworkWriter.Write(bomber.Position);
                    SendPacket();
                }
                // a bomb removes itself from its bomber's list when it dies
                foreach (Bomb bomb in bomber.bombs.ToArray())
                    bomb.Update(stage, explosions, game.Sound, false, msgList);
            }

            // Iterates over a copy because dead bombs are removed during the loop.
            foreach (Bomb bomb in remoteBombs.ToArray())
            {
                bomb.Update(stage, explosions, game.Sound, true, msgList);
                if (!bomb.IsAlive)
                    remoteBombs.Remove(bomb);
            }

            foreach (Meteor meteor in meteors.ToArray())
            {
                // On clients meteors are updated as remote, since the host decides their effects.
                meteor.Update(stage, game.Sprites[(int)Game1.SpritesIndex.Explosion], explosions, game.Sound, !IsHost, msgList);
                if (!meteor.IsAlive)
                    meteors.Remove(meteor);
            }

            foreach (Explosion explosion in explosions)
                explosion.Update();
            explosions.RemoveAll(explosion => explosion.IsFinished);

            // Runs after every object has updated, so all events of the frame go out in one pass.
            HandleMessages();

            // the host decides when the round is over
            if (state == RoundState.Playing && IsHost)
            {
                // Counts living playing bombers; survivor ends as the highest such index, or -1 if
                // none is left.
                int alive = 0;
                int survivor = -1;
                for (int i = 0; i < 3; i++)
                {
                    if (game.Bombers[i].MustPlay && game.Bombers[i].bAlive)
                    {
                        alive++;
                        survivor = i;
                    }
                }
                // Example: bombers 0 and 2 play and 2 dies, so alive is 1 and survivor is 0; if
                // both die in the same frame, alive is 0 and survivor is -1, a draw.
                if (alive <= 1)
                {
                    if (game.Session != null)
                    {
                        game.NetworkWriter.Write((byte)Game1.PacketType.PlayerWins);
                        // Written as a signed byte so that -1 survives the trip.
                        game.NetworkWriter.Write((sbyte)survivor);
                        SendPacket();
                    }
                    EndRound(survivor);
                }
            }
        }

        /// <summary>
        /// Sends what this frame produced to the other consoles and applies what only the host decides.
        /// </summary>
        private void HandleMessages()
        {
            foreach (InGameNetworkMessage message in msgList)
            {
                // Deaths are applied here on every console, with or without a session, before
                // anything is sent.
                if (message.Type == InGameNetworkMessage.MessageType.BomberDead)
                    game.Bombers[(byte)message.Data].bAlive = false;

                if (game.Session == null)
                    continue;

                switch (message.Type)
                {
                    case InGameNetworkMessage.MessageType.FireBomb:
                        InGameNetworkMessage.VirtualBomb bomb = (InGameNetworkMessage.VirtualBomb)message.Data;
                        game.NetworkWriter.Write((byte)Game1.PacketType.FireBomb);
                        // The owner byte is the bomb ID divided by one million; for an ID of
                        // 2000005 it is 2, which the receiver uses as the bomber index.
                        game.NetworkWriter.Write((byte)(bomb.ID / 1000000));
                        game.NetworkWriter.Write(bomb.Position);
                        game.NetworkWriter.Write(bomb.IsLeft);
                        game.NetworkWriter.Write(bomb.IsDown);
                        game.NetworkWriter.Write(bomb.ID);
                        break;
                    case InGameNetworkMessage.MessageType.BombExplode:
                    case InGameNetworkMessage.MessageType.MeteorExplode:
                        InGameNetworkMessage.VirtualExplosion explosion = (InGameNetworkMessage.VirtualExplosion)message.Data;
                        // Both explosion kinds share one layout: collide coordinate, position,
                        // then the ID of the object that exploded.
                        game.NetworkWriter.Write((byte)(message.Type == InGameNetworkMessage.MessageType.BombExplode ? Game1.PacketType.BombExplode : Game1.PacketType.MeteorExplode));
                        game.NetworkWriter.Write(explosion.CoordCollide);
                        game.NetworkWriter.Write(explosion.Position);
                        game.NetworkWriter.Write(explosion.ID);
                        break;
                    case InGameNetworkMessage.MessageType.FireMeteor:
                        InGameNetworkMessage.VirtualMeteor meteor = (InGameNetworkMessage.VirtualMeteor)message.Data;
                        game.NetworkWriter.Write((byte)Game1.PacketType.FireMeteor);
                        game.NetworkWriter.Write(meteor.Position);
                        game.NetworkWriter.Write(meteor.ID);
                        break;
                    case InGameNetworkMessage.MessageType.FloorRemove:
                        game.NetworkWriter.Write((byte)Game1.PacketType.FloorRemove);
                        // The receiver reads two bytes from this packet, x then y, and clears that
                        // floor cell.
                        game.NetworkWriter.Write((byte[])message.Data);
                        break;
                    case InGameNetworkMessage.MessageType.BomberDead:
                        game.NetworkWriter.Write((byte)Game1.PacketType.BomberDead);
                        game.NetworkWriter.Write((byte)message.Data);
                        break;
                    // Other message types are not sent, so SendPacket is skipped for them.
                    default:
                        continue;
                }
                SendPacket();
            }
            // Cleared only after all messages are handled.
            msgList.Clear();
        }

        /// <summary>
        /// Replays what the other consoles sent: remote bombs and meteors are matched by ID.
        /// </summary>
        private void ReceivePackets()
        {
            foreach (LocalNetworkGamer localGamer in game.Session.LocalGamers)
            {
                while (localGamer.IsDataAvailable)
                {
                    NetworkGamer sender;
                    // All packets share game.NetworkReader, so each one must be read fully in its
                    // case below.
                    localGamer.ReceiveData(game.NetworkReader, out sender);
                    // packets among the gamers of this console are already applied
                    if (sender == null || sender.IsLocal)
                        continue;
                    PacketReader reader = game.NetworkReader;
                    Game1.PacketType type = (Game1.PacketType)reader.ReadByte();
                    // before play only the floor counts: the rest is left from the last round
                    if (state == RoundState.Starting && type != Game1.PacketType.StageFloorInit)
                        continue;
                    switch (type)
                    {
                        case Game1.PacketType.StageFloorInit:
                            for (int x = 0; x < (int)Stage.FloorSize.Width; x++)
                                for (int y = 0; y < (int)Stage.FloorSize.Height; y++)
                                    stage.floor[x, y] = reader.ReadByte();
                            bFloorReady = true;
                            break;
                        case Game1.PacketType.BomberData:
                            int index = reader.ReadByte();
                            // Kept until this bomber's next update in UpdatePlay.
                            remoteInput[index] = reader.ReadUInt32();
                            break;
                        case Game1.PacketType.BomberDataPosition:
                            index = reader.ReadByte();
                            game.Bombers[index].Position = reader.ReadVector2();
                            break;
                        case Game1.PacketType.FireBomb:
                            Bomber owner = game.Bombers[reader.ReadByte()];
                            Vector2 position = reader.ReadVector2();
                            bool bLeft = reader.ReadBoolean();
                            bool bDown = reader.ReadBoolean();
                            // The bomb takes the sender's ID, so a later explode packet can find
                            // and remove it.
                            Bomb bomb = new Bomb(owner, bLeft, bDown, stage, reader.ReadUInt32());
                            bomb.Position = position;
                            remoteBombs.Add(bomb);
                            break;
                        case Game1.PacketType.BombExplode:
                        case Game1.PacketType.MeteorExplode:
                            int coordCollide = reader.ReadInt32();
                            position = reader.ReadVector2();
                            uint id = reader.ReadUInt32();
                            // The ID is searched in both lists, since bombs and meteors share one
                            // explosion packet.
                            remoteBombs.RemoveAll(remote => remote.ID == id);
                            meteors.RemoveAll(remote => remote.ID == id);
                            // The blast row is the reported top plus half the height of the object
                            // that exploded: half a bomber frame for bombs and half a meteor for
                            // meteors.
                            int half = (type == Game1.PacketType.BombExplode ? Bomber.FrameSize.Height : (int)Meteor.MeteorSize.Height) / 2;
                            int y0 = (int)(position.Y + half);
                            // Pixel values are turned into floor cells by dividing by 45; a
                            // collide coordinate of 100 gives column 2.
                            stage.ExplodeFloor(coordCollide / 45, y0 / 45);
                            explosions.Add(new Explosion(coordCollide, y0, stage.ExplosionRange, game.Sprites[(int)Game1.SpritesIndex.Explosion]));
                            break;
                        case Game1.PacketType.FireMeteor:
                            position = reader.ReadVector2();
                            meteors.Add(new Meteor(position, game.Sprites[(int)Game1.SpritesIndex.Meteor], reader.ReadUInt32()));
                            break;
                        case Game1.PacketType.FloorRemove:
                            // Argument order is left to right, so the first byte is x and the
                            // second y.
                            stage.floor[reader.ReadByte(), reader.ReadByte()] = 0;
                            break;
                        case Game1.PacketType.BomberDead:
                            game.Bombers[reader.ReadByte()].bAlive = false;
                            break;
                        case Game1.PacketType.PlayerWins:
                            // EndRound ignores repeats, so a late or duplicate packet cannot count
                            // a win twice.
                            EndRound(reader.ReadSByte());
                            break;
                        case Game1.PacketType.PlayerReady:
                            index = reader.ReadByte();
                            // True records a pause request; false means the sender's player
                            // pressed B, and play resumes here as well.
                            if (reader.ReadBoolean())
                                SetRequest(index, Game1.PacketType.PlayerReady, true);
                            else if (state == RoundState.Paused)
                                Resume();
                            break;
                        case Game1.PacketType.RequestDraw:
                        case Game1.PacketType.RequestQuit:
                            index = reader.ReadByte();
                            SetRequest(index, type, reader.ReadBoolean());
                            break;
                        case Game1.PacketType.Undraw:
                            index = reader.ReadByte();
                            // A withdrawal carries the kind of request being taken back.
                            SetRequest(index, (Game1.PacketType)reader.ReadByte(), false);
                            break;
                        case Game1.PacketType.DrawGame:
                            EndGame(RoundState.DrawGame);
                            break;
                        case Game1.PacketType.QuitGame:
                            EndGame(RoundState.QuitGame);
                            break;
                    }
                }
            }
        }

        #endregion

        #region Requests

        /// <summary>
        /// Start asks for a pause, Back+A for a draw and Back+B to quit; asking again takes it back.
        /// </summary>
        private void CheckRequests(int index)
        {
            Bomber bomber = game.Bombers[index];
            // Keeps only the bits set now but not in the last frame; with current 0110 and last
            // 0100, pressed is 0010.
            uint pressed = bomber.CurrentInputState & ~bomber.LastInputState;
            // Only one request is handled per frame, and Pause wins over Draw and Draw over Quit.
            if ((pressed & (uint)Input.InputState.Pause) != 0)
                ToggleRequest(index, Game1.PacketType.PlayerReady, !bomber.bRequestPause);
            else if ((pressed & (uint)Input.InputState.Draw) != 0)
                ToggleRequest(index, Game1.PacketType.RequestDraw, !bomber.bRequestDraw);
            else if ((pressed & (uint)Input.InputState.Quit) != 0)
                ToggleRequest(index, Game1.PacketType.RequestQuit, !bomber.bRequestQuit);
        }

        private void ToggleRequest(int index, Game1.PacketType request, bool bAsk)
        {
            // Asking sends the request with a true flag; taking back sends an Undraw packet that
            // names the request, and either way the change is then applied locally.
            if (bAsk)
                SendRequest(request, index, true);
            else if (game.Session != null)
            {
                game.NetworkWriter.Write((byte)Game1.PacketType.Undraw);
                game.NetworkWriter.Write((byte)index);
                game.NetworkWriter.Write((byte)request);
                SendPacket();
            }
            SetRequest(index, request, bAsk);
        }

        /// <summary>
        /// Sets or takes back a bomber's request, shows who asked, and acts once every playing
        /// bomber's player has asked the same.
        /// </summary>
        private void SetRequest(int index, Game1.PacketType request, bool bAsk)
        {
            // Called for both local and remote bombers, so every console keeps the same request
            // flags.
            Bomber bomber = game.Bombers[index];
            Game1.LayoutsIndex layout;
            switch (request)
            {
                case Game1.PacketType.PlayerReady:
                    bomber.bRequestPause = bAsk;
                    layout = Game1.LayoutsIndex.RequestPause;
                    break;
                case Game1.PacketType.RequestDraw:
                    bomber.bRequestDraw = bAsk;
                    layout = Game1.LayoutsIndex.RequestDraw;
                    break;
                // Every other request type, RequestQuit included, lands in the quit flag.
                default:
                    bomber.bRequestQuit = bAsk;
                    layout = Game1.LayoutsIndex.RequestQuit;
                    break;
            }
            // A withdrawal shows the Undraw poster, and game.bUndraw stays raised until that
            // poster finishes.
            if (!bAsk)
            {
                game.bUndraw = true;
                layout = Game1.LayoutsIndex.Undraw;
            }
            // winnerName holds the requester's name here, shown under the request poster.
            winnerName = bomber.PlayerName;
            // Clearing the queue makes the newest request poster show at once.
            posters.Clear();
            ShowPoster(layout, null);

            // Only a new request made during play can pause or end the game.
            if (!bAsk || state != RoundState.Playing)
                return;
            // Each console pauses on its own once all flags are set; no packet is needed.
            if (AllAsked(playing => playing.bRequestPause))
            {
                state = RoundState.Paused;
                posters.Clear();
                winnerName = null;
            }
            else if (AllAsked(playing => playing.bRequestDraw) && IsHost)
            {
                SendRequest(Game1.PacketType.DrawGame, index, true);
                EndGame(RoundState.DrawGame);
            }
            else if (AllAsked(playing => playing.bRequestQuit) && IsHost)
            {
                SendRequest(Game1.PacketType.QuitGame, index, true);
                EndGame(RoundState.QuitGame);
            }
        }

        private bool AllAsked(Predicate<Bomber> request)
        {
            // Bombers that do not play count as having agreed.
            return Array.TrueForAll(game.Bombers, bomber => !bomber.MustPlay || request(bomber));
        }

        private void SendRequest(Game1.PacketType request, int index, bool bAsk)
        {
            if (game.Session == null)
                return;
            game.NetworkWriter.Write((byte)request);
            game.NetworkWriter.Write((byte)index);
            game.NetworkWriter.Write(bAsk);
            SendPacket();
        }

        private void Resume()
        {
            // All pause flags are cleared, so the next pause needs every player to ask again.
            foreach (Bomber bomber in game.Bombers)
                bomber.bRequestPause = false;
            state = RoundState.Playing;
        }

        private void EndGame(RoundState end)
        {
            state = end;
            posters.Clear();
            winnerName = null;
            // The poster is shown without a sound cue and without a name under it.
            ShowPoster(end == RoundState.DrawGame ? Game1.LayoutsIndex.Draw : Game1.LayoutsIndex.Quit, null);
        }

        #endregion

        #region Rounds

        /// <summary>
        /// The survivor wins the round; -1 is a draw.
        /// </summary>
        private void EndRound(int survivor)
        {
            // The host can reach this from UpdatePlay, and a client from a PlayerWins packet; the
            // guard counts each round once.
            if (state == RoundState.RoundOver)
                return;
            state = RoundState.RoundOver;
            posters.Clear();
            if (survivor >= 0)
            {
                // Every console adds the win itself, so scores stay the same without sending them.
                game.Bombers[survivor].Victorias++;
                winnerName = game.Bombers[survivor].PlayerName;
                ShowPoster(Game1.LayoutsIndex.Wins, "wins");
            }
            else
            {
                winnerName = null;
                ShowPoster(Game1.LayoutsIndex.Draw, "draw");
            }
        }

        /// <summary>
        /// After the last stage of the range the bomber with most round wins takes the match;
        /// while the lead is shared play goes on round the range.
        /// </summary>
        private void NextRound()
        {
            // Overtime stays set for the rest of the match, because it is static and is cleared
            // only in Initialize.
            if (stage.Number == game.playStageRange[1])
                bOvertime = true;

            List<int> ranking = new List<int> { 0, 1, 2 };
            // Orders bombers by wins descending, with ties by index; wins of 2, 3, 3 give 1, 2, 0,
            // a shared lead, so play goes on.
            ranking.Sort((a, b) => game.Bombers[b].Victorias != game.Bombers[a].Victorias ? game.Bombers[b].Victorias - game.Bombers[a].Victorias : a - b);
            Bomber first = game.Bombers[ranking[0]];
            if (bOvertime && first.Victorias > game.Bombers[ranking[1]].Victorias)
            {
                int[] result = ranking.ToArray();
                // -1 as second when the other two are level
                if (game.Bombers[ranking[1]].Victorias == game.Bombers[ranking[2]].Victorias)
                    result[1] = -1;
                PostMessage(new Message(Message.MessageType.PlayerVictory, result));
            }
            else
            {
                // The next stage is whatever game.NextStage returns for this stage number.
                PostMessage(new Message(Message.MessageType.PlayStage, game.NextStage(stage.Number)));
            }
        }

        #endregion

        #region Helpers

        private void ShowPoster(Game1.LayoutsIndex layout, string cue)
        {
            // Centred on the game screen; a null cue plays no sound.
            posters.Add(new FaddingPoster(new Vector2((int)Game1.GameScreenSize.Width >> 1, (int)Game1.GameScreenSize.Height >> 1),
                3.0f, 1.0f, 0, 255, 0, 15, 45, game.SpriteLayouts[(int)layout], cue == null ? null : game.Sound.GetCue(cue)));
        }

        private void SendPacket()
        {
            // Always sends as the first local gamer and assumes a session; every caller checks for
            // one first.
            game.Session.LocalGamers[0].SendData(game.NetworkWriter, SendDataOptions.Reliable);
        }

        private void PostMessage(Message message)
        {
            // The check and the add both happen while the mutex is held, so no other holder can
            // change the list between them.
            Game1.mutexMessages.WaitOne();
            // asked once, however many frames it waits
            if (!game.MessageList.Exists(queued => queued.Type == message.Type))
                game.MessageList.Add(message);
            Game1.mutexMessages.ReleaseMutex();
        }

        #endregion

        public override void Draw(GameTime gameTime)
        {
            // el campo de juego
            game.Graphics.GraphicsDevice.SetRenderTarget(0, game.gameScreenBuffer);
            // Saved so the back buffer's depth buffer can be restored before drawing to the
            // screen.
            DepthStencilBuffer depth = game.Graphics.GraphicsDevice.DepthStencilBuffer;
            game.Graphics.GraphicsDevice.DepthStencilBuffer = game.gameDepthStencilBuffer;
            game.GraphicsDevice.Clear(Color.Black);
            game.SpriteBatch.Begin();

            game.SpriteBatch.Draw(background, Vector2.Zero, Color.White);
            // The stage's colour is converted from non-premultiplied form for SpriteBatch.
            Color floorColor = Color.FromNonPremultiplied(stage.FloorColor.ToVector4());
            for (int x = 0; x < (int)Stage.FloorSize.Width; x++)
            {
                for (int y = 0; y < (int)Stage.FloorSize.Height; y++)
                {
                    // A cell value of 0 is a hole and is not drawn.
                    if (stage.floor[x, y] != 0)
                        game.SpriteBatch.Draw(floorTile, new Vector2(x * (int)Stage.FloorTileSize.Width, y * (int)Stage.FloorTileSize.Height), floorColor);
                }
            }
            foreach (Bomber bomber in game.Bombers)
            {
                if (!bomber.MustPlay)
                    continue;
                if (bomber.bAlive)
                    bomber.Draw(game.SpriteBatch);
                // Bombs are drawn even when their bomber is dead.
                foreach (Bomb bomb in bomber.bombs)
                    bomb.Draw(game.SpriteBatch);
            }
            foreach (Bomb bomb in remoteBombs)
                bomb.Draw(game.SpriteBatch);
            foreach (Meteor meteor in meteors)
                meteor.Draw(game.SpriteBatch);
            foreach (Explosion explosion in explosions)
                explosion.Draw(game.SpriteBatch);

            if (state == RoundState.Paused)
            {
                Texture2D pause = game.SpriteLayouts[(int)Game1.LayoutsIndex.Pause];
                Texture2D buttonB = game.SpriteLayouts[(int)Game1.LayoutsIndex.ButtonB];
                // The pause sign is centred on the field, with the B button drawn just below it.
                game.SpriteBatch.Draw(pause, new Vector2((background.Width - pause.Width) >> 1, (background.Height - pause.Height) >> 1), Color.White);
                game.SpriteBatch.Draw(buttonB, new Vector2((background.Width - buttonB.Width) >> 1, (background.Height + pause.Height) >> 1), Color.White);
            }
            if (posters.Count > 0)
            {
                // Only the front poster is drawn, matching Update.
                posters[0].Draw(game.SpriteBatch);
                if (winnerName != null)
                {
                    Vector2 size = game.GameFont.MeasureString(winnerName);
                    // The name is centred under the poster.
                    Auxfunc.DrawFontOutlined(game.SpriteBatch, game.GameFont, winnerName,
                        new Vector2((background.Width - size.X) / 2, (background.Height + posters[0].Sprite.Height) / 2),
                        Color.White, Color.Black, 2, Vector2.One);
                }
            }
            game.SpriteBatch.End();

            // los paneles de los jugadores
            game.Graphics.GraphicsDevice.SetRenderTarget(0, game.layoutScreenBuffer);
            game.GraphicsDevice.Clear(Color.Black);
            game.SpriteBatch.Begin();
            // The panel area is split into three equal bands, one for each bomber.
            int panelHeight = (int)Game1.LayoutScreenSize.Height / 3;
            for (int i = 0; i < 3; i++)
            {
                Bomber bomber = game.Bombers[i];
                Vector2 panel = new Vector2(0, i * panelHeight);
                // Assumes three consecutive layouts, starting at PlayerBlueLayout, one per bomber.
                game.SpriteBatch.Draw(game.SpriteLayouts[(int)Game1.LayoutsIndex.PlayerBlueLayout + i], panel, Color.White);
                // The name is scaled to fit the panel width less 80 pixels.
                Auxfunc.DrawFontOutlined(game.SpriteBatch, game.GameFont, bomber.PlayerName, panel + new Vector2(40, 60),
                    Color.White, Color.Black, 2, Auxfunc.FontScale(game.GameFont, bomber.PlayerName, (int)Game1.LayoutScreenSize.Width - 80));
                Auxfunc.DrawFontOutlined(game.SpriteBatch, game.GameFont, bomber.Victorias.ToString(), panel + new Vector2(40, 180),
                    Color.Yellow, Color.Black, 2, Vector2.One);
            }
            game.SpriteBatch.End();

            // los dos buffers sobre la imagen de salida
            bool bSDTV = game.GraphicsDevice.DisplayMode.Height == 480 && game.IsWidescreen;
            // A widescreen mode 480 lines high is first composed in bufferSDTV, then stretched to
            // the screen below.
            game.Graphics.GraphicsDevice.SetRenderTarget(0, bSDTV ? game.bufferSDTV : null);
            // The depth buffer is put back only when the target is the back buffer.
            if (!bSDTV)
                game.Graphics.GraphicsDevice.DepthStencilBuffer = depth;
            game.GraphicsDevice.Clear(Color.Black);
            game.SpriteBatch.Begin();
            // The game area is inset by its offset on each side; a width of 1280 with an offset of
            // 40 gives 1200.
            Rectangle destRect = new Rectangle(game.GameBufferLocation.X + game.GameBufferLocationOffset[0],
                game.GameBufferLocation.Y + game.GameBufferLocationOffset[1],
                game.GameBufferLocation.Width - (game.GameBufferLocationOffset[0] << 1),
                game.GameBufferLocation.Height - (game.GameBufferLocationOffset[1] << 1));
            // The panel width keeps its ratio to the game width after the same scaling.
            int layoutWidth = destRect.Width * (int)Game1.LayoutScreenSize.Width / (int)Game1.GameScreenSize.Width;
            game.SpriteBatch.Draw(game.gameScreenBuffer.GetTexture(), destRect, Color.White);
            // The panels are drawn directly to the left of the game area, at the same height.
            game.SpriteBatch.Draw(game.layoutScreenBuffer.GetTexture(), new Rectangle(destRect.X - layoutWidth, destRect.Y, layoutWidth, destRect.Height), Color.White);
            game.SpriteBatch.End();

            if (bSDTV)
            {
                game.Graphics.GraphicsDevice.SetRenderTarget(0, null);
                // The saved depth buffer is restored before the final stretch to the viewport.
                game.Graphics.GraphicsDevice.DepthStencilBuffer = depth;
                game.SpriteBatch.Begin();
                game.SpriteBatch.Draw(game.bufferSDTV.GetTexture(),
                    new Rectangle(0, 0, game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height), Color.White);
                game.SpriteBatch.End();
            }

            base.Draw(gameTime);
        }
    }
}
