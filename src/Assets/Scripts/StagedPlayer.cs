/*
 * Moves this object forward at 5 units per second and, when F1 is pressed, saves a 3840x2160 PNG
 * of the main camera's render texture to disk.
 */
using UnityEngine;
using System.IO;

public class StagedPlayer : MonoBehaviour {

	// Update is called once per frame
	void Update () {
        transform.position += transform.forward * 5f * Time.deltaTime;
        if(Input.GetKeyDown(KeyCode.F1))
        {
            Camera cam = GameObject.Find("Main Camera").GetComponent<Camera>();

            int width = 3840;
            int height = 2160;

            Texture2D image = new Texture2D(width, height, TextureFormat.RGB24, false);
            // ReadPixels copies from the active RenderTexture, so the camera's target texture is
            // made active first.
            RenderTexture.active = cam.targetTexture;
            image.ReadPixels(new Rect(0f, 0f, width, height), 0, 0);
            image.Apply();
            
            byte[] bytes = image.EncodeToPNG();

            File.WriteAllBytes("D:\\temp\\Sample.png", bytes);

            // Texture2D objects are not freed by garbage collection, so the capture is destroyed
            // explicitly.
            Destroy(image);
        }
	}
}
