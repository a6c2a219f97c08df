/*
 * Moves one pooled traffic car along Z while it is active, and hands it back to its
 * TrafficController once it is too far from the player's car. Setup caches the transform and marks
 * the car inactive, and must run before setSameDirection or an active Update, since both use
 * aiTransform.
 */
using UnityEngine;

public class AIController : MonoBehaviour
{
    public TrafficController trafficController;
    public Transform aiTransform;
    public Renderer[] renderers;
    public GameObject stopLights;
    public GameObject signalLights;
    public float halfLength = 2.5f;
    public bool canSwitchLane = true;
    public float despawnDistance = 200f;

    public int currentLaneIndex;
    public float speed;
    public bool isActive;
    public bool isSameDirection = true;
    public bool willSwitchLane;
    public bool didSwitchLane;
    public bool isCrashed;
    public bool canGiveScore;
    public float yRotation;
    public float currentBlinkDuration;
    public float totalBlinkDuration;

    public void Setup()
    {
        aiTransform = transform;
        isActive = false;
    }

    /// <summary>
    /// Drives along its lane at speed (km/h) and goes back to the pool once it is despawnDistance away from the player.
    /// </summary>
    void Update()
    {
        if (!isActive)
            return;

        float direction = isSameDirection ? 1f : -1f;
        // speed is in km/h; dividing by 3.6 gives metres per second, e.g. 72 km/h moves 20 units a
        // second, forward or backward on Z depending on direction.
        aiTransform.position += new Vector3(0f, 0f, direction * speed / 3.6f * Time.deltaTime);

        // Reads GameController.carController, which GameController.Awake sets. The gap counts in
        // both directions, so at the default 200 a car 201 units ahead or behind is returned to
        // the pool.
        if (Mathf.Abs(aiTransform.position.z - GameController.carController.transform.position.z) > despawnDistance)
            trafficController.makeReusable(this);
    }

    public void setSameDirection(bool sameDirection)
    {
        isSameDirection = sameDirection;
        // The world rotation is set outright, so any earlier X or Z tilt is cleared.
        aiTransform.eulerAngles = new Vector3(0f, sameDirection ? 0f : 180f, 0f);
    }

    public void switchStops(bool on)
    {
        stopLights.SetActive(on);
    }

    public void switchSignals(bool on)
    {
        signalLights.SetActive(on);
    }
}
