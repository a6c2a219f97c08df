/*
 * Runs one popup at a time: display clears earlier buttons and callbacks, fills the title and
 * message and shows container, after which each addButton appends a button under buttonsContainer
 * and puts its callback at the same position in callbacks. buttonClicked maps the clicked button
 * back to that position, plays the click sound, clears the buttons, hides the popup and only then
 * runs the callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public enum PopupButtonColor { YELLOW, GRAY }

public class PopupController : MonoBehaviour
{
    public GameObject container;
    public Text titleLabel;
    public Text messageLabel;
    public Transform buttonsContainer;
    public GameObject buttonPrefab;
    public Color yellowColor = new Color(1f, 0.8f, 0f, 1f);
    public Color grayColor = new Color(0.67f, 0.67f, 0.67f, 1f);

    private List<Action> callbacks = new List<Action>();

    static PopupController _instance;

    public static PopupController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<PopupController>();
            }
            return _instance;
        }
    }

    public static bool isOpen
    {
        get { return instance.container.activeSelf; }
    }

    public static void display(string title, string message)
    {
        instance.clearButtons();
        instance.titleLabel.text = title;
        instance.messageLabel.text = message;
        instance.container.SetActive(true);
    }

    public static void addButton(string label, Action callback, PopupButtonColor color)
    {
        GameObject button = Instantiate(instance.buttonPrefab) as GameObject;
        button.transform.SetParent(instance.buttonsContainer, false);
        button.GetComponent<Text>().text = label;
        // YELLOW gets yellowColor, and every other value gets grayColor.
        button.GetComponent<Image>().color = color == PopupButtonColor.YELLOW ? instance.yellowColor : instance.grayColor;
        instance.callbacks.Add(callback);
    }

    /// <summary>
    /// Closes the popup, then runs the button's callback, which may open the next popup.
    /// </summary>
    public void buttonClicked(GameObject buttonGO)
    {
        int index = -1;
        // Keeps the last matching child; a GameObject that is not a child leaves index at -1, and
        // the click does nothing.
        for (int i = 0; i < buttonsContainer.childCount; i++)
            if (buttonsContainer.GetChild(i).gameObject == buttonGO)
                index = i;
        if (index < 0)
            return;

        // Read before clearButtons empties the list; a null callback just closes the popup.
        Action callback = callbacks[index];
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        clearButtons();
        container.SetActive(false);

        if (callback != null)
            callback();
    }

    void clearButtons()
    {
        for (int i = buttonsContainer.childCount - 1; i >= 0; i--)
            Destroy(buttonsContainer.GetChild(i).gameObject);
        callbacks.Clear();
    }
}
