/*
 * Spawns and recycles AI traffic cars ahead of the player and answers lane queries for the AI.
 * Cars are pooled: children of this object start in usableAI, placeCar moves one to activeAI and
 * positions it, and makeReusable parks it and moves it back. Update spawns when the active count
 * is under maxAICount and the spawn interval has passed, picking a random lane, car and distance
 * and checking for room first. Outside free ride a coroutine raises maxAICount over time.
 * getNextCar and getAICarInArea search activeAI by lane and z position.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;

public class TrafficController : MonoBehaviour
{
    private static TrafficController _instance;
    public int maxAICount = 5;
    public float AISpawnInterval = 0.4f;
    /// <summary>
    /// Spawn distance ahead of the player, chosen uniformly between these two values.
    /// </summary>
    private float minSpawnDistance = 145f;
    private float maxSpawnDistance = 160f;

    /// <summary>
    /// placeCar and makeReusable move cars between these two lists.
    /// </summary>
    public List<AIController> activeAI;
    public List<AIController> usableAI;
    /// <summary>
    /// Indexed by lane, 0 to 3 in the spawn code.
    /// </summary>
    public float[] lanePositions;
    private float nextAISpawnTime;
    private CarController carController;
    private float minSpeed;
    private float maxSpeed;

    public static TrafficController instance
    {
        get
        {
            if (!_instance)
            {
                _instance = FindObjectOfType<TrafficController>();
            }
            return _instance;
        }
    }

    void Start()
    {
        // Reads the player car from GameController, which must already be set when Start runs.
        carController = GameController.carController;

        if (ApplicationController.gameType != GameType.FREE_RIDE)
        {
            StartCoroutine(increaseMaxAICount());
        }

        // Every direct child is expected to carry an AIController and joins the pool.
        for (int i = 0; i < transform.childCount; i++)
        {
            AIController ai = transform.GetChild(i).GetComponent<AIController>();
            usableAI.Add(ai);
            ai.trafficController = this;
            ai.Setup();
        }

        if (ApplicationController.gameType == GameType.FREE_RIDE)
        {
            // Free ride speeds follow the player's upgraded top speed, e.g. 200 with freeModeSpeed
            // 0.5 gives a factor of 0.8, so 160, and a range of 110 to 150.
            minSpeed = (carController.cachedCarData.upgradedMaxSpeed * (GameController.instance.freeModeSpeed * 0.4f + 0.6f)) - 50f;
            maxSpeed = (carController.cachedCarData.upgradedMaxSpeed * (GameController.instance.freeModeSpeed * 0.4f + 0.6f)) - 10f;
        }
        else
        {
            // Other modes use a fifth of top speed plus an offset, e.g. 200 gives 50 to 90.
            minSpeed = 10f + (carController.cachedCarData.upgradedMaxSpeed / 5f);
            maxSpeed = 50f + (carController.cachedCarData.upgradedMaxSpeed / 5f);
        }

        resetTraffic();

    }

    public void resetTraffic()
    {

        // Iterates backwards because makeReusable removes each car from activeAI.
        for (int i = activeAI.Count - 1; i >= 0; i--)
        {
            makeReusable(activeAI[i]);
        }
        // Zero lets the next spawn happen as soon as there is room.
        nextAISpawnTime = 0;

        if (ApplicationController.gameType != GameType.FREE_RIDE)
        {
            // Free ride keeps its current limit.
            maxAICount = 5;
        }
    }

    /// <summary>
    /// Every 25 seconds adds one to the limit; above 14 it drops back to 6, so from 5 it goes 6, 7
    /// and on to 14, then cycles 6 to 14.
    /// </summary>
    IEnumerator increaseMaxAICount()
    {
        while (true)
        {
            yield return new WaitForSeconds(25f);
            maxAICount++;
            if (maxAICount > 14)
            {
                maxAICount = 6;
            }
        }
    }

    void Update()
    {
        if (GameController.gameStatus != GameStatus.INGAME)
        {
            return;
        }

        // At most one spawn attempt per frame; a failed attempt leaves nextAISpawnTime unchanged,
        // so it retries next frame.
        if (activeAI.Count < maxAICount && Time.time > nextAISpawnTime)
        {
            // Integer Random.Range excludes the upper bound, so lanes are 0 to 3.
            int rand = Random.Range(0, 4);
            int randForCar = Random.Range(0, usableAI.Count);
            float randomDistance = Random.Range(minSpawnDistance, maxSpawnDistance);
            if (isPositionSuitable(rand, carController.transform.position.z + randomDistance, usableAI[randForCar]))
            {
                nextAISpawnTime = Time.time + AISpawnInterval;
                placeCar(usableAI[randForCar], rand, Random.Range(minSpeed, maxSpeed), randomDistance);
            }
        }
    }

    private void placeCar(AIController ai, int laneIndex, float speed, float distance)
    {
        // Moving lists first makes the car count toward maxAICount immediately.
        usableAI.Remove(ai);
        activeAI.Add(ai);
        ai.currentLaneIndex = laneIndex;
        ai.transform.position = new Vector3(lanePositions[laneIndex], 0, carController.transform.position.z + distance);

        // Oncoming cars in lanes 0 and 1 never switch lane and have their speed clamped to 25..33.
        if (ApplicationController.laneType == LaneType.TWOLANES && laneIndex < 2)
        {
            //force opposite traffic in 2-lanes
            ai.willSwitchLane = false;
            ai.setSameDirection(false);
            ai.speed = Mathf.Clamp(speed, 25, 33);
        }
        else
        {
            ai.speed = speed;
            ai.setSameDirection(true);
            // Random.Range(0, 5) == 0 gives a one in five chance for cars able to switch.
            if (ai.canSwitchLane && Random.Range(0, 5) == 0)
            {
                ai.willSwitchLane = true;
            }
            else
            {
                ai.willSwitchLane = false;
            }
        }

        // State is reset before isActive is set, so the car starts clean.
        resetAI(ai);

        ai.isActive = true;
    }

    /// <summary>
    /// Clears crash, lane-switch, rotation, blink and scoring state, re-enables renderers and turns
    /// stops and signals off, so a reused car starts like a new one.
    /// </summary>
    private void resetAI(AIController ai)
    {
        ai.didSwitchLane = false;
        ai.isCrashed = false;
        ai.yRotation = 0f;
        ai.currentBlinkDuration = 0;
        ai.totalBlinkDuration = 0;
        ai.canGiveScore = true;
        for (int i = 0, len = ai.renderers.Length; i < len; i++)
        {
            ai.renderers[i].enabled = true;
        }
        ai.switchStops(false);
        ai.switchSignals(false);
    }


    /// <summary>
    /// Returns the nearest active car in the same lane in front along this car's direction: higher
    /// z for same-direction cars, lower z for oncoming ones. The strict comparison excludes the car
    /// itself, cars 10000 or more away are ignored, and null means none.
    /// </summary>
    public AIController getNextCar(AIController thisCar)
    {

        int laneIndex = thisCar.currentLaneIndex;
        float zPosition = thisCar.aiTransform.position.z;
        float distanceToMin = 10000;
        AIController nextAI = null;
        float otherZPosition = 0;
        for (int x = 0; x < activeAI.Count; x++)
        {
            if (activeAI[x].currentLaneIndex == laneIndex)
            {
                otherZPosition = activeAI[x].aiTransform.position.z;
                if (thisCar.isSameDirection)
                {
                    if (otherZPosition > zPosition && otherZPosition - zPosition < distanceToMin)
                    {
                        distanceToMin = otherZPosition - zPosition;
                        nextAI = (activeAI[x]);
                    }
                }
                else
                {
                    if (otherZPosition < zPosition && zPosition - otherZPosition < distanceToMin)
                    {
                        distanceToMin = zPosition - otherZPosition;
                        nextAI = (activeAI[x]);
                    }
                }
            }
        }

        return nextAI;
    }

    /// <summary>
    /// Scans a lane for cars overlapping an area measured from a reference car's front, or from its
    /// back when begin is negative. Example: firstCarZ 100, frontLength 3, halfLength 2, begin -5,
    /// end 20 gives an area from 93 to 123; a car at 120 with halfLength 2 spans 118 to 122 and
    /// matches.
    /// </summary>
    public AIController getAICarInArea(int laneIndex, float firstCarZ, float frontLength, float halfLength, float begin, float end)
    {
        float firstCarFrontZ = firstCarZ + frontLength;
        float firstCarBackZ = firstCarZ - halfLength;
        float areaEnd = firstCarFrontZ + end;
        float areaBegin = begin >= 0 ? firstCarFrontZ + begin : firstCarBackZ + begin;
        float closestAIBackZ = -1;
        AIController closestAI = null;
        float otherCarZ = 0;
        float otherCarFrontZ;
        float otherCarBackZ;
        for (int x = 0; x < activeAI.Count; x++)
        {
            if (activeAI[x].currentLaneIndex == laneIndex)
            {
                otherCarZ = activeAI[x].transform.position.z;
                otherCarFrontZ = otherCarZ + activeAI[x].halfLength;
                otherCarBackZ = otherCarZ - activeAI[x].halfLength;
                if (areaBegin <= otherCarFrontZ &&
                    areaEnd >= otherCarBackZ)
                {
                    // Among overlapping cars the one with the smallest back z wins; the null check
                    // accepts the first match.
                    if (closestAI == null ||
                        otherCarBackZ < closestAIBackZ)
                    {
                        closestAIBackZ = otherCarBackZ;
                        closestAI = activeAI[x];
                    }
                }
            }
        }

        return closestAI;
    }

    /// <summary>
    /// The candidate spans positionZ plus or minus its halfLength and is rejected if it comes
    /// within 15 units of any active car in that lane. Example: at 300 with halfLength 2 it spans
    /// 298 to 302; a car at 315 spans 313 to 317 and blocks it, while one at 320 spans 318 to 322
    /// and does not, since 302 &lt; 303.
    /// </summary>
    private bool isPositionSuitable(int laneIndex, float positionZ, AIController ai)
    {
        float frontZ;
        float backZ;
        if (laneIndex < 2 && ApplicationController.laneType == LaneType.TWOLANES)
        {
            frontZ = positionZ + ai.halfLength;
            backZ = positionZ - ai.halfLength;
        }
        else
        {
            frontZ = positionZ + ai.halfLength;
            backZ = positionZ - ai.halfLength;
        }
        //to prevent placing the car on an active AI car.

        float otherCarZ;
        float otherCarFrontZ;
        float otherCarBackZ;

        for (int x = 0; x < activeAI.Count; x++)
        {
            if (activeAI[x].currentLaneIndex == laneIndex)
            {
                otherCarZ = activeAI[x].transform.position.z;
                if (laneIndex < 2 && ApplicationController.laneType == LaneType.TWOLANES)
                {
                    otherCarFrontZ = otherCarZ + activeAI[x].halfLength;
                    otherCarBackZ = otherCarZ - activeAI[x].halfLength;
                }
                else
                {
                    otherCarFrontZ = otherCarZ + activeAI[x].halfLength;
                    otherCarBackZ = otherCarZ - activeAI[x].halfLength;
                }
                if (backZ <= otherCarFrontZ + 15f &&
                    frontZ >= otherCarBackZ - 15f)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Parks the car at z -200, marks it inactive and returns it to the pool; it is virtual, so
    /// subclasses can override it.
    /// </summary>
    public virtual void makeReusable(AIController ai)
    {
        ai.transform.position = new Vector3(0f, 0f, -200f);
        ai.isActive = false;
        activeAI.Remove(ai);
        usableAI.Add(ai);
    }
}
