/*
 * Shows a window announcing a free car for a number of hours. display takes the car picture from
 * MultiPlayerRenderCamera, fills the localized duration text and then shows the container; the
 * close button plays a click and hides it. The instance is found in the scene on first use and
 * cached.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class FreeCarPopupController : MonoBehaviour
{
    public GameObject container;
    public RawImage carImage;
    public Text durationLabel;

    static FreeCarPopupController _instance;

    public static FreeCarPopupController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<FreeCarPopupController>();
            }
            return _instance;
        }
    }

    public static void display(string model, int hours)
    {
        instance.carImage.texture = MultiPlayerRenderCamera.instance.getCarTexture(model);
        // freecarforhours is used as a format string, and {0} receives the hour count, e.g. 24.
        instance.durationLabel.text = string.Format(ScriptLocalization.freecarforhours, hours);
        instance.container.SetActive(true);
    }

    public void buttonCloseClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        container.SetActive(false);
    }
}
