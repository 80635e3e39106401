// Stand-in for XNA's Microsoft.Xna.Framework.Net (Xbox LIVE sessions), which MonoGame lacks.
// Every session lives in this process: each NetworkSession object is one console's view of a
// shared session, with its own NetworkGamer objects, and packets pass between the views.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        PlayerMatch
    }

    public enum SendDataOptions
    {
        None,
        InOrder
    }

    public enum NetworkSessionJoinError
    {
        SessionNotFound,
        SessionFull
    }

    public class NetworkSessionJoinException : Exception
    {
        public NetworkSessionJoinError JoinError { get; private set; }

        public NetworkSessionJoinException(NetworkSessionJoinError joinError)
            : base(joinError.ToString())
        {
            JoinError = joinError;
        }
    }

    public class NetworkSessionProperties
    {
        int?[] values = new int?[8];

        public int? this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }

        internal bool Matches(NetworkSessionProperties search)
        {
            if (search == null) return true;
            for (int i = 0; i < values.Length; i++)
                if (search.values[i] != null && search.values[i] != values[i]) return false;
            return true;
        }
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream())
        {
        }

        internal byte[] Take()
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream())
        {
        }

        internal void Load(byte[] data)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }

    public class NetworkGamer : Gamer
    {
        public byte Id { get; private set; }
        public NetworkSession Session { get; private set; }
        public bool IsDisposed { get; internal set; }
        /// <summary>
        /// Always false in this stub, whereas XNA reports whether the gamer is speaking over voice
        /// chat.
        /// </summary>
        public bool IsTalking { get { return false; } }

        internal NetworkGamer(NetworkSession session, byte id, string gamertag)
        {
            Session = session;
            Id = id;
            Gamertag = gamertag;
        }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        Queue<KeyValuePair<byte[], NetworkGamer>> inbox = new Queue<KeyValuePair<byte[], NetworkGamer>>();

        public SignedInGamer SignedInGamer { get; private set; }

        internal LocalNetworkGamer(NetworkSession session, byte id, SignedInGamer gamer)
            : base(session, id, gamer.Gamertag)
        {
            SignedInGamer = gamer;
        }

        public bool IsDataAvailable
        {
            get { lock (NetworkSession.Sync) return inbox.Count > 0; }
        }

        public void SendData(PacketWriter data, SendDataOptions options)
        {
            SendData(data, options, null);
        }

        /// <summary>
        /// Sends the writer's bytes to the recipient, or with none to every gamer in the
        /// session, this one included; the writer is then empty. A gamer who left can send no more.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            // The options argument is ignored here: every packet is queued and read in send order,
            // whereas XNA with SendDataOptions.None may lose or reorder packets.
            byte[] packet = data.Take();
            lock (NetworkSession.Sync)
            {
                if (IsDisposed) throw new ObjectDisposedException("LocalNetworkGamer");
                foreach (NetworkSession view in Session.Shared.Views)
                    foreach (NetworkGamer gamer in view.Gamers)
                        if (gamer is LocalNetworkGamer && (recipient == null || gamer.Id == recipient.Id))
                            ((LocalNetworkGamer)gamer).inbox.Enqueue(new KeyValuePair<byte[], NetworkGamer>(
                                packet, view.FindGamerById(Id)));
            }
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<byte[], NetworkGamer> packet;
            lock (NetworkSession.Sync) packet = inbox.Dequeue();
            data.Load(packet.Key);
            sender = packet.Value;
            return packet.Key.Length;
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public NetworkGamer Gamer { get; private set; }
        public GamerJoinedEventArgs(NetworkGamer gamer) { Gamer = gamer; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        public NetworkGamer Gamer { get; private set; }
        public GamerLeftEventArgs(NetworkGamer gamer) { Gamer = gamer; }
    }

    public class InviteAcceptedEventArgs : EventArgs
    {
    }

    public class QualityOfService
    {
        /// <summary>
        /// Fixed at zero in this stub, whereas XNA measures the connection to the session's host.
        /// </summary>
        public TimeSpan AverageRoundtripTime { get { return TimeSpan.Zero; } }
    }

    public class AvailableNetworkSession
    {
        internal SharedSession Shared;

        public string HostGamertag { get; private set; }
        public NetworkSessionProperties SessionProperties { get; private set; }
        public int CurrentGamerCount { get; private set; }
        public int OpenPublicGamerSlots { get; private set; }
        public QualityOfService QualityOfService { get; private set; }

        internal AvailableNetworkSession(SharedSession shared)
        {
            Shared = shared;
            HostGamertag = shared.Host.Gamers.Find(g => g is LocalNetworkGamer).Gamertag;
            SessionProperties = shared.Properties;
            CurrentGamerCount = shared.Count;
            OpenPublicGamerSlots = shared.MaxGamers - shared.Count;
            QualityOfService = new QualityOfService();
        }
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions) : base(sessions)
        {
        }
    }

    /// <summary>
    /// One session, as all of its consoles share it.
    /// </summary>
    class SharedSession
    {
        public NetworkSessionType Type;
        public int MaxGamers;
        public NetworkSessionProperties Properties;
        public NetworkSession Host;
        public List<NetworkSession> Views = new List<NetworkSession>();
        public byte NextId;

        public int Count
        {
            get
            {
                int count = 0;
                foreach (NetworkSession view in Views) count += view.Gamers.FindAll(g => g is LocalNetworkGamer).Count;
                return count;
            }
        }
    }

    public class NetworkSession : IDisposable
    {
        internal static readonly object Sync = new object();
        static List<SharedSession> Hosted = new List<SharedSession>();
        static SharedSession Invited;

        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        internal SharedSession Shared;
        internal List<NetworkGamer> Gamers = new List<NetworkGamer>();
        Queue<EventArgs> Events = new Queue<EventArgs>();

        /// <summary>
        /// Neither flag is read in this stub. When the host disposes, the session ends even with
        /// AllowHostMigration set, where XNA would pass hosting to another console.
        /// </summary>
        public bool AllowJoinInProgress;
        public bool AllowHostMigration;
        bool IsDisposed;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;

        public int MaxGamers { get { return Shared.MaxGamers; } }

        public ReadOnlyCollection<NetworkGamer> AllGamers
        {
            get { lock (Sync) return new List<NetworkGamer>(Gamers).AsReadOnly(); }
        }

        public ReadOnlyCollection<LocalNetworkGamer> LocalGamers
        {
            get { lock (Sync) return Gamers.FindAll(g => g is LocalNetworkGamer).ConvertAll(g => (LocalNetworkGamer)g).AsReadOnly(); }
        }

        /// <summary>
        /// A new view of the session, with up to maxLocalGamers signed-in gamers who are in no session.
        /// </summary>
        NetworkSession(SharedSession shared, int maxLocalGamers)
        {
            if (shared.Host != null && !Hosted.Contains(shared))
                throw new NetworkSessionJoinException(NetworkSessionJoinError.SessionNotFound);
            maxLocalGamers = Math.Min(maxLocalGamers, shared.MaxGamers - shared.Count);
            if (maxLocalGamers <= 0)
                throw new NetworkSessionJoinException(NetworkSessionJoinError.SessionFull);

            List<SignedInGamer> free = new List<SignedInGamer>();
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                if (free.Count < maxLocalGamers && FindView(gamer) == null) free.Add(gamer);
            if (free.Count == 0)
                throw new InvalidOperationException("No signed-in gamer is free to take part in a session.");

            Shared = shared;
            foreach (NetworkSession view in shared.Views)
                foreach (NetworkGamer gamer in view.Gamers)
                    if (gamer is LocalNetworkGamer) Add(new NetworkGamer(this, gamer.Id, gamer.Gamertag));
            shared.Views.Add(this);
            foreach (SignedInGamer gamer in free)
            {
                byte id = shared.NextId++;
                foreach (NetworkSession view in shared.Views)
                    view.Add(view == this ? new LocalNetworkGamer(this, id, gamer) : new NetworkGamer(view, id, gamer.Gamertag));
            }
        }

        void Add(NetworkGamer gamer)
        {
            Gamers.Add(gamer);
            Events.Enqueue(new GamerJoinedEventArgs(gamer));
        }

        static NetworkSession FindView(SignedInGamer signedIn)
        {
            foreach (SharedSession shared in Hosted)
                foreach (NetworkSession view in shared.Views)
                    foreach (NetworkGamer gamer in view.Gamers)
                        if (gamer is LocalNetworkGamer && ((LocalNetworkGamer)gamer).SignedInGamer == signedIn) return view;
            return null;
        }

        public NetworkGamer FindGamerById(byte gamerId)
        {
            lock (Sync) return Gamers.Find(g => g.Id == gamerId);
        }

        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers,
            int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            lock (Sync)
            {
                SharedSession shared = new SharedSession();
                shared.Type = sessionType;
                // privateGamerSlots is dropped, so all maxGamers slots stay open to Find and Join,
                // whereas XNA keeps that many slots for invited gamers.
                shared.MaxGamers = maxGamers;
                shared.Properties = sessionProperties ?? new NetworkSessionProperties();
                NetworkSession session = new NetworkSession(shared, maxLocalGamers);
                shared.Host = session;
                Hosted.Add(shared);
                return session;
            }
        }

        /// <summary>
        /// The hosted sessions of that type with open slots whose properties equal each one that the search sets.
        /// </summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, int maxLocalGamers,
            NetworkSessionProperties searchProperties)
        {
            lock (Sync)
            {
                List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
                foreach (SharedSession shared in Hosted)
                    if (shared.Type == sessionType && shared.Count < shared.MaxGamers && shared.Properties.Matches(searchProperties))
                        found.Add(new AvailableNetworkSession(shared));
                return new AvailableNetworkSessionCollection(found);
            }
        }

        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            lock (Sync) return new NetworkSession(availableSession.Shared, 4);
        }

        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers,
            int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
        {
            return Async.Begin(() => Create(sessionType, maxLocalGamers, maxGamers, privateGamerSlots, sessionProperties),
                callback, asyncState);
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return Async.End<NetworkSession>(result);
        }

        public static IAsyncResult BeginFind(NetworkSessionType sessionType, int maxLocalGamers,
            NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            return Async.Begin(() => Find(sessionType, maxLocalGamers, searchProperties), callback, asyncState);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return Async.End<AvailableNetworkSessionCollection>(result);
        }

        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            return Async.Begin(() => Join(availableSession), callback, asyncState);
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            return Async.End<NetworkSession>(result);
        }

        public static IAsyncResult BeginJoinInvited(int maxLocalGamers, AsyncCallback callback, object asyncState)
        {
            return Async.Begin(() => { lock (Sync) return new NetworkSession(Invited, maxLocalGamers); }, callback, asyncState);
        }

        public static NetworkSession EndJoinInvited(IAsyncResult result)
        {
            return Async.End<NetworkSession>(result);
        }

        /// <summary>
        /// Invites to the session of that player's gamer; a signed-in gamer who is in no session accepts at once.
        /// </summary>
        internal static void Invite(PlayerIndex player)
        {
            bool accepted = false;
            lock (Sync)
            {
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    NetworkSession view = FindView(gamer);
                    if (view == null) accepted = true;
                    else if (gamer.PlayerIndex == player) Invited = view.Shared;
                }
            }
            if (accepted && InviteAccepted != null) InviteAccepted(null, new InviteAcceptedEventArgs());
        }

        /// <summary>
        /// Raises GamerJoined and GamerLeft for what happened since the last Update.
        /// </summary>
        public void Update()
        {
            while (true)
            {
                EventArgs e;
                lock (Sync)
                {
                    if (Events.Count == 0) return;
                    e = Events.Dequeue();
                }
                if (e is GamerJoinedEventArgs)
                {
                    if (GamerJoined != null) GamerJoined(this, (GamerJoinedEventArgs)e);
                }
                else if (GamerLeft != null) GamerLeft(this, (GamerLeftEventArgs)e);
            }
        }

        /// <summary>
        /// Leaves the session; the host's leaving ends it.
        /// </summary>
        public void Dispose()
        {
            lock (Sync)
            {
                if (IsDisposed) return;
                IsDisposed = true;
                Shared.Views.Remove(this);
                foreach (NetworkGamer local in Gamers)
                {
                    local.IsDisposed = true;
                    if (!(local is LocalNetworkGamer)) continue;
                    foreach (NetworkSession view in Shared.Views)
                    {
                        NetworkGamer gamer = view.Gamers.Find(g => g.Id == local.Id);
                        gamer.IsDisposed = true;
                        view.Gamers.Remove(gamer);
                        view.Events.Enqueue(new GamerLeftEventArgs(gamer));
                    }
                }
                // After this, Find no longer lists the session, and joining it gives
                // SessionNotFound. Views still open get only GamerLeft for the host's gamers and,
                // unlike XNA, no SessionEnded event.
                if (Shared.Host == this) Hosted.Remove(Shared);
            }
        }
    }
}
