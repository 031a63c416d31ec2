/*
 * Keeps a camera pivot on the Player and, between keypad 1 and keypad 2, saves each rendered frame
 * of the child camera as a numbered JPEG, stopping by itself after 100 frames.
 */
using UnityEngine;
using System.IO;

public class TrackerCamera : MonoBehaviour
{	
	Transform pivot;
	Transform player;
	Camera cam;
	
	int panic;
	
	bool recording;
	int frame;
	
	void Start () 
	{		
		pivot = transform.parent;
		player = GameObject.Find ("Player").transform;	
		cam = gameObject.GetComponentInChildren<Camera>();
	}
	
	void Update () 
	{		
		if (Input.GetKeyDown (KeyCode.Keypad1))
		{			
			recording = true;
			frame = 0;
			Debug.Log ("RECORD!");
		}
		else if (Input.GetKeyDown (KeyCode.Keypad2))
		{		
			recording = false;		
			Debug.Log ("STOP!");
		}		
	}
	
	void LateUpdate ()
	{
		// Done in LateUpdate so the pivot follows the player's position after that frame's
		// movement.
		pivot.position = player.position;
	}
	
	void OnPostRender ()
	{
		if (!recording)
        {
			return; 
		}	
	
		// ReadPixels copies from the active render target, so the camera's texture must be made
		// active first.
		RenderTexture.active = cam.targetTexture; 
		
        var tex = new Texture2D (cam.targetTexture.width, cam.targetTexture.height);
        tex.ReadPixels (new Rect (0, 0, cam.targetTexture.width, cam.targetTexture.height), 0, 0);
        tex.Apply ();

        byte[] bytes = tex.EncodeToJPG ();
        // A new texture is made each recorded frame, so it is destroyed at once.
        Object.DestroyImmediate (tex);
        File.WriteAllBytes ("D:/Temp/HDRecording/FrameCap/Heckabomb " + frame + ".jpg", bytes);	
		
		frame++;
		if (frame >= 100)	
		{
			recording = false;
			Debug.Log ("AUTO STOP!");
		}
     } 	
}
