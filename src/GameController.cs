/*
 * Starts a race. Awake records the controller, sets READY and spawns the selected car from
 * Resources path Cars/MODEL, keeping its CarController in a static field that AIController reads.
 * Start then marks the game INGAME.
 */
using UnityEngine;

public enum GameType { NORMAL, FREE_RIDE }

public enum LaneType { ONEWAY, TWOLANES }

public enum GameStatus { READY, INGAME }

public class GameController : MonoBehaviour
{
    public static GameController instance;
    public static CarController carController;
    public static GameStatus gameStatus;

    public float freeModeSpeed = 1f;

    void Awake()
    {
        instance = this;
        gameStatus = GameStatus.READY;

        GameObject car = Instantiate(Resources.Load("Cars/" + ApplicationController.selectedCar) as GameObject) as GameObject;
        carController = car.GetComponent<CarController>();
    }

    void Start()
    {
        gameStatus = GameStatus.INGAME;
    }
}
