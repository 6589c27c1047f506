// Stand-in for Microsoft.Xna.Framework.GamerServices (XNA 3.1): the Xbox guide and sign-in service
// are not rebuilt. The guide's dialogs are shown on the console (standard output) and answered on
// standard input; their callbacks run on the game's thread, from GamerServicesComponent.Update.
// The game stays in trial mode: only a test may clear SimulateTrialMode.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert
    }

    public enum GamerPresenceMode
    {
        None,
        AtMenu,
        LocalVersus,
        OnlineVersus,
        WaitingInLobby
    }

    public enum GamerPrivilegeSetting
    {
        Blocked,
        FriendsOnly,
        Everyone
    }

    public class GamerPrivileges
    {
        public bool AllowOnlineSessions { get; internal set; }

        public GamerPrivilegeSetting AllowCommunication { get; internal set; }
    }

    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
    }

    /// <summary>
    /// A profile, signed in on this console or seen in a session.
    /// </summary>
    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        public static SignedInGamerCollection SignedInGamers { get { return signedInGamers; } }

        public string Gamertag { get; protected set; }

        public object Tag { get; set; }
    }

    /// <summary>
    /// A profile signed in on a pad. One made with the public constructor plays on another console.
    /// </summary>
    public class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedInEventArgs> SignedIn;

        public static event EventHandler<SignedOutEventArgs> SignedOut;

        public SignedInGamer(string gamertag, PlayerIndex playerIndex, bool isGuest, bool allowOnlineSessions)
        {
            Gamertag = gamertag;
            PlayerIndex = playerIndex;
            IsGuest = isGuest;
            Privileges = new GamerPrivileges();
            Privileges.AllowOnlineSessions = allowOnlineSessions;
            Privileges.AllowCommunication = allowOnlineSessions ? GamerPrivilegeSetting.Everyone : GamerPrivilegeSetting.Blocked;
            Presence = new GamerPresence();
        }

        public PlayerIndex PlayerIndex { get; private set; }

        public bool IsGuest { get; private set; }

        public GamerPrivileges Privileges { get; private set; }

        public GamerPresence Presence { get; private set; }

        public bool IsDisposed { get; private set; }

        internal static void RaiseSignedIn(SignedInGamer gamer)
        {
            SignedInGamers.Add(gamer);
            if (SignedIn != null)
                SignedIn(null, new SignedInEventArgs(gamer));
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    /// <summary>
    /// The profiles signed in on this console, by pad.
    /// </summary>
    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        private readonly List<SignedInGamer> gamers = new List<SignedInGamer>();

        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamers.Find(gamer => gamer.PlayerIndex == index); }
        }

        public int Count { get { return gamers.Count; } }

        internal void Add(SignedInGamer gamer)
        {
            gamers.RemoveAll(signed => signed.PlayerIndex == gamer.PlayerIndex);
            gamers.Add(gamer);
            gamers.Sort((a, b) => a.PlayerIndex.CompareTo(b.PlayerIndex));
        }

        public IEnumerator<SignedInGamer> GetEnumerator()
        {
            return gamers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Runs the guide's finished dialogs on the game's thread. The game keeps it as Components[0].
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            Guide.Update();
            base.Update(gameTime);
        }
    }

    /// <summary>
    /// The guide on the console: one dialog at a time, visible until its callback has run.
    /// </summary>
    public static class Guide
    {
        private static GuideResult pending;

        /// <summary>
        /// Trial mode is in force for every start; only a test's own call may clear this.
        /// </summary>
        public static bool SimulateTrialMode = true;

        public static bool IsTrialMode { get { return SimulateTrialMode; } }

        public static bool IsVisible { get { return pending != null; } }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            List<string> labels = new List<string>(buttons);
            return Show(callback, state, () =>
            {
                Console.WriteLine();
                Console.WriteLine("[" + icon + "] " + title + " (controller " + ((int)player + 1) + ")");
                Console.WriteLine(text);
                for (int i = 0; i < labels.Count; i++)
                    Console.WriteLine("  " + i + ": " + labels[i]);
                Console.Write("Choose a number (empty to cancel): ");
                string answer = Console.ReadLine();
                int choice;
                if (answer != null && int.TryParse(answer.Trim(), out choice) && choice >= 0 && choice < labels.Count)
                    return (int?)choice;
                return (int?)null;
            });
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)((GuideResult)result).Value;
        }

        /// <summary>
        /// The console has one storage device, so it is picked at once.
        /// </summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            return Show(callback, state, () => StorageDevice.Default);
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return (StorageDevice)((GuideResult)result).Value;
        }

        /// <summary>
        /// Asks on the console for a gamertag for each connected pad without a profile, up to
        /// paneCount, and signs in those typed.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            Show(result =>
            {
                foreach (SignedInGamer gamer in (List<SignedInGamer>)((GuideResult)result).Value)
                    SignedInGamer.RaiseSignedIn(gamer);
            }, null, () =>
            {
                List<SignedInGamer> gamers = new List<SignedInGamer>();
                for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four && gamers.Count < paneCount; index++)
                {
                    if (Gamer.SignedInGamers[index] != null || !GamePad.GetState(index).IsConnected)
                        continue;
                    Console.Write("Sign in: gamertag for controller " + ((int)index + 1) + " (empty to skip): ");
                    string gamertag = Console.ReadLine();
                    if (!String.IsNullOrWhiteSpace(gamertag))
                        gamers.Add(new SignedInGamer(gamertag.Trim(), index, false, true));
                }
                return gamers;
            });
        }

        /// <summary>
        /// Nothing is sold here: the game stays in trial mode.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace (controller " + ((int)player + 1) + "): this game cannot be bought here.");
        }

        public static void ShowFriends(PlayerIndex player)
        {
            Console.WriteLine("Friends of controller " + ((int)player + 1) + ": no friends are online.");
        }

        private static GuideResult Show(AsyncCallback callback, object state, Func<object> dialog)
        {
            if (pending != null)
                throw new InvalidOperationException("The guide is already visible.");
            pending = new GuideResult(callback, state, Task.Run(dialog));
            return pending;
        }

        /// <summary>
        /// Closes a finished dialog and hands it to its callback.
        /// </summary>
        internal static void Update()
        {
            GuideResult finished = pending;
            if (finished == null || !finished.IsCompleted)
                return;
            pending = null;
            if (finished.Callback != null)
                finished.Callback(finished);
        }

        private class GuideResult : IAsyncResult
        {
            private readonly Task<object> task;

            public GuideResult(AsyncCallback callback, object state, Task<object> task)
            {
                Callback = callback;
                AsyncState = state;
                this.task = task;
            }

            public AsyncCallback Callback { get; private set; }

            public object Value { get { return task.Result; } }

            public object AsyncState { get; private set; }

            public WaitHandle AsyncWaitHandle { get { return ((IAsyncResult)task).AsyncWaitHandle; } }

            public bool CompletedSynchronously { get { return false; } }

            public bool IsCompleted { get { return task.IsCompleted; } }
        }
    }
}
