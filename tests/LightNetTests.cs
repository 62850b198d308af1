// The LightNet rules the match rests on, through the game's own transport, codec and manager against
// raw sockets standing in for the server's end: framing, field rules, packed floats, discardable
// messages, the transport check, old UDP packets, reconnect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GameMessages;
using LightNet;
using UnityEngine;
using Xunit;

public class LightNetTests : GameTest
{
    [Fact]
    public void BinaryMessageRoundTrips()
    {
        // A known direction goes in and must come back within three decimal places, so the binary
        // codec may round each component but must not change it beyond that.
        var packet = LightMessageEncoder.PackMessage(new CmdTurn { targetDir = new Vector2(0.6f, -0.8f) });
        // The message's protocol ID must match the number the receiving end expects for this type.
        // The JSON test below checks its own ID in the same way.
        Assert.Equal(8101, packet.protocalID);
        var back = Assert.IsType<CmdTurn>(LightMessageDecoder.UnPackMessage(packet));
        Assert.Equal(0.6f, back.targetDir.x, 3);
        Assert.Equal(-0.8f, back.targetDir.y, 3);
    }

    [Fact]
    public void JsonMessageRoundTrips()
    {
        // Every field type the login carries is set to a value other than its default, so the
        // round trip proves that each one is written, not just left at its default.
        var packet = LightMessageEncoder.PackMessage(new CmdLogin { name = "Anna", skinID = 3, room = 7, reconnect = true });
        Assert.Equal(10352, packet.protocalID);
        var back = Assert.IsType<CmdLogin>(LightMessageDecoder.UnPackMessage(packet));
        Assert.Equal("Anna", back.name);
        Assert.Equal(3, back.skinID);
        Assert.Equal(7, back.room);
        Assert.True(back.reconnect);
    }

    [Fact]
    public void BinaryFieldsGoInDeclaredOrderWithCountsAndTerminators()
    {
        var data = LightMessageEncoder.PackMessage(new RpcWitnessWords { type = 1, id = 7, name = "Ann", wordID = 3 }).data;
        // Fields go out in declared order: each int as four little-endian bytes, and the string as
        // its characters followed by a single zero byte.
        Assert.Equal(new byte[] { 1, 0, 0, 0, 7, 0, 0, 0, (byte)'A', (byte)'n', (byte)'n', 0, 3, 0, 0, 0 }, data);
        var heads = new RpcSlitherHeadSync { slithers = new[] { new SlitherHeadInfo(), new SlitherHeadInfo() } };
        // An array begins with a four-byte count, and each head record is 33 bytes, so two records
        // make 4 + 66 = 70 bytes.
        Assert.Equal(4 + 2 * 33, LightMessageEncoder.PackMessage(heads).data.Length);
        // Nested objects and empty strings go two levels deep here. The account name inside the
        // nested public info must survive the trip.
        var names = new RpcNameSync { names = new[] { new NameInfo { id = 5, name = "Bo", teamName = "", publicInfo = new PlayerPublicInfo { accountName = "b", ip = "", iconURL = "" } } } };
        var back = (RpcNameSync)LightMessageDecoder.UnPackMessage(LightMessageEncoder.PackMessage(names));
        Assert.Equal("b", back.names[0].publicInfo.accountName);
        Assert.Equal("", ((RpcWitnessNewAdd)LightMessageDecoder.UnPackMessage(LightMessageEncoder.PackMessage(new RpcWitnessNewAdd { id = 1 }))).name);   // a null string goes as an empty one
        // Two bytes cannot hold this type's fields, so the decoder returns null instead of
        // throwing.
        Assert.Null(LightMessageDecoder.UnPackMessage(new BinaryPacket { protocalID = 9021, data = new byte[] { 1, 0 } }));   // too short
    }

    [Fact]
    public void PackedFloatsKeepSixteenBits()
    {
        var bean = new RpcBeanSpawned { beans = new[] { new BeanInfo { id = 1, pos = new Vector2(12.5f, 200f), value = 2 } } };
        var data = LightMessageEncoder.PackMessage(bean).data;
        // Offset 8 is past the four-byte array count and the four-byte bean id, so x sits at
        // offset 8 and y at offset 10. Each is an unsigned 16-bit value, and 200 lands on 65535,
        // the top of that range.
        Assert.Equal(4095, BitConverter.ToUInt16(data, 8));
        Assert.Equal(65535, BitConverter.ToUInt16(data, 10));
        // The packed value is decoded again, and x must come back as 12.5 within two decimal
        // places.
        var pos = ((RpcBeanSpawned)LightMessageDecoder.UnPackMessage(LightMessageEncoder.PackMessage(bean))).beans[0].pos;
        Assert.Equal(12.5f, pos.x, 2);
        var head = new SlitherHeadInfo { width = 1.5f, speed = new Vector2(-3.2f, 10f), head = Vector2.zero };
        data = LightMessageEncoder.PackMessage(new RpcSlitherHeadSync { slithers = new[] { head } }).data;
        // The first record starts after the four-byte count. Width sits eight bytes into the
        // record as an unsigned 16-bit value.
        Assert.Equal(4915, BitConverter.ToUInt16(data, 4 + 8));
        // Reading this field as Int16 shows that the speed component keeps its sign when packed:
        // -3.2 gives a negative value. The offset adds up the fields in front of it: 4 + 8 + 2 + 4
        // + 4 + 2 + 1 = 25.
        Assert.Equal(-10485, BitConverter.ToInt16(data, 4 + 8 + 2 + 4 + 4 + 2 + 1));
    }

    /// <summary>
    /// Builds the frame the TCP transport must send and accept. It has a protocol ID, a length that
    /// counts the 10-byte header plus the body, and a CRC-32 over the body that also takes the
    /// per-connection sequence. A CmdPing body is 4 bytes, so its frame is 14.
    /// </summary>
    static byte[] TcpFrame(CmdOrRpc msg, byte seq)
    {
        var p = LightMessageEncoder.PackMessage(msg);
        return BitConverter.GetBytes(p.protocalID).Concat(BitConverter.GetBytes(p.data.Length + 10)).Concat(BitConverter.GetBytes(CRC.crc32(p.data, true, seq))).Concat(p.data).ToArray();
    }

    /// <summary>
    /// Lays out the UDP frame the same way as the TCP one, but the plain sequence number takes the
    /// place of the CRC.
    /// </summary>
    static byte[] UdpFrame(CmdOrRpc msg, uint seq)
    {
        var p = LightMessageEncoder.PackMessage(msg);
        return BitConverter.GetBytes(p.protocalID).Concat(BitConverter.GetBytes(p.data.Length + 10)).Concat(BitConverter.GetBytes(seq)).Concat(p.data).ToArray();
    }

    static byte[] Read(Stream s, int n) { var b = new byte[n]; s.ReadExactly(b); return b; }

    [Fact]
    public void TcpFramesCarryTheirLengthAndASequencedCrcAndAreReassembled()
    {
        // Port 0 lets the OS pick a free loopback port. The client connects to whatever port the
        // listener reports.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var client = new LightTcpClient();
        var got = new List<BinaryPacket>();
        // Handlers run only when Run is called, which is why every wait below calls client.Run
        // itself.
        client.Initialize(64, 1024);
        client.OnReceiveMessage = m => got.Add((BinaryPacket)m);
        client.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
        using (var server = listener.AcceptTcpClient())
        {
            var s = server.GetStream();
            Assert.True(SpinWait.SpinUntil(() => client.isConnected, 5000));
            client.Send(LightMessageEncoder.PackMessage(new CmdPing { i = 5 }));
            client.Send(LightMessageEncoder.PackMessage(new CmdPing { i = 5 }));
            // Two identical pings must still give different bytes, because the sequence fed into
            // the CRC goes 0 then 1.
            Assert.Equal(TcpFrame(new CmdPing { i = 5 }, 0), Read(s, 14));
            Assert.Equal(TcpFrame(new CmdPing { i = 5 }, 1), Read(s, 14));   // the CRC runs over the packet count too

            // A frame in two pieces, a second in the same write, then a bad length that drops the buffer.
            var two = TcpFrame(new RpcPong { i = 1 }, 0).Concat(TcpFrame(new RpcPong { i = 2 }, 1)).ToArray();
            // Stopping after 7 bytes splits the first header. The pause makes the client take it
            // as a separate read, so it has to keep the partial frame until the rest arrives.
            s.Write(two, 0, 7);
            Thread.Sleep(50);
            s.Write(two, 7, two.Length - 7);
            // This header claims a total length of 4, which is less than the 10-byte header
            // itself. The client must throw away its buffer here and deliver nothing more.
            s.Write(BitConverter.GetBytes((ushort)9015).Concat(BitConverter.GetBytes(4)).Concat(new byte[8]).ToArray());
            Assert.True(SpinWait.SpinUntil(() => { client.Run(); return got.Count >= 2; }, 5000));
            // After the two good frames have arrived, one more wait and run shows that the bad
            // frame never produces a third message.
            Thread.Sleep(100);
            client.Run();
            Assert.Equal(new[] { 1, 2 }, got.Select(p => ((RpcPong)LightMessageDecoder.UnPackMessage(p)).i));
        }
        client.Close();
        listener.Stop();
    }

    [Fact]
    public void UdpFramesCarryASequenceAndOlderOnesAreDropped()
    {
        // The server's port is closed at first: the refusal the first send brings back must not end receiving.
        int port;
        // Binding and then disposing a UdpClient leaves a loopback port that is known to be
        // closed.
        using (var closed = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            port = ((IPEndPoint)closed.Client.LocalEndPoint).Port;
        var client = new LightUdpClient();
        var got = new List<int>();
        client.Initialize(1024, 4096);
        client.OnReceiveMessage = m => got.Add(((RpcPong)LightMessageDecoder.UnPackMessage((BinaryPacket)m)).i);
        client.Connect("127.0.0.1", port);
        // This one-byte datagram goes to the closed port to draw the refusal. The test then checks
        // that the receive loop survives it.
        client.SendRaw(new byte[1]);
        Thread.Sleep(100);
        // The server now binds the same port, so later sends from the client reach it.
        using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, port)))
        {
            client.Send(LightMessageEncoder.PackMessage(new CmdTurn { targetDir = Vector2.up }));
            client.Send(LightMessageEncoder.PackMessage(new CmdTurn { targetDir = Vector2.up }));
            var from = new IPEndPoint(IPAddress.Any, 0);
            // Client sequences start at 0 and rise by one per send. The datagram also gives the
            // client's endpoint, which the replies below go to.
            Assert.Equal(UdpFrame(new CmdTurn { targetDir = Vector2.up }, 0), server.Receive(ref from));
            Assert.Equal(UdpFrame(new CmdTurn { targetDir = Vector2.up }, 1), server.Receive(ref from));
            // The server sends sequences 5, 3, 5, 6. The 3 is older than the last sequence seen
            // and is dropped; the repeated 5 is equal, so it passes. Only pongs 1, 3 and 4 arrive,
            // in that order.
            foreach (var (i, seq) in new[] { (1, 5u), (2, 3u), (3, 5u), (4, 6u) })
            {
                var f = UdpFrame(new RpcPong { i = i }, seq);
                server.Send(f, f.Length, from);
                // The short pauses keep the datagrams in order on the loopback, so the sequence
                // check decides what is dropped, not arrival order.
                Thread.Sleep(30);
            }
            Assert.True(SpinWait.SpinUntil(() => { client.Run(); return got.Contains(4); }, 5000));
            Assert.Equal(new[] { 1, 3, 4 }, got);   // 3 is older than 5; an equal sequence passes
            client.Close();
        }
    }

    /// <summary>A listener as the scene's objects are, recording what the manager hands it.</summary>
    class Probe : GameNetBehaviour
    {
        /// <summary>
        /// Every handled message is recorded in the order it arrives, so assertions can filter by
        /// type and check the count.
        /// </summary>
        public readonly List<object> Got = new List<object>();
        /// <summary>
        /// Counts the OnReConnected callbacks. The reconnect test expects exactly one.
        /// </summary>
        public int ReConnected;
        public override void OnRankSync(RpcRankSync rpc) { Got.Add(rpc); }
        public override void OnPong(RpcPong rpc) { Got.Add(rpc); }
        public override void OnSlitherHeadSync(RpcSlitherHeadSync rpc) { Got.Add(rpc); }
        public override void OnReConnected() { ReConnected++; }
    }

    static (GameNetManager, Probe) Manager()
    {
        // The manager and the probe live on separate GameObjects, so messages reach the probe only
        // through the manager's dispatch to behaviours in the scene.
        var net = new GameObject("Net").AddComponent<GameNetManager>();
        return (net, new GameObject("Probe").AddComponent<Probe>());
    }

    static bool Frames(Func<bool> until)
    {
        // Each step runs one engine frame of 0.03 seconds before testing the condition, and gives
        // up after 5 seconds. The manager only dispatches inside a frame, so a plain wait would
        // never see a message.
        return SpinWait.SpinUntil(() => { EngineHost.RunFrame(0.03f); return until(); }, 5000);
    }

    [Fact]
    public void OnlyTheNewestDiscardableArrivesAndTheWrongTransportIsDropped()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            var (net, probe) = Manager();
            net.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, ((IPEndPoint)udp.Client.LocalEndPoint).Port);
            using (var server = listener.AcceptTcpClient())
            {
                // The UDP line sends CmdTurn. The datagram that reaches the raw UDP socket tells
                // it the client's endpoint for the reply below.
                net.Send(new CmdTurn());   // tells the raw server where the client listens
                var from = new IPEndPoint(IPAddress.Any, 0);
                udp.Receive(ref from);
                // Two rank syncs, a head sync (a UDP message) and a pong in one write, read before a frame runs.
                var burst = new[] { TcpFrame(new RpcRankSync { topRanks = new RankInfo[0], totalPlayerNum = 1 }, 0), TcpFrame(new RpcRankSync { topRanks = new RankInfo[0], totalPlayerNum = 2 }, 1),
                    TcpFrame(new RpcSlitherHeadSync { slithers = new SlitherHeadInfo[0] }, 2), TcpFrame(new RpcPong { i = 1 }, 3) }.SelectMany(b => b).ToArray();
                server.GetStream().Write(burst);
                var pong = UdpFrame(new RpcPong { i = 2 }, 0);
                udp.Send(pong, pong.Length, from);
                // The pause lets the whole TCP burst and the UDP pong be read before any frame
                // dispatches. That way both rank syncs are waiting together when the frame
                // discards the older one.
                Thread.Sleep(200);
                Assert.True(Frames(() => probe.Got.OfType<RpcPong>().Any()));
                // The extra frame gives anything held back a chance to be delivered, so the
                // single-item checks that follow are final.
                EngineHost.RunFrame(0.03f);
                // Only the newer rank sync, with a player count of 2, is delivered. The older one
                // is discarded.
                Assert.Equal(2, Assert.Single(probe.Got.OfType<RpcRankSync>()).totalPlayerNum);
                // A head sync is a UDP message, so the copy that arrived over TCP is dropped.
                Assert.Empty(probe.Got.OfType<RpcSlitherHeadSync>());
                // Only the pong sent over TCP (i = 1) is delivered. The copy sent over UDP is
                // dropped as the wrong transport.
                Assert.Equal(1, Assert.Single(probe.Got.OfType<RpcPong>()).i);
            }
        }
        listener.Stop();
    }

    [Fact]
    public void ADroppedLineIsReconnectedWithTheSequenceFromZero()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var (net, probe) = Manager();
        net.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, ((IPEndPoint)udp.Client.LocalEndPoint).Port);
        var from = new IPEndPoint(IPAddress.Any, 0);
        using (var first = listener.AcceptTcpClient())
        {
            // The sends below are queued only once the manager reports that it is connected.
            Assert.True(Frames(() => net.ConnectState));
            net.Send(new CmdPing());
            net.Send(new CmdPing());
            // Two pings of 14 bytes each are read, so this connection's sequence has reached 2
            // before the line drops.
            Read(first.GetStream(), 28);
            net.Send(new CmdTurn());   // the UDP line's own port
            udp.Receive(ref from);
        }
        // The accept starts before the frames run, so the manager's reconnect attempt is taken on
        // the same listener.
        var accept = listener.AcceptTcpClientAsync();
        // Leaving the using block closed the first connection. Running frames must then trigger
        // exactly one reconnect.
        Assert.True(Frames(() => probe.ReConnected == 1));
        using (var second = accept.Result)
        {
            net.Send(new CmdPing { i = 9 });
            // The first ping on the new connection carries sequence 0 in its CRC. The count starts
            // over and does not carry on from 2.
            Assert.Equal(TcpFrame(new CmdPing { i = 9 }, 0), Read(second.GetStream(), 14));
        }
        // The UDP line was made again and the first one closed, which frees its port.
        new UdpClient(from).Close();
        udp.Close();
        listener.Stop();
    }
}
