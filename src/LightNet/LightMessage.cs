/*
 * Declares attributes that attach settings to message classes (a protocol kind, a numeric ID, a
 * discardable marker) and to fields (a fixed string size and a float range). The two float
 * attributes also convert a value to and from a 16-bit integer scaled by that range.
 */
using System;

namespace LightNet
{
    [AttributeUsage(AttributeTargets.Class)]
    public class Protocal : Attribute
    {
        public ProtocalKind type;

        public Protocal(ProtocalKind netType)
        {
            type = netType;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MessageID : Attribute
    {
        public ushort id;

        public MessageID(ushort id)
        {
            this.id = id;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class Discardable : Attribute
    {
        public Discardable()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class FixedSizeString : Attribute
    {
        public int size;

        public FixedSizeString(int size)
        {
            this.size = size;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class PackFloatAsUInt16 : Attribute
    {
        public float maxRange;

        public PackFloatAsUInt16(float maxRange)
        {
            this.maxRange = maxRange;
        }

        public float UnPack(ushort number)
        {
            return maxRange * number / 65535;
        }

        /// <summary>
        /// Maps 0..maxRange onto 0..65535, truncating toward zero. Example: maxRange 100 packs 50
        /// as 32767, which unpacks to about 49.999.
        /// </summary>
        public ushort Pack(float number)
        {
            return (ushort)(number / maxRange * 65535);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class PackFloatAsInt16 : Attribute
    {
        public float maxRange;

        public PackFloatAsInt16(float maxRange)
        {
            this.maxRange = maxRange;
        }

        public float UnPack(short number)
        {
            return maxRange * number / 32767;
        }

        /// <summary>
        /// Maps -maxRange..maxRange onto -32767..32767, truncating toward zero. Example: maxRange
        /// 10 packs -2.5 as -8191.
        /// </summary>
        public short Pack(float number)
        {
            return (short)(number / maxRange * 32767);
        }
    }
}
