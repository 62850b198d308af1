/*
 * Provides a byte buffer for incoming network data and an abstract client base that turns packets
 * into queued messages and keeps per-second traffic statistics. CycleBuffer is a linear array with
 * separate read and write positions: writes append at m_WritePos and grow the array when needed,
 * reads advance m_ReadPos, and CompactBuffer shifts unread bytes back to the start. LightClient
 * owns one such buffer, created in Initialize, and a message list that PushMessage fills and Run
 * drains, calling OnReceiveMessage for each message. Run must be called regularly, since it also
 * rolls the byte counters into SendFlow and RecvFlow about once a second and publishes the
 * per-protocol report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LightNet
{
    public class CycleBuffer
    {
        /// <summary>
        /// Extra growth on each resize, as a percentage of the current size, added on top of the
        /// bytes actually needed.
        /// </summary>
        private const int CAPACITY_GROW_PERCENT = 20;

        private byte[] m_Buffer;
        /// <summary>
        /// Index of the next unread byte; the readable data is everything from m_ReadPos up to
        /// m_WritePos.
        /// </summary>
        private int m_ReadPos;
        private int m_BufferSize;
        /// <summary>
        /// Index where the next write starts; the read methods clamp their counts, so m_ReadPos
        /// never passes it.
        /// </summary>
        private int m_WritePos;

        //use cycle buffer to avoid new momory when do IO operating which is very time consuming
        public CycleBuffer(int capacity)
        {
            m_Buffer = new byte[capacity];
            m_BufferSize = capacity;
        }

        /// <summary>
        /// Counts only the space after m_WritePos; bytes already consumed before m_ReadPos are not
        /// counted until CompactBuffer reclaims them.
        /// </summary>
        public int GetEmptyLength()
        {
            return m_BufferSize - m_WritePos;
        }

        /// <summary>
        /// Number of unread bytes, taken under the same lock as the methods that move the
        /// positions.
        /// </summary>
        public int GetBufferLength()
        {
            lock (this)
            {
                return m_WritePos - m_ReadPos;
            }
        }

        /// <summary>
        /// Shifts unread bytes to index 0 only once more than 1024 bytes have been consumed, so
        /// small read offsets cost no copy. Example: m_ReadPos 2000 and m_WritePos 2500 move 500
        /// bytes to the front, leaving m_ReadPos 0 and m_WritePos 500.
        /// </summary>
        public void CompactBuffer()
        {
            lock (this)
            {
                if (m_ReadPos > 1024)
                {
                    // A front-to-back copy is correct here because the destination always lies
                    // before the source.
                    for (int i = m_ReadPos; i < m_WritePos; i++)
                    {
                        m_Buffer[i - m_ReadPos] = m_Buffer[i];
                    }
                    m_WritePos -= m_ReadPos;
                    m_ReadPos = 0;
                }
            }
        }

        // clear all memory in buffer
        public void ResetBuffer()
        {
            // Discards unread data by rewinding both positions; the array and its size are kept.
            lock (this)
            {
                m_ReadPos = 0;
                m_WritePos = 0;
            }
        }

        /// <summary>
        /// Grows the array by 20% of its current size plus extendSize. Example: size 1000 with 100
        /// free bytes and a 300-byte write gives extendSize 200 and a new size of 1000 + 200 + 200
        /// = 1400. Array.Resize keeps existing bytes at their indices, so both positions stay
        /// valid.
        /// </summary>
        private void IncreaseBuffer(int extendSize)
        {
            int capacity = m_BufferSize;
            capacity = capacity + m_BufferSize * CAPACITY_GROW_PERCENT / 100;
            capacity += extendSize;
            Array.Resize(ref m_Buffer, capacity);
            m_BufferSize = capacity;
        }

        /// <summary>
        /// Appends size bytes from the start of source, growing first when they don't fit after
        /// m_WritePos; consumed space at the front is not reused here, only by CompactBuffer.
        /// </summary>
        public void WriteBytes(byte[] source, int size)
        {
            lock (this)
            {
                if (size > GetEmptyLength())
                {
                    IncreaseBuffer(size - GetEmptyLength());
                }
                Array.Copy(source, 0, m_Buffer, m_WritePos, size);
                m_WritePos += size;
            }
        }

        /// <summary>
        /// Copies up to count unread bytes to the start of destination and consumes them. A request
        /// larger than the data is cut to what is available and still returns true, so the result
        /// only reports whether count was positive; a count of 0 or less returns false and changes
        /// nothing.
        /// </summary>
        public bool ReadBytes(byte[] destination, int count)
        {
            lock (this)
            {
                if (count <= 0)
                {
                    return false;
                }
                if (m_ReadPos + count > m_WritePos)
                {
                    count = m_WritePos - m_ReadPos;
                }
                Array.Copy(m_Buffer, m_ReadPos, destination, 0, count);
                m_ReadPos += count;
                return true;
            }
        }

        // this function read memory in buffer, no change on buffer
        public bool AccessBytes(byte[] destination, int count)
        {
            lock (this)
            {
                if (count <= 0)
                {
                    return false;
                }
                // Clamped the same way as ReadBytes, so a short buffer yields fewer bytes while
                // still returning true.
                if (m_ReadPos + count > m_WritePos)
                {
                    count = m_WritePos - m_ReadPos;
                }
                Array.Copy(m_Buffer, m_ReadPos, destination, 0, count);
                return true;
            }
        }

        // skip certain length during read memory
        public bool SkipBytes(int count)
        {
            lock (this)
            {
                if (count <= 0)
                {
                    return false;
                }
                // Skipping past the end stops at m_WritePos, leaving the buffer empty.
                if (m_ReadPos + count > m_WritePos)
                {
                    count = m_WritePos - m_ReadPos;
                }
                m_ReadPos += count;
                return true;
            }
        }
    }

    /// <summary>
    /// Subclasses implement Connect, Send and SendRaw; the protected helpers let them queue
    /// packets, count bytes and reset the read buffer.
    /// </summary>
    public abstract class LightClient
    {
        /// <summary>
        /// When set, takes over decoding: it receives each packet and the pending message list, and
        /// its return value decides whether the packet counts toward the per-protocol statistics.
        /// </summary>
        public DecodePacketCallback OnDecodePacket;
        public Delegates.ObjectCallback<object> OnReceiveMessage;

        protected CycleBuffer m_CycleReadBuffer;
        protected int maxDataLength;

        /// <summary>
        /// Bytes counted since the last roll-over in Run; copied to m_SendFlow and m_RecvFlow and
        /// reset about once a second.
        /// </summary>
        private int m_SendCount = 0;
        private int m_RecvCount = 0;
        private int m_SendFlow;
        private int m_RecvFlow;
        /// <summary>
        /// Time in milliseconds of the last roll-over; starting at 0 makes the first Run roll over
        /// at once.
        /// </summary>
        private long m_StatFlowDeadline = 0;
        private string m_StatFlowResult;
        private bool m_NeedStatFlow;

        public abstract void Connect(string IP, int port);

        public abstract void Send(BinaryPacket packet);
        public abstract void SendRaw(byte[] data);

        /// <summary>
        /// Pending messages shared between PushMessage and Run; both lock it, except the
        /// OnDecodePacket path, which passes the list straight to the callback.
        /// </summary>
        private List<object> m_Messages = new List<object>();
        /// <summary>
        /// Bytes per protocol ID for the current interval, cleared on each flush; locked because
        /// AddStatFlow and FlushStatFlowResult both touch it.
        /// </summary>
        private Dictionary<ushort, int> m_StatFlowProtocal = new Dictionary<ushort, int>();
        private StringBuilder m_StatFlowString = new StringBuilder();

        public delegate bool DecodePacketCallback(BinaryPacket packet, List<object> messages);

        /// <summary>
        /// Must run before m_CycleReadBuffer is used; readBufferInitSize is only the starting
        /// capacity, since WriteBytes grows the buffer.
        /// </summary>
        public virtual void Initialize(int readBufferInitSize, int maxDataLength)
        {
            m_CycleReadBuffer = new CycleBuffer(readBufferInitSize);
            this.maxDataLength = maxDataLength;
        }

        public virtual void Run()
        {
            // put message out
            lock (m_Messages)
            {
                // Messages are delivered oldest first, and the handler runs while the list is
                // locked, so a locked PushMessage waits until the whole batch has been delivered.
                while (m_Messages.Count > 0)
                {
                    object msg = m_Messages[0];
                    m_Messages.RemoveAt(0);
                    if (OnReceiveMessage != null)
                    {
                        OnReceiveMessage(msg);
                    }
                }
            }

            long now = timeStampMS;
            // More than 1000 ms since the last roll-over: publish that interval's counts and start
            // a new one. The check happens only here, so the interval stretches when Run is called
            // rarely.
            if (now - m_StatFlowDeadline > 1000)
            {
                m_SendFlow = m_SendCount;
                m_RecvFlow = m_RecvCount;
                m_SendCount = 0;
                m_RecvCount = 0;
                m_StatFlowDeadline = now;
                FlushStatFlowResult();
            }
        }

        // bytes send in last second
        public int SendFlow { get { return m_SendFlow; } }

        // bytes received in last second
        public int RecvFlow { get { return m_RecvFlow; } }

        public string StatFlowResult { get { return m_StatFlowResult; } }

        // need to stat flow by protocal 
        public bool NeedStatFlow { get { return m_NeedStatFlow; } set { m_NeedStatFlow = value; } }

        /// <summary>
        /// Local wall-clock time in milliseconds from DateTime ticks (10,000 per millisecond); only
        /// differences between readings are used.
        /// </summary>
        protected long timeStampMS { get { return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond; } }

        protected void LogException(Exception e)
        {
            LogUtility.Log(e.ToString());
        }

        protected void AddSendCounter(int n)
        {
            m_SendCount += n;
        }

        protected void AddRecvCounter(int n)
        {
            m_RecvCount += n;
        }

        protected void ResetBuffer()
        {
            m_CycleReadBuffer.ResetBuffer();
        }

        /// <summary>
        /// Copies all of source into dest at pos and advances pos past it. Example: pos 4 and a
        /// 10-byte source leave pos at 14; dest must have room or Array.Copy throws.
        /// </summary>
        protected void WriteToBuffer(byte[] dest, ref int pos, byte[] source)
        {
            Array.Copy(source, 0, dest, pos, source.Length);
            pos = pos + source.Length;
        }

        /// <summary>
        /// Queues a packet for Run. Without OnDecodePacket the raw packet itself is the message;
        /// with it, the callback decides what goes into the list, and statistics are recorded only
        /// when it returns true.
        /// </summary>
        protected void PushMessage(BinaryPacket packet)
        {
            if (OnDecodePacket != null)
            {
                if (OnDecodePacket(packet, m_Messages))
                    AddStatFlow(packet.protocalID, packet.data.Length);
            }
            else
            {
                lock (m_Messages)
                {
                    m_Messages.Add(packet);
                    AddStatFlow(packet.protocalID, packet.data.Length);
                }
            }
        }

        /// <summary>
        /// Adds dataLength bytes to the ID's total for this interval when NeedStatFlow is on. The
        /// table takes at most five IDs: once five distinct IDs are present, no more bytes are
        /// added for any ID, those five included, until the next flush clears it.
        /// </summary>
        private void AddStatFlow(ushort protocalID, int dataLength)
        {
            if (!NeedStatFlow) return;

            lock (m_StatFlowProtocal)
            {
                if (m_StatFlowProtocal.Count < 5)
                {
                    if (!m_StatFlowProtocal.ContainsKey(protocalID))
                        m_StatFlowProtocal[protocalID] = 0;
                    m_StatFlowProtocal[protocalID] += dataLength;
                }
            }
        }

        /// <summary>
        /// Builds the report of the finished interval, one line per ID with its bytes in kilobytes,
        /// largest first. Example: 2048 bytes for ID 7 become the line "7:2.00KB". The table is
        /// then cleared for the next interval; with NeedStatFlow off, the previous report stays as
        /// it was.
        /// </summary>
        void FlushStatFlowResult()
        {
            if (!NeedStatFlow) return;

            lock (m_StatFlowProtocal)
            {
                m_StatFlowString.Length = 0;
                var ordered = m_StatFlowProtocal.OrderByDescending(kvp => kvp.Value);
                foreach (var kvp in ordered)
                {
                    m_StatFlowString.Append(string.Format("{0}:{1:N2}KB\n", kvp.Key, kvp.Value / 1024.0f));
                }
                m_StatFlowResult = m_StatFlowString.ToString();
                m_StatFlowProtocal.Clear();
            }
        }
    }
}
