/*
 * Framed TCP client. Outgoing packets get a 10-byte header and are written synchronously. Incoming
 * bytes are read asynchronously into a reused buffer, cut into packets by AssemblePacket and
 * handed to PushMessage. Connect and read callbacks run on I/O threads, so they only set flags or
 * queue events. Run, called repeatedly by the owner, starts reconnects and raises the queued
 * OnConnected, OnReConnected and close events on its own thread. A failed send or read, or a
 * zero-byte read, sets isClosed, and the next Run then reconnects with a fresh TcpClient.
 * Initialize must run before Connect because it creates the client and the buffers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;

namespace LightNet
{
    public class LightTcpClient : LightClient
    {
        /// <summary>
        /// Queued by the socket callbacks and handled in Run, so the public callbacks are raised on
        /// the thread that calls Run instead of an I/O thread.
        /// </summary>
        enum EventType
        {
            OnConnected,
            OnClose,
            OnReConnected,
        }
        
        public Delegates.VoidCallback OnConnected;
        public Delegates.VoidCallback OnClosed;
        public Delegates.VoidCallback OnReConnected;

        private const int HeadLen = 10; //定义包头长度,[协议号2][包长度4][CRC 校验4]
        private byte[] headBuffer;      //数据包的默认包头
        private TcpClient m_Client;     //TcpClient实例
        private byte[] m_TempReadBuffer;//读取数据时的缓冲区
        private string serverIP;        //服务器地址
        private int serverPort;         //服务器端口
        /// <summary>
        /// Set when the current client is closed, so its pending ReceiveCallback returns without
        /// touching the stream; a completed connect clears it again.
        /// </summary>
        private bool disposeImmediately;//主动关闭Socket
        private long lastReConnectTime; //上次重连时间
        /// <summary>
        /// Keeps a second reconnect from starting while a BeginConnect is still pending.
        /// </summary>
        private bool isStartReConnect;  //是否正在重连
        /// <summary>
        /// Set on any send or receive failure and on a zero-byte read; TryReConnect acts only while
        /// it is true.
        /// </summary>
        private bool isClosed;          //是否已经关闭
        /// <summary>
        /// Passed into the CRC of each outgoing packet and incremented afterwards. Initialize and
        /// each reconnect reset it to 0, and being a byte it wraps from 255 to 0.
        /// </summary>
        private byte seq;               //包序号

        private Queue<EventType> m_Events = new Queue<EventType>();

        public LightTcpClient()
            : base()
        {
        }

        public override void Initialize(int bufferSize, int maxBufferSize)
        {
            m_Client = CreateClient(bufferSize);
            // TryReConnect reuses this buffer's length as the socket buffer size for every new
            // client.
            m_TempReadBuffer = new byte[bufferSize];
            headBuffer = new byte[HeadLen];
            seq = 0;
            base.Initialize(bufferSize, maxBufferSize);
        }

        private TcpClient CreateClient(int bufferSize)
        {
            return new TcpClient()
            {
                NoDelay = true,
                ReceiveBufferSize = bufferSize,
                SendBufferSize = bufferSize,
            };
        }

        /// <summary>
        /// Example: 20 data bytes give packLen 30, written as protocol id, 30, CRC, then the 20
        /// bytes; BitConverter writes every header field in the machine's byte order. seq advances
        /// here, so it moves on even when the later stream write fails.
        /// </summary>
        private byte[] CreateBuffer(BinaryPacket packet)
        {
            int idx = 0;
            var dataBuffer = packet.data;

            uint packLen = (uint)(dataBuffer.Length + HeadLen);
            byte[] totalBuffer = new byte[packLen];
            WriteToBuffer(totalBuffer, ref idx, BitConverter.GetBytes(packet.protocalID));
            WriteToBuffer(totalBuffer, ref idx, BitConverter.GetBytes(packLen));
            var crc = CRC.crc32(dataBuffer, true, seq);

            WriteToBuffer(totalBuffer, ref idx, BitConverter.GetBytes(crc));
            seq++;

            WriteToBuffer(totalBuffer, ref idx, dataBuffer);
            return totalBuffer;
        }

        /// <summary>
        /// Appends len bytes to the cyclic buffer and extracts every complete packet it holds; a
        /// partial packet stays buffered for the next call. Example: with a header length of 30,
        /// dataLen is 20 and the packet needs 30 bytes, so at 25 buffered bytes the loop waits.
        /// Once 30 or more bytes are present, the header is skipped and the 20 data bytes are read
        /// out.
        /// </summary>
        protected void AssemblePacket(byte[] buffer, int len)
        {
            m_CycleReadBuffer.WriteBytes(buffer, len);
            while (true)
            {
                if (m_CycleReadBuffer.GetBufferLength() < HeadLen)//dataLen length protocalID
                {
                    break;
                }

                m_CycleReadBuffer.AccessBytes(headBuffer, HeadLen);

                var dataLen = BitConverter.ToInt32(headBuffer, 2) - HeadLen;
                // A length below 10 or above maxDataLength means the stream can no longer be
                // framed, so everything buffered is discarded instead of searched for a new
                // header.
                if (dataLen < 0 || dataLen > maxDataLength)
                {
                    LogUtility.Log(string.Format("Reset buffer, dataLen {0} invalid", dataLen));
                    m_CycleReadBuffer.ResetBuffer();
                    break;
                }

                if (m_CycleReadBuffer.GetBufferLength() < HeadLen + dataLen)
                {
                    break;
                }

                var pak = new BinaryPacket();
                pak.protocalID = BitConverter.ToUInt16(headBuffer, 0);
                m_CycleReadBuffer.SkipBytes(HeadLen);
                pak.data = new byte[dataLen];
                m_CycleReadBuffer.ReadBytes(pak.data, dataLen);
                PushMessage(pak);
            }
            // Runs once after the loop, whichever break ended it.
            m_CycleReadBuffer.CompactBuffer();
        }

        /// <summary>
        /// With isManually false, it raises OnClosed on the calling thread and forgets the server
        /// address, so TryReConnect stops retrying. OnClosed fires on each such call, even when the
        /// client is already gone. TryReConnect passes true, which only drops the socket and keeps
        /// the address for the new attempt.
        /// </summary>
        public void Close(bool isManually = false)
        {
            if (m_Client != null)
            {
                m_Client.Close();
                m_Client = null;
                disposeImmediately = true;
            }

            if (!isManually)
            {
                if (OnClosed != null)
                {
                    OnClosed();
                }

                serverIP = null;
                serverPort = 0;
                isStartReConnect = false;
                isClosed = false;
            }
        }

        /// <summary>
        /// Must be called regularly: it is what starts reconnects and delivers connection events.
        /// Events are handled while m_Events is locked, so a callback that closes the client runs
        /// with that lock held.
        /// </summary>
        public override void Run()
        {
            TryReConnect();
            base.Run();

            lock (m_Events)
            {
                while (m_Events.Count > 0)
                {
                    var evt = m_Events.Dequeue();
                    InvokeEvent(evt);
                }
            }
        }

        public bool isConnected
        {
            get
            {
                return m_Client != null && m_Client.Connected;
            }
        }
        
        /// <summary>
        /// Uses the client that Initialize created. The address is stored so a later reconnect can
        /// reuse it, and ConnectCallback handles completion on an I/O thread.
        /// </summary>
        public override void Connect(string ipAddress, int port)
        {
            serverIP = ipAddress;
            serverPort = port;
            m_Client.BeginConnect(ipAddress, port, ConnectCallback, m_Client);
        }
        
        /// <summary>
        /// On failure, the queued OnClose makes the next Run call Close(false). That raises
        /// OnClosed and clears the address, so a failed first connect is not retried.
        /// </summary>
        void ConnectCallback(IAsyncResult res)
        {
            try
            {
                var client = res.AsyncState as TcpClient;
                client.EndConnect(res);
                disposeImmediately = false;
                PushEvent(EventType.OnConnected);
                ReceiveAsync(client);
            }
            catch(Exception e)
            {
                LogException(e);
                PushEvent(EventType.OnClose);
            }
        }

        /// <summary>
        /// Locking on this keeps it and ReConnectCallback from changing the flags at the same time.
        /// It proceeds only when the connection is marked closed, no attempt is pending, an address
        /// is known and at least 1000 of timeStampMS have passed since the last attempt. For
        /// example, an attempt at 5000 blocks retries until 6000.
        /// </summary>
        void TryReConnect()
        {
            lock (this)
            {
                if(!isClosed || isStartReConnect)
                {
                    return;
                }

                if (String.IsNullOrEmpty(serverIP))
                {
                    return;
                }

                long curTime = timeStampMS;
                if (curTime - lastReConnectTime < 1000)
                {
                    return;
                }

                lastReConnectTime = curTime;
                isStartReConnect = true;
                seq = 0;

                // Leftover bytes from the old stream are dropped so they are not joined to the new
                // connection's data. Close(true) also marks the old client's pending read to be
                // ignored.
                ResetBuffer();
                Close(true);

                m_Client = CreateClient(m_TempReadBuffer.Length);
                m_Client.BeginConnect(serverIP, serverPort, ReConnectCallback, m_Client);

                LogUtility.Log("TryReConnecting");
            }
        }

        /// <summary>
        /// On failure it clears isStartReConnect and leaves isClosed set, so the next Run after the
        /// interval tries again.
        /// </summary>
        void ReConnectCallback(IAsyncResult res)
        {
            lock (this)
            {
                try
                {
                    var client = res.AsyncState as TcpClient;
                    client.EndConnect(res);
                    disposeImmediately = false;
                    PushEvent(EventType.OnReConnected);
                    isStartReConnect = false;
                    isClosed = false;
                    ReceiveAsync(client);
                }
                catch (Exception e)
                {
                    LogException(e);
                    isStartReConnect = false;
                    isClosed = true;
                }
            }
        }

        /// <summary>
        /// Writes happen synchronously on the calling thread. Any failure marks the connection
        /// closed to start a reconnect; a message sent while the socket is still connecting is
        /// dropped, so it does not tear down the connection being made.
        /// </summary>
        public override void Send(BinaryPacket packet)
        {
            try
            {
                if (!isClosed && isConnected)
                {
                    var totalBuffer = CreateBuffer(packet);
                    m_Client.GetStream().Write(totalBuffer, 0, totalBuffer.Length);
                    AddSendCounter(totalBuffer.Length);
                }
            }
            catch (Exception e)
            {
                LogException(e);
                isClosed = true;
            }

        }
        /// <summary>
        /// Writes the bytes as given, with no header or CRC and without the isConnected check that
        /// Send makes; m_Client must exist.
        /// </summary>
        public override void SendRaw(byte[] buffer)
        {
            try
            {
                if (!isClosed)
                {
                    m_Client.GetStream().Write(buffer, 0, buffer.Length);
                    AddSendCounter(buffer.Length);
                }
            }
            catch (Exception e)
            {
                LogException(e);
                isClosed = true;
            }
        }

        /// <summary>
        /// Reads at most one buffer's worth; ReceiveCallback starts the next read, so only one read
        /// is pending at a time.
        /// </summary>
        void ReceiveAsync(TcpClient client)
        {
            try
            {
               
                if (!isClosed)
                {
                    client.GetStream().BeginRead(m_TempReadBuffer, 0, m_TempReadBuffer.Length, ReceiveCallback, client);
                }
            }
            catch (Exception e)
            {
                LogException(e);
                isClosed = true;
            }
        }

        void ReceiveCallback(IAsyncResult res)
        {
            try
            {
                if (!disposeImmediately)
                {
                    var client = (TcpClient)res.AsyncState;
                    int len = client.GetStream().EndRead(res);
                    if (len > 0)//确保已经读取了能读到的所有网络数据后,再请求下一次异步读取
                    {
                        // The bytes are parsed before the next BeginRead, because both use
                        // m_TempReadBuffer and a new read could overwrite bytes not yet copied.
                        AssemblePacket(m_TempReadBuffer, len);
                        ReceiveAsync(client);
                        AddRecvCounter(len);
                    }
                    else //远程正常关闭了通道,没有异常的前提下，导致收到 0 字节
                    {
                        isClosed = true;
                    }
                }
            }
            catch (Exception e)
            {
                LogException(e);
                isClosed = true;
            }
        }

        private void PushEvent(EventType evt)
        {
            lock (m_Events)
            {
                m_Events.Enqueue(evt);
            }
        }

        /// <summary>
        /// OnClose has no public callback of its own; it goes through Close(false), which raises
        /// OnClosed.
        /// </summary>
        private void InvokeEvent(EventType evt)
        {
            switch (evt)
            {
                case EventType.OnConnected:
                    {
                        if (OnConnected != null)
                        {
                            OnConnected();
                        }
                    }
                    break;
                case EventType.OnReConnected:
                    {
                        if (OnReConnected != null)
                        {
                            OnReConnected();
                        }
                    }
                    break;
                case EventType.OnClose:
                    {
                        Close(false);
                    }
                    break;
            }
        }
    }
}
