// Stands in for the game's match server, transport part: LightNet over TCP and UDP on 127.0.0.1 with
// the client's own framing (TCP [id u16][length u32][CRC u32], UDP [id u16][length u32][seq u32]) and
// the client's own message classes, packed and unpacked by Game's LightMessageEncoder/Decoder.
// The match itself (rooms, snakes, beans) is in LightNetRoom.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GameMessages;
using LightNet;

namespace GameServer
{
    /// <summary>One TCP connection (a client logged in to a match, or about to).</summary>
    public class Session
    {
        public TcpClient Tcp;
        public IPEndPoint Udp;
        public uint Role, UdpSeq, UdpRecvSeq;
        public byte SendSeq, RecvSeq;
        public bool Closed, Loaded, Voice, Witness;
        public uint Watch;          // the snake this client follows (its own, or the watched one)
        public string Name = "";
        public int Skin;
        public PlayerPublicInfo Pub;
        public Room Room;
        public CmdLogin Login;
    }

    /// <summary>What the start-game request (HTTP 30007) told the server about the coming login.</summary>
    public class Ticket { public string Key; public uint Follow; public bool Join, Team; }

    public partial class LightNetServer
    {
        public const ushort JsonProtocal = 10352;
        const int HeadLen = 10, MaxTcp = 131072, MaxUdp = 4096;
        readonly Server m_Server;
        TcpListener m_Tcp;
        UdpClient m_Udp;
        Timer m_Timer;
        public readonly object Lock = new object();
        public readonly List<Session> Sessions = new List<Session>();
        public readonly Dictionary<uint, Ticket> Tickets = new Dictionary<uint, Ticket>();
        public int TcpPort { get; private set; }
        public int UdpPort { get; private set; }

        static readonly Action<BinaryWriter, object> s_WriteObject;

        static LightNetServer()
        {
            // The message register fills from the assembly that first touches it, so Game's own code
            // must, before this server reads the register (the constructor runs first).
            LightMessageEncoder.PackMessage(new RpcPong());
            // The encoder's PackBinary shares one stream with the client (in-process tests); the server
            // writes with the encoder's own WriteObject into a stream of its own.
            var m = typeof(LightMessageEncoder).GetMethod("WriteObject", BindingFlags.NonPublic | BindingFlags.Static);
            s_WriteObject = (Action<BinaryWriter, object>)Delegate.CreateDelegate(typeof(Action<BinaryWriter, object>), m);
        }

        public LightNetServer(Server server)
        {
            m_Server = server;
            Reset();
        }

        void Log(string s) { m_Server.Log?.Invoke("match " + s); }

        /// <summary>Listens on 127.0.0.1 (free ports when 0) and starts the match clock.</summary>
        public void Start(int tcpPort, int udpPort)
        {
            m_Tcp = new TcpListener(IPAddress.Loopback, tcpPort);
            m_Tcp.Start();
            TcpPort = ((IPEndPoint)m_Tcp.LocalEndpoint).Port;
            m_Udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, udpPort));
            UdpPort = ((IPEndPoint)m_Udp.Client.LocalEndPoint).Port;
            var tcp = m_Tcp;
            Task.Run(async () =>
            {
                try { while (true) { var c = await tcp.AcceptTcpClientAsync(); var s = new Session { Tcp = c }; lock (Lock) Sessions.Add(s); _ = Task.Run(() => ReadTcp(s)); } }
                catch (Exception) { }   // stopped
            });
            var udp = m_Udp;
            Task.Run(async () =>
            {
                while (true)
                {
                    UdpReceiveResult r;
                    try { r = await udp.ReceiveAsync(); }
                    catch (SocketException) { continue; }
                    catch (Exception) { return; }   // stopped
                    try { ReadUdp(r.Buffer, r.RemoteEndPoint); } catch (Exception e) { Log("udp: " + e.Message); }
                }
            });
            m_Timer = new Timer(_ => Tick(), null, TickMs, TickMs);
        }

        public void Stop()
        {
            m_Timer?.Dispose();
            m_Tcp?.Stop();
            m_Udp?.Close();
            lock (Lock) foreach (var s in Sessions.ToArray()) Close(s);
        }

        /// <summary>Closes every connection and match; the knobs back to their defaults.</summary>
        public void Reset()
        {
            lock (Lock)
            {
                foreach (var s in Sessions.ToArray()) Close(s);
                Rooms.Clear();
                lock (Tickets) Tickets.Clear();
                MatchSeconds = 300; Bots = 5; BeanCount = 60; Radius = 40; AutoBots = true;
            }
        }

        /// <summary>Called by the start-game request: the key and mode the login must bring.</summary>
        public void Expect(uint role, string key, uint follow, bool join, int playMode)
        {
            // The store calls this under its own lock, so only the tickets are locked here.
            lock (Tickets) Tickets[role] = new Ticket { Key = key, Follow = follow, Join = join, Team = playMode == 1 };
        }

        public static BinaryPacket Pack(object msg)
        {
            var t = msg.GetType();
            var p = new BinaryPacket { protocalID = LightMessageRegister.MessageProtocal[t] };
            if (p.protocalID == JsonProtocal)
                p.data = Encoding.UTF8.GetBytes(LightMessageEncoder.PackJsonMessageID(LightMessageRegister.MessageType2ID[t], msg));
            else
            {
                var ms = new MemoryStream();
                s_WriteObject(new BinaryWriter(ms), msg);
                p.data = ms.ToArray();
            }
            return p;
        }

        public void Send(Session s, CmdOrRpc msg)
        {
            if (s.Closed) return;
            var p = Pack(msg);
            if (msg is UdpCmdOrRpc)
            {
                if (s.Udp == null) return;
                var b = Frame(p, s.UdpSeq++);
                try { m_Udp.Send(b, b.Length, s.Udp); } catch (Exception) { }
                return;
            }
            var f = Frame(p, CRC.crc32(p.data, true, s.SendSeq++));
            try { s.Tcp.GetStream().Write(f, 0, f.Length); }
            catch (Exception) { Close(s); }
        }

        static byte[] Frame(BinaryPacket p, uint third)
        {
            var b = new byte[p.data.Length + HeadLen];
            BitConverter.GetBytes(p.protocalID).CopyTo(b, 0);
            BitConverter.GetBytes((uint)b.Length).CopyTo(b, 2);
            BitConverter.GetBytes(third).CopyTo(b, 6);
            p.data.CopyTo(b, HeadLen);
            return b;
        }

        /// <summary>Drops the line (the client reconnects on its own); its snake stays in the match.</summary>
        public void Close(Session s)
        {
            if (s.Closed) return;
            s.Closed = true;
            // What was sent still arrives (the read loop closes the socket when the client has gone).
            try { s.Tcp.Client.Shutdown(SocketShutdown.Send); } catch (Exception) { }
            Sessions.Remove(s);
            var r = s.Room;
            r?.Members.Remove(s);
            if (r != null && r.Speaker == s.Role) { r.Speaker = 0; Broadcast(r, new RpcVoiceChatStatus()); }   // a speaker who left frees the channel
            Log("closed " + s.Role);
        }

        /// <summary>Drops the connection of a player as a bad line would.</summary>
        public void DropLine(uint role) { lock (Lock) foreach (var s in Sessions.Where(x => x.Role == role).ToArray()) Close(s); }

        /// <summary>Tells a player an error (RpcError) and ends the connection.</summary>
        public void Kick(uint role, int error)
        {
            lock (Tickets) Tickets.Remove(role);
            lock (Lock) foreach (var s in Sessions.Where(x => x.Role == role).ToArray()) { Send(s, new RpcError { errorState = error }); Close(s); }
        }

        void ReadTcp(Session s)
        {
            var head = new byte[HeadLen];
            try
            {
                var ns = s.Tcp.GetStream();
                while (true)
                {
                    ns.ReadExactly(head);
                    int len = BitConverter.ToInt32(head, 2) - HeadLen;
                    if (len < 0 || len > MaxTcp) throw new InvalidDataException("bad length " + len);
                    var p = new BinaryPacket { protocalID = BitConverter.ToUInt16(head, 0), data = new byte[len] };
                    ns.ReadExactly(p.data);
                    // The CRC runs over the sender's packet count and the body: a frame out of turn fails.
                    if (CRC.crc32(p.data, true, s.RecvSeq++) != BitConverter.ToUInt32(head, 6)) { Log("bad crc from " + s.Role); continue; }
                    var msg = LightMessageDecoder.UnPackMessage(p);
                    if (msg == null || msg is UdpCmdOrRpc) continue;   // unknown, or sent on the wrong transport
                    lock (Lock)
                        try { if (!s.Closed) Handle(s, msg); }
                        catch (Exception e) { Log("handling " + msg.GetType().Name + ": " + e); }
                }
            }
            catch (Exception) { }
            lock (Lock) Close(s);
            s.Tcp.Close();
        }

        void ReadUdp(byte[] b, IPEndPoint from)
        {
            if (b.Length < HeadLen || BitConverter.ToInt32(b, 2) != b.Length || b.Length > MaxUdp) return;
            var p = new BinaryPacket { protocalID = BitConverter.ToUInt16(b, 0), data = b.Skip(HeadLen).ToArray() };
            uint seq = BitConverter.ToUInt32(b, 6);
            lock (Lock)
            {
                if (p.protocalID == LightMessageRegister.MessageType2ID[typeof(CmdLoginUdp)])
                {
                    // CmdLoginUdp's field initialiser reads the client's own login, which this process
                    // lacks, so its one field (roleID u32) is read here.
                    uint role = BitConverter.ToUInt32(p.data, 0);
                    var owner = Sessions.LastOrDefault(x => x.Role == role && x.Login != null);
                    if (owner == null) return;
                    owner.Udp = from;
                    owner.UdpRecvSeq = seq;
                    Send(owner, new RpcLoginUdpConfirmed());
                    return;
                }
                var s = Sessions.FirstOrDefault(x => from.Equals(x.Udp));
                if (s == null || seq < s.UdpRecvSeq) return;   // a stranger, or older than the newest seen
                s.UdpRecvSeq = seq;
                var msg = LightMessageDecoder.UnPackMessage(p);
                if (msg is UdpCmdOrRpc)
                    Handle(s, msg);
            }
        }
    }
}
