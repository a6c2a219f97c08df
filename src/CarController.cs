/*
 * Unity component that restyles one car: Awake derives cachedCarData from carData, and the setters
 * apply color, decal texture, tire models and plate text to the assigned renderers, wheels and
 * label.
 */
using UnityEngine;

public class CarController : MonoBehaviour
{
    public CarData carData;
    public CachedCarData cachedCarData;

    public string plate;
    public TextMesh plateLabel;
    public MeshRenderer bodyRenderer;
    public MeshRenderer decalRenderer;
    public Transform[] wheels;
    public Transform shadowGameTransform;
    public Transform shadowGarageTransform;

    void Awake()
    {
        cachedCarData = new CachedCarData(carData);
    }

    public void setColor(CarColor carColor)
    {
        // Renderer.material gives this renderer its own material instance, so changing its color
        // leaves other renderers sharing the original material untouched.
        bodyRenderer.material.color = carColor.color;
    }

    /// <summary>
    /// Puts the decal texture of Resources/Decals/folder on the decal renderer; with none there, no decal shows.
    /// </summary>
    public void setDecal(CarDecal decal)
    {
        Texture texture = Resources.Load("Decals/" + decal.folder) as Texture;
        decalRenderer.material.mainTexture = texture;
        // The renderer is also hidden when the loaded asset is not a Texture, since the as cast
        // then yields null.
        decalRenderer.enabled = texture != null;
    }

    /// <summary>
    /// Puts the tire model of Resources/Tires/folder on every wheel.
    /// </summary>
    public void setTires(CarTire tire)
    {
        GameObject model = Resources.Load("Tires/" + tire.folder + "/model") as GameObject;
        foreach (Transform wheel in wheels)
        {
            // Every old child is destroyed before the new tire is added, so repeated calls leave
            // one tire model per wheel.
            for (int i = wheel.childCount - 1; i >= 0; i--)
                Destroy(wheel.GetChild(i).gameObject);

            GameObject tireGO = Instantiate(model) as GameObject;
            // Passing false keeps the model's local position, rotation and scale relative to the
            // wheel.
            tireGO.transform.SetParent(wheel, false);
        }
    }

    public void setPlate(string plateText)
    {
        plate = plateText;
        plateLabel.text = plateText;
    }
}
