using GameMessages;
using LightNet;
using UnityEngine;
using Xunit;

public class LightNetTests
{
    [Fact]
    public void BinaryMessageRoundTrips()
    {
        var packet = LightMessageEncoder.PackMessage(new CmdTurn { targetDir = new Vector2(0.6f, -0.8f) });
        Assert.Equal(8101, packet.protocalID);
        var back = Assert.IsType<CmdTurn>(LightMessageDecoder.UnPackMessage(packet));
        Assert.Equal(0.6f, back.targetDir.x, 3);
        Assert.Equal(-0.8f, back.targetDir.y, 3);
    }

    [Fact]
    public void JsonMessageRoundTrips()
    {
        var packet = LightMessageEncoder.PackMessage(new CmdLogin { name = "Anna", skinID = 3, room = 7, reconnect = true });
        Assert.Equal(10352, packet.protocalID);
        var back = Assert.IsType<CmdLogin>(LightMessageDecoder.UnPackMessage(packet));
        Assert.Equal("Anna", back.name);
        Assert.Equal(3, back.skinID);
        Assert.Equal(7, back.room);
        Assert.True(back.reconnect);
    }
}
