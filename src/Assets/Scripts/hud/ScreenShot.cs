using UnityEngine;
using System;
using System.Collections;
using System.IO;

public class ScreenShot : MonoBehaviour {
	
	int count;
	
	void Update() {
		
		if(Input.GetKeyDown("k")) {
			DoScreenShot();
		}
	}
	
	public void DoScreenShot() 
	{
		StartCoroutine(ScreenshotEncode());
	}
	
	IEnumerator ScreenshotEncode() {
		// ReadPixels needs the frame fully rendered, so the read waits for end of frame.
		yield return new WaitForEndOfFrame ();
        // create the texture and read the pixels from the screen
        Texture2D texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        texture.Apply();
		// The file name depends only on current_level, so a later shot of the same level
		// overwrites the earlier one.
		yield return 0;
 
        // encode the texture into PNG
        byte[] bytes = texture.EncodeToPNG();
 
        // save the file to the device
        File.WriteAllBytes(Application.dataPath + "/../Level_" + PlayerPrefs.GetInt("current_level", 0) + ".png", bytes);
		count += 1;
        DestroyObject(texture);
	}
}
