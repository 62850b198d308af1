// Stands in for the QuickLZ C# port (QuickLZ.compress/decompress). Real compression handed on to
// System.IO.Compression: a 9-byte header (flags, total length, original length, little-endian) and Deflate data.
using System;
using System.IO;
using System.IO.Compression;

public static class QuickLZ
{
    const byte Marker = 0x51;

    public static byte[] compress(byte[] source, int level)
    {
        var ms = new MemoryStream();
        ms.Write(new byte[9], 0, 9);
        // The output is Deflate, not the QuickLZ algorithm, so the real port cannot read what this
        // writes, and this decompress cannot read real QuickLZ output.
        using (var ds = new DeflateStream(ms, level >= 3 ? CompressionLevel.SmallestSize : CompressionLevel.Fastest, true))
            ds.Write(source, 0, source.Length);
        byte[] result = ms.ToArray();
        result[0] = Marker;
        BitConverter.TryWriteBytes(new Span<byte>(result, 1, 4), result.Length);
        BitConverter.TryWriteBytes(new Span<byte>(result, 5, 4), source.Length);
        return result;
    }

    public static byte[] decompress(byte[] source)
    {
        if (source.Length < 9 || source[0] != Marker) throw new InvalidDataException("QuickLZ: bad header");
        int total = BitConverter.ToInt32(source, 1), size = BitConverter.ToInt32(source, 5);
        if (total < 9 || total > source.Length || size < 0) throw new InvalidDataException("QuickLZ: bad lengths");
        var result = new byte[size];
        using (var ds = new DeflateStream(new MemoryStream(source, 9, total - 9), CompressionMode.Decompress))
            ds.ReadExactly(result, 0, size);
        return result;
    }
}
