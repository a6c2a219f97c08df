using System;
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    public static string newDataFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "racing-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    [Fact]
    public void startSyncsSettingsAndStartsTheServicesThenASecondStartReadsTheCache()
    {
        string dir = newDataFolder();
        Program.start("menu", dir);
        Program.run("wait 2");

        DataController data = DataController.instance;
        Assert.True(data.user_id > 0);
        Assert.Contains("\"skus\"", ObscuredPrefs.GetString("settings"));
        Assert.Equal("$0.99", data.getPriceOf("coins_1"));
        Assert.True(data.rejectedSignIn);
        Assert.NotNull(ApplicationController.analytics);
        bool skipsSaturday = DateTime.Today.DayOfWeek == DayOfWeek.Thursday || DateTime.Today.DayOfWeek == DayOfWeek.Friday;
        Assert.Equal(skipsSaturday ? 4 : 5, GarnodorTools.Notification.scheduled.Count);
        Assert.StartsWith("token-", data.pushToken);
        Assert.Contains(Server.GameServer.knownUsers[data.user_id], f => f.Key == "token" && f.Value == data.pushToken);

        Program.start("menu", dir);
        Assert.Equal(2, DataController.instance.launchCount);
        Assert.Equal(7, ApplicationController.instance.syncedData.skus.Count);
        Assert.Contains(Host.lines, l => l.StartsWith("[Billing] queryInventory coins_1"));
    }
}
