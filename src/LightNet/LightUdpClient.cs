/*
 * Datagram client with the same 10-byte framing as the TCP client, except the last four header
 * bytes carry a send sequence number instead of a CRC. Connect fixes the remote endpoint and
 * starts a receive loop. Each datagram is framed by AssemblePacket: packets numbered below the
 * last accepted one are discarded, and the rest go to PushMessage. Sends are synchronous and
 * failures are only logged; nothing reconnects.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace LightNet
{
    public class LightUdpClient : LightClient
    {
        private const int HeadLen = 10; //定义包头长度,[协议号]，[包长度]，[序号]
        private byte[] headBuffer;      //数据包的默认包头
        private uint msgSeq;            //发送的包序号
        /// <summary>
        /// Sequence number of the last accepted packet; it starts at 0 and only moves to an equal
        /// or higher value.
        /// </summary>
        private uint recvSeq;           //接收的包序号
        private UdpClient m_UdpClient;
        private IPEndPoint m_RemoteEP;
        private bool isClosed;

        public LightUdpClient()
            : base()
        {
        }

        public override void Initialize(int bufferSize, int maxBufferSize)
        {
            m_UdpClient = new UdpClient();
            headBuffer = new byte[HeadLen];
            msgSeq = 0;
            recvSeq = 0;
            base.Initialize(bufferSize, maxBufferSize);
        }

        /// <summary>
        /// Setting isClosed makes any outstanding ReceiveCallback do nothing, which ends the
        /// receive loop.
        /// </summary>
        public void Close()
        {
            if (m_UdpClient != null)
            {
                m_UdpClient.Close();
                m_UdpClient = null;
                isClosed = true;
            }
        }

        /// <summary>
        /// Example: packet 7 carrying 20 data bytes is sent as id, 30, 7, then the data, and msgSeq
        /// becomes 8.
        /// </summary>
        byte[] CreateBuffer(BinaryPacket packet)
        {
            int idx = 0;
            var dataBuffer = packet.data;
            uint packLen = (uint)(dataBuffer.Length + HeadLen);

            byte[] totalBuffer = new byte[packLen];
            WriteToBuffer(totalBuffer, ref idx, BitConverter.GetBytes(packet.protocalID));
            WriteToBuffer(totalBuffer, ref idx, BitConverter.GetBytes(packLen));
            WriteToBuffer(totalBuffer, ref idx, BitConverter.GetBytes(msgSeq));

            msgSeq++;
            WriteToBuffer(totalBuffer, ref idx, dataBuffer);
            return totalBuffer;
        }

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

                // Example: with recvSeq 5, a packet numbered 4 is skipped whole and the loop
                // stops, leaving any later bytes buffered until the next datagram. A packet
                // numbered 5 is accepted again, and one numbered 9 sets recvSeq to 9.
                var seq = BitConverter.ToUInt32(headBuffer, 6);
                if (seq < recvSeq)
                {
                    LogUtility.Log(string.Format("Old data, discard ", dataLen));
                    m_CycleReadBuffer.SkipBytes(HeadLen + dataLen);
                    break;
                }
                recvSeq = seq;

                m_CycleReadBuffer.SkipBytes(HeadLen);
                pak.data = new byte[dataLen];
                m_CycleReadBuffer.ReadBytes(pak.data, dataLen);

                PushMessage(pak);
            }
            m_CycleReadBuffer.CompactBuffer();
        }

        /// <summary>
        /// IPAddress.Parse throws on a malformed address. Connecting the UdpClient sets its default
        /// remote host, which lets Send leave out an endpoint.
        /// </summary>
        public override void Connect(string ipAddress, int port)
        {
            m_RemoteEP = new IPEndPoint(IPAddress.Parse(ipAddress), port);
            m_UdpClient.Connect(m_RemoteEP);
            isClosed = false;
            ReceiveAsync(m_UdpClient);
        }

        /// <summary>
        /// The sequence number is used up even when the send throws.
        /// </summary>
        public override void Send(BinaryPacket packet)
        {
            try
            {
                byte[] totalBuffer = CreateBuffer(packet);
                m_UdpClient.Send(totalBuffer, totalBuffer.Length);
                AddSendCounter(totalBuffer.Length);
            }
            catch (Exception e)
            {
                LogException(e);
            }

        }
        public override void SendRaw(byte[] buffer)
        {
            try
            {
                m_UdpClient.Send(buffer, buffer.Length);
                AddSendCounter(buffer.Length);
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }

        void ReceiveAsync(UdpClient client)
        {
            try
            {
                client.BeginReceive(ReceiveCallback, client);
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }

        void ReceiveCallback(IAsyncResult res)
        {
            try
            {
                if(!isClosed)
                {
                    var client = (UdpClient)res.AsyncState;
                    // EndReceive returns one whole datagram and writes its sender into m_RemoteEP.
                    var buffer = client.EndReceive(res, ref m_RemoteEP);
                    AssemblePacket(buffer, buffer.Length);
                    ReceiveAsync(client);
                    AddRecvCounter(buffer.Length);
                }
            }
            catch (Exception e)
            {
                LogException(e);
                // A failed receive or packet starts the next receive, so one error does not end
                // receiving.
                if (!isClosed)
                    ReceiveAsync((UdpClient)res.AsyncState);
            }
        }
    }
}
