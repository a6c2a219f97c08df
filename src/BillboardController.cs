/*
 * Shows the first exit app from the synced data on a billboard, with its image and a shortened
 * name. The billboard refreshes on Start and whenever SyncedData raises settingsReady or
 * exitAppsChanged. It is hidden when there are no exit apps. Clicking it opens that app's URL, but
 * only on the car select menu, with the camera turned toward it and the store closed.
 */
using UnityEngine;

public class BillboardController : MonoBehaviour
{
    static string textureHash = string.Empty;
    static Texture2D texture;
    public GameObject billboard;
    public BoxCollider boxCollider;
    public MeshRenderer meshRenderer;
    public TextMesh textMesh;

    void Start()
    {
        updateTexture();
    }

	void OnEnable()
	{
        SyncedData.settingsReady += updateTexture;
        SyncedData.exitAppsChanged += updateTexture;
	}

	void OnDisable()
	{
        SyncedData.settingsReady -= updateTexture;
        SyncedData.exitAppsChanged -= updateTexture;
	}

    /// <summary>
    /// Returns early without changing anything when the first entry lacks an image or a name. Image
    /// slot 1 of the mesh materials holds the picture, so the renderer needs at least two
    /// materials.
    /// </summary>
    void updateTexture()
    {
        if (ApplicationController.instance.syncedData.exitApps.Count > 0)
        {
            if (ApplicationController.instance.syncedData.exitApps[0].image == null || ApplicationController.instance.syncedData.exitApps[0].name == null)
                return;

            // Compares the stored hash with the MD5 of the image string. When they differ, the
            // image is loaded through the cache helper, and its callback swaps the texture and
            // shows the billboard only if a texture arrived.
            if (textureHash != Utilities.md5(ApplicationController.instance.syncedData.exitApps[0].image))
            {
                Utilities.loadImageWithCache(ApplicationController.instance.syncedData.exitApps[0].image, this, delegate(Texture2D tex)
                {
                    if (tex != null)
                    {
                        meshRenderer.materials[1].mainTexture = tex;
                        meshRenderer.materials[1].mainTexture.anisoLevel = 5;

                        billboard.SetActive(true);
                        boxCollider.enabled = true;
                    }
                });
            }
            else if (texture != null)
            {
                meshRenderer.materials[1].mainTexture = texture;
                
                billboard.SetActive(true);
                boxCollider.enabled = true;
            }
            else
            {
                return;
            }
            
            // Caps the label at 25 characters: a 40-character name keeps its first 25, and a
            // 10-character name stays whole. On the load path this runs right away, before the
            // callback fires.
            textMesh.text = ApplicationController.instance.syncedData.exitApps[0].name.Substring(0, Mathf.Min(25, ApplicationController.instance.syncedData.exitApps[0].name.Length));
        }
        else
        {
            billboard.SetActive(false);
            boxCollider.enabled = false;
        }
    }
    
    void OnMouseDown()
    {
        if (MenuController.menuState == MenuState.CARSELECT)
        {
            // Unity reports yaw from 0 to 360, and both bounds are exclusive. So a yaw of 180
            // counts as facing the billboard, while 90 or 250 does not.
            if (107 < Camera.main.transform.eulerAngles.y && Camera.main.transform.eulerAngles.y < 247)
            {
                if (!StoreController.isOpen)
                    Application.OpenURL(ApplicationController.instance.syncedData.exitApps[0].url);
            }
        }
    }
}
