/*
 * Shows and hides a loading window through static calls, finding the controller in the scene on
 * first use. If the cached object is destroyed, Unity's null check is true and the controller is
 * looked up again.
 */
using UnityEngine;

public class LoadingController : MonoBehaviour
{
    public GameObject container;

    static LoadingController _instance;

    public static LoadingController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<LoadingController>();
            }
            return _instance;
        }
    }

    public static void display()
    {
        instance.container.SetActive(true);
    }

    public static void hide()
    {
        instance.container.SetActive(false);
    }
}
