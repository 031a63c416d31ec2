/*
 * Animates a title logo: three rings spinning at fixed rates, a fan of spars that turn and pulse,
 * and a looping shader effect, all faded by one shared alpha. Start finds the child parts and,
 * outside the prestartup level, the news feed, the shades and TitleCamera. Update works out
 * alphaLerp from the level and camera state, then tints every part from the shared col, whose
 * alpha is rewritten before each use.
 */
using UnityEngine;

public class TitleLogo : MonoBehaviour {

	Renderer logo;
	Transform ring1;
	Transform ring2;
	Transform ring3;	
	float a1;
	float a2;
	float a3;
	
	Transform sparNode;
	Transform[] spars;
	float[] sparAngles;
	float[] sparSpeeds;
	float[] sparScales;
	Vector3[] sparBaseScales;
	
	TitleCamera cameraLogic;	
	/// <summary>
	/// Shared fade from 0 to 1; the logo's _Alpha and every tint scale with it.
	/// </summary>
	float alphaLerp;
	Color col = new Color (0.5f, 0.5f, 0.5f, 0.5f);				
	float effect = -2f;
	
	TextMesh feedText;
	Renderer feedShade;	
	Renderer playerNameShade;
	
	void Start () 
	{			
		// In prestartup the scene objects below are never looked up, which is why Update returns
		// before it reaches them.
		if (Application.loadedLevelName.Equals ("prestartup"))
		{
			//..nothing
		}
		else
		{	
			// Narrower screens shift the logo: an aspect up to 1.4 uses x 1.8, up to 1.7 uses x
			// 2.6, and wider screens keep the scene position.
			if (Camera.main.aspect <= 1.4)
			{
				transform.localPosition = new Vector3 (1.8f, 2.5f, 1f);
			}
			else if (Camera.main.aspect <= 1.7)
			{
				transform.localPosition = new Vector3 (2.6f, 2.5f, 1f);
			}
		
			feedText = GameObject.Find ("NewsFeed").GetComponent<TextMesh> ();	
			feedShade = GameObject.Find ("FeedShade").GetComponent<Renderer> ();
			playerNameShade = GameObject.Find ("PlayerNameShade").GetComponent<Renderer> ();
				
			cameraLogic = Camera.main.gameObject.GetComponent<TitleCamera> ();
		}
		
		logo = transform.FindChild ("Title").GetComponent<Renderer> ();		
		
		ring1 = transform.FindChild("TitleRing1");
		ring2 = transform.FindChild("TitleRing2");
		ring3 = transform.FindChild("TitleRing3");		
		
		a1 = 360f * Random.value;
		a2 = 360f * Random.value;
		a3 = 360f * Random.value;
		
		sparNode = transform.FindChild ("Spars");
		spars = new Transform[sparNode.childCount];
		sparAngles = new float[sparNode.childCount];
		sparSpeeds = new float[sparNode.childCount];
		sparScales = new float[sparNode.childCount];
		sparBaseScales = new Vector3[sparNode.childCount];
		int i = -1;
		while (++i < spars.Length) 
		{
			spars[i] = sparNode.transform.GetChild(i);
			// Spars start evenly spaced, so 8 children sit 45 degrees apart. Speeds alternate in
			// sign: i=0 gives 3 and then -3, i=1 gives about 5.1.
			sparAngles[i] = i * (360f / spars.Length);
			sparSpeeds[i] = 3f + 2.5f * Mathf.Sin (i);
			if (i % 2 == 0)
			{
				sparSpeeds[i] = -sparSpeeds[i];
			}
			sparScales[i] = 0f;
			sparBaseScales[i] = new Vector3 (6f, 0.25f, 0.25f);
			if (Random.value >= 0.67f)
			{
				sparBaseScales[i].Set (6f, 0.50f, 0.50f);
			}
		}
	}
	
	void Update () 
	{		
		// Prestartup fades in over one second, other non-title levels show fully, and the title
		// fades over 0.2 seconds, hiding while the camera moves or is off page 1.
		if (Application.loadedLevelName.Equals ("prestartup"))
		{
			alphaLerp = Mathf.Min (1f, alphaLerp + Time.deltaTime);
		}
		else if (!Application.loadedLevelName.Equals ("title"))
		{
			alphaLerp = 1f;
		}
		else if (cameraLogic.IsTransitioning () || !(cameraLogic.CurrentPage () == 1))
		{
			alphaLerp = Mathf.Max (0f, alphaLerp - 5f * Time.deltaTime);
		}
		else
		{
			alphaLerp = Mathf.Min (1f, alphaLerp + 5 * Time.deltaTime);
		}
		
		col.r = 0.5f;
		col.g = 0.5f;
		col.b = 0.5f;
		
		col.a = alphaLerp * 0.5f;
		logo.material.SetFloat ("_Alpha", alphaLerp);
		
		col.a = alphaLerp * 0.375f;
		ring1.GetComponent<Renderer>().material.SetColor ("_TintColor", col);
		ring2.GetComponent<Renderer>().material.SetColor ("_TintColor", col);
		ring3.GetComponent<Renderer>().material.SetColor ("_TintColor", col);
		
		col.a = alphaLerp * 0.25f;
		// effect loops from -2 to 2 every eight seconds; the clamped SmoothStep holds 0 for four
		// seconds, ramps over two, then holds 1 for two.
		effect += 0.5f * Time.deltaTime;
		if (effect > 2f)
		{
			effect = -2f;
		}	
		logo.material.SetFloat ("_Effect", Mathf.SmoothStep (0f, 1f, Mathf.SmoothStep (0f, 1f, effect)));
				
		a1 += 1.3f * Time.deltaTime;
		a2 -= 2.7f * Time.deltaTime;
		a3 += 3.1f * Time.deltaTime;		
				
		ring1.transform.localRotation = Quaternion.Euler (0f, 0f, a1);
		ring2.transform.localRotation = Quaternion.Euler (0f, 0f, a2);
		ring3.transform.localRotation = Quaternion.Euler (0f, 0f, a3);
		
		int i = -1;
		while (++i < spars.Length) 
		{
			// As sparScales grows at a tenth of the spin speed, alpha swings between 0.01 and 0.79
			// and scale between 0.2 and 1.0 of the base.
			col.a = (0.4f + 0.39f * Mathf.Sin (sparScales[i])) * (alphaLerp);
			spars[i].GetComponent<Renderer>().material.SetColor ("_TintColor", col);	
			spars[i].transform.localRotation = Quaternion.Euler (0f, 0f, sparAngles[i]);			
			spars[i].transform.localScale = sparBaseScales[i] * (0.6f + 0.4f * Mathf.Sin (sparScales[i]));
		
			sparAngles[i] += (5f + Mathf.Cos (i)) * sparSpeeds[i] * Time.deltaTime;										
			sparScales[i] += sparSpeeds[i] * 0.1f * Time.deltaTime;
		}	
		
		//Title screen only begins here !
		if (Application.loadedLevelName.Equals ("prestartup"))
		{
			return;
		}			
		
		// The feed text is fully transparent when empty; both shades reuse its alpha in black.
		if (feedText.text == string.Empty)
		{
			col.a = 0f;
		}
		else
		{
			col.a = alphaLerp * 0.5f;
		}
		feedText.color = col;
		
		col.r = 0f;
		col.g = 0f;
		col.b = 0f;
		feedShade.material.SetColor ("_TintColor", col);
		playerNameShade.material.SetColor ("_TintColor", col);
	
	}
}
