namespace LightNet
{
    /// <summary>
    /// One framed message: the protocol id from the header and the body bytes that follow it.
    /// </summary>
    public class BinaryPacket
    {
        public ushort protocalID;
        public byte[] data;
    }
}
