/*
 * Off Android it loads the Startup scene at once. On Android it gets the expansion path; if there
 * is none, it shows an error and stays. If the main OBB is missing, it requests the download and
 * fades out the shade. Prestart then polls every 0.5 s until the main OBB path exists, then until
 * a resource loads, before loading Startup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PreStartup : MonoBehaviour {
		
	string expPath;
	string mainPath;
	string patchPath;
	TextMesh status;
	WWW www;
	Renderer shade;
	
	void Start() {
		if(Application.platform != RuntimePlatform.Android || !GooglePlayDownloader.RunningOnAndroid()) {
			Log("Prestart skipped. Not running on Android. (plat: " + Application.platform.ToString() + ")");
			Startup();
			return;
		}
				
		expPath = GooglePlayDownloader.GetExpansionFilePath();
		if(expPath == null) {
			Status("External storage unavailable!");
		} else {
			string mainObb = GooglePlayDownloader.GetMainOBBPath(expPath);
			string patchObb = GooglePlayDownloader.GetPatchOBBPath(expPath);
			Log("Expansion path: " + expPath + "\nMain OBB: " + mainObb + "\nPatch OBB: " + patchObb);
			if(mainObb == null) {
				Log("Starting OBB fetch");
				StartCoroutine("Reveal");
				GooglePlayDownloader.FetchOBB();
			} 
			StartCoroutine("Prestart");			
		}
	}
	
	void Startup() {
		Application.LoadLevel("Startup");
	}
	
	IEnumerator Reveal() {
		// Waits one frame before looking up Shade; alpha then falls from 1 to 0 over about a
		// second.
		yield return true;
		if(shade == null) shade = GameObject.Find("Shade").GetComponent<Renderer>();
		float alpha = 1f;
		while(alpha > 0) {
			alpha -= Time.deltaTime;
			shade.material.SetFloat("_Alpha", alpha);
			yield return true;
		}
	}
	
	IEnumerator Prestart() {
		
		do 
		{
			yield return new WaitForSeconds(0.5f);
			mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
			Status("DOWNLOADING 400MB");
		} while(mainPath == null); 
		Log("Fetch finished. Main OBB: " + mainPath);
		
		Status("LAUNCHING");
		Texture tex = null;
		do 
		{
			yield return new WaitForSeconds(0.5f);
			// A successful load of this texture is treated as proof that resources can be read.
			tex = Resources.Load("Textures/cursor") as Texture;
		} while(tex == null);
		Log("Tested resource fetch from OBB: OK");
		
		Startup();
	}
	
	void Status(string s) {
		if(status == null) status = GameObject.Find("Status").GetComponent<TextMesh>();
		status.text = s;
	}
	
	void Log(string s) {
		Debug.Log(s);
	}
}
