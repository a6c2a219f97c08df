/*
 * Covers the race scene's traffic pool, its car lookups and the steering wheel's placement, and in
 * StudioTests the scenes that save car and tire icons as PNG files. Race tests load the race scene
 * straight into a fresh data folder with a chosen game type. Studio tests set the current
 * directory to a fresh folder, because the icons are written relative to it, and read the saved
 * size back from the PNG header.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class RaceTests
{
    static TrafficController traffic { get { return TrafficController.instance; } }

    /// <summary>
    /// Sets gameType before loading so the scene is built for that mode, then runs one frame so the
    /// first cars are already placed.
    /// </summary>
    static void startRace(GameType gameType)
    {
        Host.reset(Game.newDataFolder());
        ApplicationController.gameType = gameType;
        Host.load(() => Scenes.build("race"));
        Host.frame();
    }

    [Fact]
    public void trafficFillsTheFreeLanesAheadUpToAGrowingLimit()
    {
        startRace(GameType.NORMAL);
        Assert.Equal(GameStatus.INGAME, GameController.gameStatus);
        Assert.Equal(180f, GameController.carController.cachedCarData.upgradedMaxSpeed);
        // After 30 s the limit has grown to 6, and active plus usable cars make 16 in all.
        Game.run("wait 30", "show Traffic");
        Assert.Equal(6, traffic.maxAICount);
        Assert.InRange(traffic.activeAI.Count, 3, 6);
        Assert.Equal(16, traffic.activeAI.Count + traffic.usableAI.Count);

        traffic.resetTraffic();
        Assert.Empty(traffic.activeAI);
        // Resetting parks every pooled car at z = -200 and drops the limit back to 5.
        Assert.All(traffic.usableAI, ai => Assert.Equal(new Vector3(0f, 0f, -200f), ai.transform.position));
        Assert.Equal(5, traffic.maxAICount);
    }

    [Fact]
    public void placedCarsFollowTheLaneAndSpeedRules()
    {
        startRace(GameType.NORMAL);
        ApplicationController.laneType = LaneType.TWOLANES;
        traffic.resetTraffic();
        traffic.maxAICount = 14;
        // For 600 frames, cars in lanes 0 and 1 must come towards the player at 25 to 33 without
        // switching lanes. The others go the same way at 46 to 86, which is 10 to 50 plus 36.
        for (int frame = 0; frame < 600; frame++)
        {
            Host.frame();
            foreach (AIController ai in traffic.activeAI)
            {
                Assert.True(ai.renderers.All(r => r.enabled));
                if (ai.currentLaneIndex < 2)
                    Assert.True(!ai.isSameDirection && !ai.willSwitchLane && ai.speed >= 25 && ai.speed <= 33);
                else
                    Assert.True(ai.isSameDirection && ai.speed >= 10 + 36 && ai.speed <= 50 + 36);
            }
        }
        Assert.InRange(traffic.activeAI.Count, 8, 14);
        Assert.Contains(traffic.activeAI, ai => ai.currentLaneIndex < 2);

        startRace(GameType.FREE_RIDE);
        AIController first = traffic.activeAI[0];
        Assert.InRange(first.speed, 130f, 170f);
        // Dividing the speed by 3.6 turns km/h into m/s, so 144 km/h is 40 m/s. Taking off one
        // frameTime of that travel puts the car's earlier z between 145 and 160.01.
        Assert.InRange(first.transform.position.z - first.speed / 3.6f * Host.frameTime, 145f, 160.01f);
    }

    [Fact]
    public void lookupsFindTheNearestCarAheadAndTheLowestInAnArea()
    {
        startRace(GameType.NORMAL);
        GameController.gameStatus = GameStatus.READY;
        traffic.resetTraffic();
        AIController[] cars = traffic.usableAI.Take(4).ToArray();
        float[] z = { 0f, 20f, 50f, -35f };
        // Four cars are placed by hand in lane 1 at z 0, 20, 50 and -35, while the status is
        // READY.
        for (int i = 0; i < cars.Length; i++)
        {
            cars[i].currentLaneIndex = 1;
            cars[i].transform.position = new Vector3(-2f, 0f, z[i]);
            traffic.activeAI.Add(cars[i]);
        }
        // Car 0 at z 0 gets car 1 at z 20. Car 2 at z 50, turned to the opposite direction, also
        // gets car 1. Car 3 at z -35 gets car 0.
        Assert.Same(cars[1], traffic.getNextCar(cars[0]));
        cars[2].setSameDirection(false);
        Assert.Same(cars[1], traffic.getNextCar(cars[2]));
        Assert.Same(cars[0], traffic.getNextCar(cars[3]));

        // The lane 1 lookups return car 3 (z -35) and car 0 (z 0). No car was placed in lane 2, so
        // that lookup gives null.
        Assert.Same(cars[3], traffic.getAICarInArea(1, -30f, 2f, 2.5f, -10f, 10f));
        Assert.Same(cars[0], traffic.getAICarInArea(1, -10f, 2f, 2.5f, 5f, 10f));
        Assert.Null(traffic.getAICarInArea(2, 0f, 2f, 2.5f, -10f, 10f));
    }

    [Fact]
    public void theSteeringWheelMovesToThirtyPercentOfTheScreenAtItsDepth()
    {
        startRace(GameType.NORMAL);
        Vector3 wheel = Host.path("MainCamera/Wheel").transform.position;
        // Viewport x 0.3 is 0.2 left of centre at depth 2. The height is 2·2·tan 30° ≈ 2.309 and
        // the width ≈ 2.309·1280/720 ≈ 4.105, so x ≈ -0.821.
        float expected = -0.2f * 2f * 2f * (float)Math.Tan(Math.PI / 6) * 1280f / 720f;
        Assert.Equal(expected, wheel.x, 3);
        Assert.Equal((2f, -4f), (wheel.y, wheel.z));
    }
}

public class StudioTests
{
    /// <summary>
    /// Checks the "PNG" letters of the signature, then reads width and height as big-endian ints
    /// from the IHDR data at bytes 16 and 20.
    /// </summary>
    static (int, int) pngSize(string file)
    {
        byte[] b = File.ReadAllBytes(file);
        Assert.Equal("PNG", System.Text.Encoding.ASCII.GetString(b, 1, 3));
        return (b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19], b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23]);
    }

    [Fact]
    public void theStudioShowsEachCarReadyForItsIconAndSavesIt()
    {
        Environment.CurrentDirectory = Game.newDataFolder();
        Program.start("studio");
        CarController car = GameObject.Find("carPos").transform.GetChild(0).GetComponent<CarController>();
        Assert.Equal(car.carData.availableColors[0].color, car.bodyRenderer.material.color);
        Assert.False(car.decalRenderer.enabled);
        Assert.Equal("viper_gts_tire(Clone)", car.wheels[3].GetChild(0).name);
        Assert.Equal("RF 100", car.plateLabel.text);
        Assert.False(car.shadowGameTransform.gameObject.activeSelf || car.shadowGarageTransform.gameObject.activeSelf);

        Game.run("key Space");
        // 2560x1440 is twice the 1280x720 screen size.
        Assert.Equal((2560, 1440), pngSize("viper_gts.png"));
        Game.run("key RightArrow");
        Assert.Equal("rmodena_polo(Clone)", GameObject.Find("carPos").transform.GetChild(0).name);
        // Three presses in all bring the first car back, and carPos keeps one child, so each
        // previous car is removed.
        Game.run("key RightArrow", "key RightArrow");
        Assert.Equal(1, GameObject.Find("carPos").transform.childCount);
        Assert.Equal("viper_gts(Clone)", GameObject.Find("carPos").transform.GetChild(0).name);
    }

    [Fact]
    public void theTireStudioOverwritesEachTiresIcon()
    {
        Environment.CurrentDirectory = Game.newDataFolder();
        Program.start("tirestudio");
        Game.run("key RightArrow", "key Space");
        Assert.Equal("rmodena_polo_tire(Clone)", GameObject.Find("carPos").transform.GetChild(0).name);
        Assert.Equal((2560, 1440), pngSize("Assets/Resources/Tires/rmodena_polo/icon.png"));
    }
}
