/*
 * Opens and closes the bonus game: display hides the menu's current screen and then shows
 * container, and buttonBackClicked hides container and shows again the screen picked by the
 * unchanged MenuController.menuState.
 */
using UnityEngine;

public class MiniGameController : MonoBehaviour
{
    public GameObject container;
    public bool isBusy;

    static MiniGameController _instance;

    public static MiniGameController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<MiniGameController>();
            }
            return _instance;
        }
    }

    public static bool isOpen
    {
        get { return instance.container.activeSelf; }
    }

    public void display()
    {
        MenuController.instance.hideActiveScreen();
        container.SetActive(true);
    }

    public void buttonBackClicked()
    {
        container.SetActive(false);
        MenuController.instance.displayActiveScreen();
    }
}
