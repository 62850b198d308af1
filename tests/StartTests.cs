using Host;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void FirstStartLogsInAsGuestAndLoadsTheTutorial()
    {
        StartTo("Loading");
        Assert.True(HostApp.WaitUntil(() => LocalPlayerDatabase.LoginInfo != null, 30), HostApp.Show());
        HostApp.WaitUntil(() => ActiveScene != "Loading", 30);
        Assert.Equal(LocalResources.GuideTable.Get(2).SceneName, ActiveScene);
    }
}
