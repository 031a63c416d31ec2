/*
 * Builds a 60-rock backdrop under the scene object named AsteroidPool, in campaign mode only, and
 * keeps that parent in a static field so GetRandomMesh can hand out its meshes. Planet levels ring
 * the planet, sometimes far out, while other levels use a tighter, waving ring. Each rock gets its
 * own tinted material copy without shadows or probes.
 */
using UnityEngine;

public class AsteroidPool : MonoBehaviour
{
	/// <summary>
	/// Stays null until a campaign Start assigns it.
	/// </summary>
	private static Transform pool = null;
	
	public Material tintMaterial;
	public Color tintColor;
	
	void Start()
	{
		if(Phases.gameMode != Phases.GAMEMODE_CAMPAIGN) {
			Destroy(gameObject);
		} else if(Phases.levelType == Phases.LEVEL_TYPE_PLANET) {
			
			bool farther = false;
			// One planet level in four puts the ring at radius about 80000 instead of 80.
			if(Random.value<.25f) farther = true;
			
			Transform planet = GameObject.Find("Planet").transform;
			
			Vector3 baseScale = Vector3.one*0.02f;
			
			pool = GameObject.Find("AsteroidPool").transform;
			int i=0;
			
			float theta=0;
			float phi=0;
			float psi=0;
			float psiSpeed = Mathf.Deg2Rad*6;
			
			while(++i<=60) {
				// Radius swings 35 around its base as theta advances 1.01 per rock, and phi
				// advances 0.77 radians, so rocks spread around the ring rather than in order.
				float r = (farther? 80000f : 80f)+35*Mathf.Sin(theta);
				float x = r*Mathf.Sin(phi);
				
				// Random height between zero and the planet's height plus 500; with the planet at
				// y = -1000 that is -500 to 0.
				float y = Random.value*(planet.transform.position.y+500);
				
				float z = r*Mathf.Cos(phi);
				float scale = 0.5f + Random.value;
				
				// Loads the i-th of 60 numbered asteroid prefabs; a nonzero ReduceDetail setting
				// picks suffix 2 instead of 3.
				GameObject prefab = Resources.Load("Asteroid Assets/Asteroids Set 1/"+i+"/"+i+"_"+(PlayerPrefs.GetInt("ReduceDetail", 0)==0 ? "3" : "2")) as GameObject;
				
				GameObject rock = GameObject.Instantiate(prefab);
				rock.transform.parent = pool;
				rock.transform.localPosition = new Vector3(x,y,z);
				rock.transform.localScale = baseScale * scale;
				
				rock.AddComponent(typeof(TumbleRandomly));
				rock.AddComponent(typeof(EvasiveBackgroundoid));
				
				Renderer render = rock.GetComponentInChildren<MeshRenderer>();
				render.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				render.receiveShadows = false;
				render.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
				render.useLightProbes = false;
				
				// The texture is read before the material swap, since the fresh copy would
				// otherwise lose the rock's own texture.
				Texture defaultTexture = render.sharedMaterial.GetTexture("_MainTex");
				render.sharedMaterial = Instantiate(tintMaterial);
				render.sharedMaterial.SetFloat("_MaxRange", Mathf.Abs(planet.transform.position.y) );
				render.sharedMaterial.SetTexture("_MainTex", defaultTexture);
				render.sharedMaterial.SetColor("_TintColor", tintColor);
				render.sharedMaterial.SetFloat("_MinBrightness", 0.5f);
				render.sharedMaterial.SetFloat("_MaxBrightness", 0.1f);
				
				theta += 1.01f;
				phi += 0.77f;
				psi += psiSpeed;
			}
		} else {
			Vector3 baseScale = Vector3.one*0.02f;
			
			pool = GameObject.Find("AsteroidPool").transform;
			int i=0;
			
			float theta=0;
			float phi=0;
			float psi=0;
			float psiSpeed = Mathf.Deg2Rad*6;
			
			while(++i<=60) {
				float r = 70f+35*Mathf.Sin(theta);
				float x = r*Mathf.Sin(phi);
				
				// Height waves between -75 and -25 as psi climbs 6 degrees per rock.
				float y = -50f + 25*Mathf.Sin(psi);
				
				float z = r*Mathf.Cos(phi);
				float scale = 0.5f + Random.value;
				
				GameObject prefab = Resources.Load("Asteroid Assets/Asteroids Set 1/"+i+"/"+i+"_"+(PlayerPrefs.GetInt("ReduceDetail", 0)==0 ? "4" : "3")) as GameObject;
				
				GameObject rock = GameObject.Instantiate(prefab);
				rock.transform.parent = pool;
				rock.transform.localPosition = new Vector3(x,y,z);
				rock.transform.localScale = baseScale * scale;
				
				rock.AddComponent(typeof(TumbleRandomly));
				
				Renderer render = rock.GetComponentInChildren<MeshRenderer>();
				render.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				render.receiveShadows = false;
				render.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
				render.useLightProbes = false;
				
				Texture defaultTexture = render.sharedMaterial.GetTexture("_MainTex");
				render.sharedMaterial = Instantiate(tintMaterial);
				render.sharedMaterial.SetTexture("_MainTex", defaultTexture);
				render.sharedMaterial.SetColor("_TintColor", tintColor);
				render.sharedMaterial.SetFloat("_MinBrightness", 0.5f);
				render.sharedMaterial.SetFloat("_MaxBrightness", 0.1f);
				
				theta += 1.01f;
				phi += 0.77f;
				psi += psiSpeed;
			}
		}
	}
	
	public static Mesh GetRandomMesh()
	{
		if(pool==null || pool.childCount==0) return null;
		// Random.value is scaled by the child count and floored, so 0.5 with 60 children picks
		// child 30.
		int which = Mathf.FloorToInt(Random.value*pool.childCount);
		return pool.GetChild(which).GetComponentInChildren<MeshFilter>().sharedMesh;
	}
}
