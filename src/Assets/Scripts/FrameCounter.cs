/*
 * Logs frame timing. It collects each frame's delta time, and every 500 frames it prints the
 * smoothed delta, their mean, the maximum since the last report and the first 20 samples.
 */
using UnityEngine;
using System.Collections;

public class FrameCounter : MonoBehaviour 
{
	ArrayList durs;
	float high;
	
	void Start () 
	{
		durs = new ArrayList();	
	}
	
	void Update () {
		if( Time.deltaTime > high)
			high = Time.deltaTime;
		
		durs.Add( Time.deltaTime);
		
		if( durs.Count == 500)
		{
			string s= string.Empty;
			float tot = 0f;
			for( int i = 0; i < durs.Count; i++)
			{
				if( i < 20) s+= "" + ((float)(durs[i])) + " , ";
				tot += ((float) (durs[i]));
			}
			tot /= (float)durs.Count;
			
			durs.Clear();
			
			print("SMOOTH: " + Time.smoothDeltaTime + "     AVERAGE: " + tot + "       MAX: " + high + "      SAMPLE: " + s);
			
			high = 0f;
		}
		
	}
}
