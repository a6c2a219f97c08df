/*
 * Tests drive the game through Program.start and Program.run script lines, with Game as a thin
 * wrapper over both. Each Game.start uses its own temporary data folder unless one is passed in,
 * then waits one second so the services can reply before anything is asserted. Parallel test runs
 * are disabled because the tests read shared static state such as DataController.instance,
 * Host.lines and ObscuredPrefs. The start test reuses one folder to check what a second launch
 * reads back.
 */
using System;
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
    public static string newDataFolder()
    {
        // The "N" format gives 32 hex digits with no hyphens, so each call makes a distinct folder
        // name.
        string dir = Path.Combine(Path.GetTempPath(), "racing-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>Starts the scene in a data folder and lets the services answer.</summary>
    public static void start(string scene = "menu", string dir = null)
    {
        // A null dir falls back to a fresh folder, so two starts share saved data only when the
        // caller passes the same folder.
        Program.start(scene, dir ?? newDataFolder());
        Program.run("wait 1");
    }

    public static void run(params string[] lines)
    {
        foreach (string line in lines) Program.run(line);
    }

    public static string text(string path) { return Host.path(path).GetComponent<Text>().text; }
    /// <summary>
    /// Checks for null first, so a missing object counts as inactive instead of throwing.
    /// </summary>
    public static bool active(string path) { return Host.path(path) != null && Host.path(path).activeInHierarchy; }
    /// <summary>
    /// Matches by prefix against every captured log line, so any text after the prefix is ignored.
    /// </summary>
    public static bool logged(string start) { return Host.lines.Any(l => l.StartsWith(start)); }
}

public class StartTests
{
    [Fact]
    public void startSyncsSettingsAndStartsTheServicesThenASecondStartReadsTheCache()
    {
        string dir = Game.newDataFolder();
        Game.start("menu", dir);

        DataController data = DataController.instance;
        Assert.True(data.user_id > 0);
        Assert.Contains("\"skus\"", ObscuredPrefs.GetString("settings"));
        Assert.Equal("$0.99", data.getPriceOf("coins_1"));
        Assert.True(data.rejectedSignIn);
        Assert.NotNull(ApplicationController.analytics);
        // The expected number of scheduled notifications drops from 5 to 4 when the test runs on a
        // Thursday or Friday.
        bool skipsSaturday = DateTime.Today.DayOfWeek == DayOfWeek.Thursday || DateTime.Today.DayOfWeek == DayOfWeek.Friday;
        var first = GarnodorTools.Notification.scheduled;
        Assert.Equal(skipsSaturday ? 4 : 5, first.Count);
        // The first three delays are one day, one week and 30 days in seconds, and the last one is
        // two days.
        Assert.Equal(new[] { 86400, 604800, 2592000 }, first.Take(3).Select(n => n.seconds));
        Assert.Equal(172800, first.Last().seconds);
        Assert.Equal("Your car is waiting for you. Come back and race!", first[0].text);
        Assert.StartsWith("token-", data.pushToken);
        Assert.Contains(Server.GameServer.knownUsers[data.user_id], f => f.Key == "token" && f.Value == data.pushToken);

        // Starts again in the same folder with no wait, so the launch count of 2 and the seven
        // SKUs must come from what the first run saved.
        Program.start("menu", dir);
        Assert.Equal(2, DataController.instance.launchCount);
        Assert.Equal(7, ApplicationController.instance.syncedData.skus.Count);
        Assert.True(Game.logged("[Billing] queryInventory coins_1"));
        var second = GarnodorTools.Notification.scheduled;
        Assert.Equal(first.Count, second.Count);
        // The second launch schedules as many notifications as the first, but every one gets a new
        // id.
        Assert.DoesNotContain(second, n => first.Any(f => f.id == n.id));
    }
}
