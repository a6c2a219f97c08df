/*
 * Switches the menu between its screens: the static menuState picks the entry of screens that
 * hideActiveScreen and displayActiveScreen turn off and on, so the bonus game can hide the current
 * screen and later restore the same one.
 */
using UnityEngine;

public enum MenuState { CARSELECT }

public class MenuController : MonoBehaviour
{
    public static MenuState menuState;

    /// <summary>
    /// The screen of each menu state, in MenuState order.
    /// </summary>
    public GameObject[] screens;
    public GameObject starterPackIcon;

    static MenuController _instance;

    public static MenuController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<MenuController>();
            }
            return _instance;
        }
    }

    public void hideActiveScreen()
    {
        // CARSELECT casts to 0, so an empty screens array throws here.
        screens[(int)menuState].SetActive(false);
    }

    public void displayActiveScreen()
    {
        screens[(int)menuState].SetActive(true);
    }

    public void buttonBonusGameClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        MiniGameController.instance.display();
    }

    public void displayStarterPackIcon()
    {
        starterPackIcon.SetActive(true);
    }
}
