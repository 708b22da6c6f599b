// Stand-in for the maker's Elretra sync library (ElretraUltrasyncLib): the connection manager,
// its connections and discovered devices. The real library finds and connects to this program on
// other devices; here the other device is this machine: discovery reports this machine, and a
// connection is a loopback link whose outgoing half (+id) and incoming half (-id) both live here.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace ElretraUltrasyncLib
{
    /// <summary>
    /// Connection manager: discovery (polled), connection ids, ConnectAsync and the ProgressReport event.
    /// </summary>
    public class ElretraCM
    {
        private readonly object gate = new object();
        private readonly Dictionary<int, ElretraConnection> connections = new Dictionary<int, ElretraConnection>();
        private bool discovering;
        private byte[] advertised = Array.Empty<byte>();
        private int lastId;

        internal ElretraCM()
        {
        }

        /// <summary>Raised for connect steps: ConnectComplete / ConnectFailed / Disconnected, for +id and -id.</summary>
        public event DElretraConnectionEvents_ProgressReportEventHandler ProgressReport;

        /// <summary>Enables a transport: plain TCP is always there; there is no Intel STC relay here, so that one throws.</summary>
        public void EnableConnectionType(ConnectionType t)
        {
            if (t == ConnectionType.IntelSTCConnectionType)
            {
                throw new NotSupportedException("No Intel STC relay is available on this machine.");
            }
        }

        /// <summary>Starts advertising this machine with the caller's user data (copied from the buffer).</summary>
        public void EnableDiscovery(ushort port, Capabilities caps, ref byte userData, int length)
        {
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length));
            }
            byte[] copy = MemoryMarshal.CreateReadOnlySpan(ref userData, length).ToArray();
            lock (gate)
            {
                advertised = copy;
                discovering = true;
            }
        }

        /// <summary>Devices found so far: this machine, once discovery is on.</summary>
        public uint GetNumberOfDiscoveredDevices()
        {
            lock (gate)
            {
                return discovering ? 1u : 0u;
            }
        }

        public DiscoveredDevice getDiscoveredDevice(uint index)
        {
            lock (gate)
            {
                if (!discovering || index != 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(index), "No discovered device has index " + index + ".");
                }
                return new DiscoveredDevice(Environment.MachineName, ConnectionType.UDPConnectionType, Capabilities.NoCapabilities, advertised);
            }
        }

        /// <summary>A device reached through a relay session (STC devices carry IsSTCUser).</summary>
        public DiscoveredDevice CreateDiscoveredDevice(ConnectionType t, string username, string sessionGuid)
        {
            Capabilities caps = t == ConnectionType.IntelSTCConnectionType ? Capabilities.IsSTCUser : Capabilities.NoCapabilities;
            return new DiscoveredDevice(username ?? "", t, caps, Array.Empty<byte>());
        }

        /// <summary>A new positive id for an outgoing connection.</summary>
        public int GetNextConnectionID()
        {
            return Interlocked.Increment(ref lastId);
        }

        /// <summary>
        /// Connects and returns at once. ProgressReport(id, ConnectComplete) and then (-id, ConnectComplete)
        /// for the incoming half follow on the caller's synchronisation context (on a worker when there is
        /// none); ConnectFailed for any other transport (STC: no relay; SSL: no SSL port).
        /// </summary>
        public void ConnectAsync(DiscoveredDevice dev, int id, ConnectionType t)
        {
            if (dev == null)
            {
                throw new ArgumentNullException(nameof(dev));
            }
            SynchronizationContext context = SynchronizationContext.Current;
            bool ok;
            lock (gate)
            {
                ok = id > 0 && !connections.ContainsKey(id) && !connections.ContainsKey(-id) && t == ConnectionType.TCPConnectionType;
                if (ok)
                {
                    Link link = new Link(this, id, context);
                    connections[id] = new ElretraConnection(link, t);
                    connections[-id] = new ElretraConnection(link, t);
                }
            }
            if (!ok)
            {
                Trace.WriteLine(string.Format("Elretra: connection {0} to {1} ({2}) failed", id, dev.name, t));
            }
            SendOrPostCallback report = _ =>
            {
                if (ok)
                {
                    Raise(id, ConnectProgress.ConnectComplete);
                    Raise(-id, ConnectProgress.ConnectComplete);
                }
                else
                {
                    Raise(id, ConnectProgress.ConnectFailed);
                }
            };
            if (context != null)
            {
                context.Post(report, null);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(_ => report(null));
            }
        }

        /// <summary>The live connection with this id, or null.</summary>
        public ElretraConnection GetConnection(int id)
        {
            lock (gate)
            {
                ElretraConnection c;
                connections.TryGetValue(id, out c);
                return c;
            }
        }

        internal Link FindLink(int id)
        {
            ElretraConnection c = GetConnection(id);
            return c == null ? null : c.Link;
        }

        internal void Forget(int id)
        {
            lock (gate)
            {
                connections.Remove(id);
                connections.Remove(-id);
            }
        }

        /// <summary>Raises ProgressReport; a handler's exception is traced, not passed on.</summary>
        internal void Raise(int id, ConnectProgress progress)
        {
            DElretraConnectionEvents_ProgressReportEventHandler handlers = ProgressReport;
            if (handlers == null)
            {
                return;
            }
            foreach (DElretraConnectionEvents_ProgressReportEventHandler h in handlers.GetInvocationList())
            {
                try
                {
                    h(id, progress);
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("Elretra: ProgressReport({0}, {1}) handler threw: {2}", id, progress, e));
                }
            }
        }
    }

    /// <summary>A connection-manager connection (one half of a link).</summary>
    public class ElretraConnection
    {
        internal readonly Link Link;

        internal ElretraConnection(Link link, ConnectionType type)
        {
            Link = link;
            ConnectionType = type;
        }

        public ConnectionType ConnectionType { get; }

        /// <summary>Drops both halves of the link; harmless when already closed.</summary>
        public void Disconnect()
        {
            Link.Close();
        }
    }

    /// <summary>A connection through the Intel STC relay. There is no relay here, so none is ever made.</summary>
    public class STCConnection : ElretraConnection
    {
        private STCConnection()
            : base(null, ConnectionType.IntelSTCConnectionType)
        {
        }

        /// <summary>Whether the relay connects the user to himself; never, as there is no relay.</summary>
        public bool isSelf
        {
            get { return false; }
        }
    }

    /// <summary>A device found by discovery or made for a relay session.</summary>
    public class DiscoveredDevice
    {
        private readonly byte[] userData;

        internal DiscoveredDevice(string name, ConnectionType type, Capabilities caps, byte[] userData)
        {
            this.name = name;
            this.type = type;
            Capabilities = caps;
            this.userData = userData;
        }

        public string name { get; }

        public ConnectionType type { get; }

        public Capabilities Capabilities { get; }

        /// <summary>Port for SSL connections; 0, the loopback peer offers none.</summary>
        public ushort SSLPort
        {
            get { return 0; }
        }

        public uint userDataLength
        {
            get { return (uint)userData.Length; }
        }

        /// <summary>Copies the advertised user data into the caller's buffer of <paramref name="length"/> bytes.</summary>
        public void GetUserData(ref uint length, ref byte buffer)
        {
            int n = (int)Math.Min(length, (uint)userData.Length);
            userData.AsSpan(0, n).CopyTo(MemoryMarshal.CreateSpan(ref buffer, n));
            length = (uint)n;
        }

        /// <summary>Avatar picture of a relay user; null, as there is no relay to supply one.</summary>
        public string GetAvatarFile()
        {
            return null;
        }
    }

    /// <summary>
    /// One loopback link: the outgoing half (+Id) and the incoming half (-Id), the caller's
    /// synchronisation context, and the close that reports Disconnected for both halves.
    /// </summary>
    internal sealed class Link
    {
        private readonly object gate = new object();
        private int closed;
        private volatile ultrasyncConnection outgoing;
        private volatile ultrasyncConnection incoming;

        internal readonly ElretraCM Cm;
        internal readonly int Id;
        internal readonly SynchronizationContext Context;
        internal readonly ManualResetEventSlim IncomingStarted = new ManualResetEventSlim(false);
        internal volatile bool Connected;

        internal Link(ElretraCM cm, int id, SynchronizationContext context)
        {
            Cm = cm;
            Id = id;
            Context = context;
        }

        internal bool Closed
        {
            get { return Volatile.Read(ref closed) != 0; }
        }

        internal ultrasyncConnection Half(int id)
        {
            return id > 0 ? outgoing : incoming;
        }

        /// <summary>The session of this half, made on the first call.</summary>
        internal ultrasyncConnection CreateHalf(int id)
        {
            lock (gate)
            {
                if (Half(id) == null)
                {
                    if (id > 0)
                    {
                        outgoing = new ultrasyncConnection(this, id);
                    }
                    else
                    {
                        incoming = new ultrasyncConnection(this, id);
                    }
                }
                return Half(id);
            }
        }

        /// <summary>
        /// Runs a callback on the captured context, synchronously (directly when there is none);
        /// exceptions are traced and swallowed.
        /// </summary>
        internal void Deliver(Action callback)
        {
            SendOrPostCallback run = _ =>
            {
                try
                {
                    callback();
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Elretra: callback threw: " + e);
                }
            };
            if (Context == null || SynchronizationContext.Current == Context)
            {
                run(null);
                return;
            }
            try
            {
                Context.Send(run, null);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Elretra: callback could not be delivered: " + e.Message);
            }
        }

        /// <summary>
        /// Drops both halves: no session or connection by these ids any more, then Disconnected to the
        /// callbacks and the connection manager, outgoing half first.
        /// </summary>
        internal void Close()
        {
            if (Interlocked.Exchange(ref closed, 1) != 0)
            {
                return;
            }
            Connected = false;
            IncomingStarted.Set();
            Cm.Forget(Id);
            foreach (int halfId in new[] { Id, -Id })
            {
                ultrasyncConnection half = Half(halfId);
                if (half != null)
                {
                    Deliver(() =>
                    {
                        UltrasyncConnectionCallbacks cb = half.Callbacks;
                        if (cb != null)
                        {
                            cb.UltrasyncConnectProgress(halfId, ConnectProgress.Disconnected);
                        }
                    });
                }
                Deliver(() => Cm.Raise(halfId, ConnectProgress.Disconnected));
            }
        }
    }
}
