/*
 * Scatters random prefab rocks on a ring, one every 4 degrees at radius 800 to 1800, each
 * tumbling, while Update spins the ring half a degree per second.
 */
using UnityEngine;

public class AsteroidField : MonoBehaviour
{
	public GameObject[] prefabs;
	
	float torque = 50f;
	
	void Start()
	{
		float theta = 0;
		while (theta<2f*Mathf.PI) {
			float r = 800 + 1000*Random.value;
			
			int which = Random.Range(0, prefabs.Length);
			GameObject rock = GameObject.Instantiate(prefabs[which]);
			rock.transform.parent = this.transform;
			float x = r*Mathf.Sin(theta-0.5f*Mathf.PI);
			float y = -100f + Random.value*200f;
			float z = r*Mathf.Cos(theta-0.5f*Mathf.PI);
			// Gives 0.01 to 0.11, doubled below; Random.value 0.4 yields 0.1.
			float scale = (0.1f + Random.value)*0.1f;
			rock.transform.localPosition = new Vector3(x,y,z);
			rock.transform.localScale = Vector3.one*scale*2f;
			rock.AddComponent(typeof(TumbleRandomly));
			
			theta += 4*Mathf.Deg2Rad; 
		}
	}
	
	void Update()
	{
		transform.localRotation *= Quaternion.Euler(0f, 0.5f*Time.deltaTime, 0f);
	}
}
