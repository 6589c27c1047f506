// Stand-in for Microsoft.Xna.Framework.Net (XNA 3.1), which MonoGame lacks. Xbox Live is a game's
// server and is not rebuilt: sessions live in one registry for the process, and each
// NetworkSession object is one console's view of a shared session. In one process, a second
// console is played by a test.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        Local,
        SystemLink,
        PlayerMatch,
        Ranked
    }

    public enum NetworkSessionState
    {
        Lobby,
        Playing,
        Ended
    }

    public enum NetworkSessionEndReason
    {
        HostEndedSession,
        Disconnected
    }

    [Flags]
    public enum SendDataOptions
    {
        None = 0,
        Reliable = 1,
        InOrder = 2,
        ReliableInOrder = 3
    }

    /// <summary>
    /// Eight nullable integers that describe a session, matched by the searches.
    /// </summary>
    public class NetworkSessionProperties : IEnumerable<int?>
    {
        private readonly int?[] values = new int?[8];

        public int? this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }

        public int Count { get { return values.Length; } }

        public IEnumerator<int?> GetEnumerator()
        {
            return ((IEnumerable<int?>)values).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Sessions in this process answer at once.
    /// </summary>
    public class QualityOfService
    {
        /// <summary>
        /// IsAvailable here is always true and AverageRoundtripTime below is always zero. In XNA
        /// these come from probing the host, and IsAvailable stays false until that probe has
        /// answered.
        /// </summary>
        public bool IsAvailable { get { return true; } }

        public TimeSpan AverageRoundtripTime { get { return TimeSpan.Zero; } }
    }

    public class AvailableNetworkSession
    {
        internal AvailableNetworkSession(SharedSession session, List<SignedInGamer> localGamers)
        {
            Session = session;
            LocalGamers = localGamers;
            QualityOfService = new QualityOfService();
        }

        internal SharedSession Session { get; private set; }

        internal List<SignedInGamer> LocalGamers { get; private set; }

        public QualityOfService QualityOfService { get; private set; }
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions)
            : base(sessions)
        {
        }

        /// <summary>
        /// The search holds nothing in-process, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class NetworkSessionJoinException : Exception
    {
        public NetworkSessionJoinException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// A gamer of a session as one console sees it.
    /// </summary>
    public class NetworkGamer : Gamer
    {
        internal NetworkGamer(SessionMember member, bool isLocal)
        {
            Member = member;
            Gamertag = member.SignedInGamer.Gamertag;
            IsLocal = isLocal;
        }

        internal SessionMember Member { get; private set; }

        public bool IsLocal { get; private set; }

        public bool IsReady { get { return Member.IsReady; } }
    }

    /// <summary>
    /// A gamer of a session that plays on this console.
    /// </summary>
    public class LocalNetworkGamer : NetworkGamer
    {
        private readonly NetworkSession session;

        internal LocalNetworkGamer(NetworkSession session, SessionMember member)
            : base(member, true)
        {
            this.session = session;
        }

        public new bool IsReady
        {
            get { return Member.IsReady; }
            set { Member.IsReady = value; }
        }

        public SignedInGamer SignedInGamer { get { return Member.SignedInGamer; } }

        public bool IsDataAvailable { get { return Member.Inbox.Count > 0; } }

        /// <summary>
        /// Sends the packet to every other gamer of the session and empties the writer.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            // The options argument is ignored in this stub. Every packet reaches each other
            // member's inbox whole and in the order it was sent, whatever flags are given. In XNA,
            // packets sent without Reliable may be lost, and packets sent without InOrder may
            // arrive out of order. The overload below behaves the same way for its one recipient.
            byte[] packet = data.TakeData();
            foreach (SessionMember member in session.Shared.Members)
            {
                if (member != Member)
                    member.Inbox.Enqueue(new Packet(packet, Member));
            }
        }

        /// <summary>
        /// Sends the packet to one gamer and empties the writer.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            recipient.Member.Inbox.Enqueue(new Packet(data.TakeData(), Member));
        }

        /// <summary>
        /// Takes the oldest packet into the reader; sender is null when that gamer has left.
        /// </summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            Packet packet = Member.Inbox.Dequeue();
            data.Load(packet.Data);
            sender = session.Find(packet.Sender);
            return packet.Data.Length;
        }
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        public void Write(Vector2 value)
        {
            Write(value.X);
            Write(value.Y);
        }

        internal byte[] TakeData()
        {
            Flush();
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        public Vector2 ReadVector2()
        {
            float x = ReadSingle();
            return new Vector2(x, ReadSingle());
        }

        internal void Load(byte[] data)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        public GamerLeftEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        public NetworkSessionEndedEventArgs(NetworkSessionEndReason endReason)
        {
            EndReason = endReason;
        }

        public NetworkSessionEndReason EndReason { get; private set; }
    }

    public class InviteAcceptedEventArgs : EventArgs
    {
        public InviteAcceptedEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    internal class Packet
    {
        public Packet(byte[] data, SessionMember sender)
        {
            Data = data;
            Sender = sender;
        }

        public byte[] Data { get; private set; }

        public SessionMember Sender { get; private set; }
    }

    /// <summary>
    /// One gamer of a shared session, with its inbox.
    /// </summary>
    internal class SessionMember
    {
        public SessionMember(SignedInGamer signedInGamer)
        {
            SignedInGamer = signedInGamer;
            Inbox = new Queue<Packet>();
        }

        public SignedInGamer SignedInGamer { get; private set; }

        public bool IsReady { get; set; }

        public Queue<Packet> Inbox { get; private set; }
    }

    /// <summary>
    /// A session as the registry holds it, shared by the views of every console in it.
    /// </summary>
    internal class SharedSession
    {
        public static readonly List<SharedSession> Registry = new List<SharedSession>();

        public SharedSession(NetworkSessionType type, int maxGamers, int privateGamerSlots, NetworkSessionProperties properties)
        {
            Type = type;
            MaxGamers = maxGamers;
            PrivateGamerSlots = privateGamerSlots;
            Properties = properties ?? new NetworkSessionProperties();
            Members = new List<SessionMember>();
            Views = new List<NetworkSession>();
            State = NetworkSessionState.Lobby;
        }

        public NetworkSessionType Type { get; private set; }

        public int MaxGamers { get; private set; }

        public int PrivateGamerSlots { get; private set; }

        public NetworkSessionProperties Properties { get; private set; }

        public List<SessionMember> Members { get; private set; }

        public List<NetworkSession> Views { get; private set; }

        public NetworkSessionState State { get; set; }

        /// <summary>
        /// Still in the lobby, with a free public slot, and equal to every property searched for.
        /// </summary>
        public bool Matches(NetworkSessionType type, NetworkSessionProperties searchProperties)
        {
            if (Type != type || State != NetworkSessionState.Lobby || Members.Count >= MaxGamers - PrivateGamerSlots)
                return false;
            for (int i = 0; searchProperties != null && i < searchProperties.Count; i++)
            {
                if (searchProperties[i].HasValue && searchProperties[i] != Properties[i])
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// One console's view of a shared session: its own gamers are the local ones, and its events
    /// are raised from its Update.
    /// </summary>
    public class NetworkSession : IDisposable
    {
        private static SharedSession invitedSession;

        private readonly List<NetworkGamer> allGamers = new List<NetworkGamer>();
        private readonly List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();
        private readonly Queue<Action> events = new Queue<Action>();

        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;

        public event EventHandler<GamerLeftEventArgs> GamerLeft;

        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        private NetworkSession(SharedSession shared, IEnumerable<SignedInGamer> gamers)
        {
            Shared = shared;
            IsHost = shared.Views.Count == 0;
            foreach (NetworkSession view in shared.Views)
            {
                foreach (NetworkGamer gamer in view.localGamers)
                    AddGamer(new NetworkGamer(gamer.Member, false));
            }
            shared.Views.Add(this);
            foreach (SignedInGamer signedInGamer in gamers)
            {
                SessionMember member = new SessionMember(signedInGamer);
                shared.Members.Add(member);
                foreach (NetworkSession view in shared.Views)
                {
                    if (view == this)
                        localGamers.Add((LocalNetworkGamer)AddGamer(new LocalNetworkGamer(this, member)));
                    else
                        view.AddGamer(new NetworkGamer(member, false));
                }
            }
        }

        internal SharedSession Shared { get; private set; }

        public bool IsHost { get; private set; }

        public ReadOnlyCollection<NetworkGamer> AllGamers { get { return allGamers.AsReadOnly(); } }

        public ReadOnlyCollection<LocalNetworkGamer> LocalGamers { get { return localGamers.AsReadOnly(); } }

        public NetworkSessionState SessionState { get { return Shared.State; } }

        public bool IsEveryoneReady
        {
            get { return Shared.Members.TrueForAll(member => member.IsReady); }
        }

        public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            SharedSession shared = new SharedSession(sessionType, maxGamers, privateGamerSlots, sessionProperties);
            SharedSession.Registry.Add(shared);
            return new NetworkSession(shared, localGamers);
        }

        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
        {
            // The callback and asyncState are ignored in this stub. The session is created before
            // this returns, and the callback is never invoked. In XNA the callback runs once the
            // create completes. Callers must therefore call EndCreate themselves rather than wait
            // for a callback.
            return Task.FromResult(Create(sessionType, localGamers, maxGamers, privateGamerSlots, sessionProperties));
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return ((Task<NetworkSession>)result).Result;
        }

        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties)
        {
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            foreach (SharedSession shared in SharedSession.Registry)
            {
                if (shared.Matches(sessionType, searchProperties))
                    found.Add(new AvailableNetworkSession(shared, new List<SignedInGamer>(localGamers)));
            }
            return new AvailableNetworkSessionCollection(found);
        }

        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            // As with BeginCreate, the callback and asyncState are ignored. The search has already
            // finished when the task is returned, and the callback is never invoked, unlike in
            // XNA.
            return Task.FromResult(Find(sessionType, localGamers, searchProperties));
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return ((Task<AvailableNetworkSessionCollection>)result).Result;
        }

        /// <summary>
        /// Adds the gamers that searched to the session, while it has room.
        /// </summary>
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            return Join(availableSession.Session, availableSession.LocalGamers);
        }

        /// <summary>
        /// Joins the session of the last invite accepted.
        /// </summary>
        public static NetworkSession JoinInvited(IEnumerable<SignedInGamer> localGamers)
        {
            if (invitedSession == null)
                throw new NetworkSessionJoinException("No invite was accepted.");
            return Join(invitedSession, localGamers);
        }

        private static NetworkSession Join(SharedSession shared, IEnumerable<SignedInGamer> localGamers)
        {
            List<SignedInGamer> gamers = new List<SignedInGamer>(localGamers);
            if (!SharedSession.Registry.Contains(shared) || shared.Members.Count + gamers.Count > shared.MaxGamers)
                throw new NetworkSessionJoinException("The session is full or has ended.");
            return new NetworkSession(shared, gamers);
        }

        /// <summary>
        /// The invitee accepts an invite to this session, as the guide would report it.
        /// </summary>
        public void AcceptInvite(SignedInGamer invitee)
        {
            invitedSession = Shared;
            if (InviteAccepted != null)
                InviteAccepted(null, new InviteAcceptedEventArgs(invitee));
        }

        public void StartGame()
        {
            if (IsHost && Shared.State == NetworkSessionState.Lobby)
                Shared.State = NetworkSessionState.Playing;
        }

        public void EndGame()
        {
            if (IsHost && Shared.State == NetworkSessionState.Playing)
                Shared.State = NetworkSessionState.Lobby;
        }

        /// <summary>
        /// Raises the events that reached this view since the last call.
        /// </summary>
        public void Update()
        {
            while (events.Count > 0)
                events.Dequeue()();
        }

        /// <summary>
        /// Leaves the session: the other views lose this console's gamers, and the session ends
        /// for all of them when the host leaves.
        /// </summary>
        public void Dispose()
        {
            if (!Shared.Views.Contains(this))
                return;
            events.Clear();
            Shared.Views.Remove(this);
            foreach (LocalNetworkGamer gamer in localGamers)
            {
                Shared.Members.Remove(gamer.Member);
                foreach (NetworkSession view in Shared.Views)
                    view.RemoveGamer(gamer.Member);
            }
            if (IsHost || Shared.Views.Count == 0)
            {
                Shared.State = NetworkSessionState.Ended;
                SharedSession.Registry.Remove(Shared);
                foreach (NetworkSession view in Shared.Views)
                {
                    view.events.Enqueue(() =>
                    {
                        if (view.SessionEnded != null)
                            view.SessionEnded(view, new NetworkSessionEndedEventArgs(NetworkSessionEndReason.HostEndedSession));
                    });
                }
            }
        }

        internal NetworkGamer Find(SessionMember member)
        {
            return allGamers.Find(gamer => gamer.Member == member);
        }

        private NetworkGamer AddGamer(NetworkGamer gamer)
        {
            allGamers.Add(gamer);
            events.Enqueue(() =>
            {
                if (GamerJoined != null && allGamers.Contains(gamer))
                    GamerJoined(this, new GamerJoinedEventArgs(gamer));
            });
            return gamer;
        }

        private void RemoveGamer(SessionMember member)
        {
            NetworkGamer gamer = Find(member);
            allGamers.Remove(gamer);
            events.Enqueue(() =>
            {
                if (GamerLeft != null)
                    GamerLeft(this, new GamerLeftEventArgs(gamer));
            });
        }
    }
}
