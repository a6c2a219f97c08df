/*
 * getCarTexture loads the prefab Cars/<model>, places a copy under carPosition, has renderCamera
 * draw one frame into a new textureWidth by textureHeight RenderTexture with a 24-bit depth
 * buffer, then unhooks the texture and destroys the copy.
 */
using UnityEngine;

/// <summary>
/// Renders a car prefab into a texture for the menus' car pictures.
/// </summary>
public class MultiPlayerRenderCamera : MonoBehaviour
{
    public Camera renderCamera;
    public Transform carPosition;
    public int textureWidth = 512;
    public int textureHeight = 256;

    static MultiPlayerRenderCamera _instance;

    public static MultiPlayerRenderCamera instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<MultiPlayerRenderCamera>();
            }
            return _instance;
        }
    }

    public Texture getCarTexture(string model)
    {
        // A model with no such resource loads null, and Instantiate then throws.
        GameObject car = Instantiate(Resources.Load("Cars/" + model) as GameObject) as GameObject;
        car.transform.SetParent(carPosition, false);

        RenderTexture texture = new RenderTexture(textureWidth, textureHeight, 24);
        renderCamera.targetTexture = texture;
        renderCamera.Render();
        renderCamera.targetTexture = null;

        Destroy(car);
        return texture;
    }
}
