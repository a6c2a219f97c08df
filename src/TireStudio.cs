/*
 * Shows one model at a time from a list of names and saves a screenshot of it as that model's
 * icon. Space captures the main camera at twice the screen resolution into the model's Resources
 * folder, and the right arrow moves to the next model.
 */
using UnityEngine;
using System.IO;

public class TireStudio : MonoBehaviour {

	public string[] cars;
	public int current;
	GameObject carGO;

	bool takeScreen;
	void Start () {
		show();


	}
	
	void show(){
		if(carGO!=null){
			Destroy(carGO);
		}
		// Loads the prefab at Tires/<name>/model from Resources and places it under the carPos
		// object with zero local offset and rotation.
		carGO = Instantiate(Resources.Load("Tires/"+cars[current]+"/model") as GameObject) as GameObject;
		carGO.transform.parent = GameObject.Find("carPos").transform;
		carGO.transform.localPosition = Vector3.zero;
		carGO.transform.localEulerAngles = Vector3.zero;
	}

	void Update(){
		if(Input.GetKeyUp(KeyCode.Space)){
			takeScreenShot();
		}

		if(Input.GetKeyUp(KeyCode.RightArrow)){
			// Wraps around: with 3 entries, index 2 advances to 0.
			current = (current+1)%cars.Length;
			show();
		}	
	}

	void takeScreenShot(){

		


		// Renders at double width and height with 8x antialiasing, e.g. a 1920x1080 screen gives a
		// 3840x2160 image.
		RenderTexture tempRT = new RenderTexture(Screen.width*2, Screen.height*2, 32);
		tempRT.antiAliasing = 8;
		Camera.main.targetTexture = tempRT;
		RenderTexture.active = tempRT;
		Camera.main.Render();
		Texture2D screenShot = new Texture2D(Screen.width*2, Screen.height*2, TextureFormat.ARGB32, false);
		screenShot.ReadPixels(new Rect(0, 0, Screen.width*2, Screen.height*2),0,0 ,false);
		// The camera target and active texture are restored before the texture is destroyed, so
		// later frames render to the screen again.
		RenderTexture.active = null;
		Camera.main.targetTexture = null;
		Destroy(tempRT);
		byte[] bytes = screenShot.EncodeToPNG();
		Destroy(screenShot);
		// Overwrites the icon next to the model; the path is relative to the working directory.
		File.WriteAllBytes("Assets/Resources/Tires/"+cars[current]+"/icon.png", bytes);

	}

	void OnPostRender(){
		// Captures once per set flag, clearing it first.
		if(takeScreen){
			takeScreen = false;
			takeScreenShot();
		}


	}

	

}
