/*
 * Carries a group of spawner prefabs that rides along with the planet at a fixed offset and
 * releases them once its y position reaches zero. Start records the offset from the "Planet"
 * object, and removes the wave when the planet's closingSpeed is zero. Update keeps the wave in
 * place until EnactWave has run once, then schedules the wave's destruction. EnactWave
 * instantiates every spawner, stretching the list when Phases.weaponLag exceeds 1, and groups
 * GSpiro spawns into a leader with two followers. For SmartMine waves it then lays the spawns out
 * in one of several shapes on the x-z plane and rotates the whole layout by a random angle.
 */
using UnityEngine;
using System.Collections;

public class Wave : MonoBehaviour {
	
	public GameObject[] spawners;
	public Color color;
	private Transform planet;
	private bool enacted;
	private Vector3 planetOffset, safeStart=new Vector3(-1000,0,-1000);

	// Use this for initialization
	void Start () {
		planet = GameObject.Find("Planet").transform;
		if(planet.GetComponent<Planet>().closingSpeed==0){
			// Destroy only takes effect at the end of the frame, so the offset line below still
			// runs.
			Destroy(gameObject);
		}
		planetOffset = transform.position-planet.position;
	}
	
	// Update is called once per frame
	void Update () {
		if(!enacted){
			transform.position = planet.position+planetOffset;
			if(transform.position.y>=0){
				EnactWave();
				enacted=true;
			}
		}else{
			Destroy(gameObject, 5f);
		}
	}

	public void EnactWave(){
		// Past the play phase nothing spawns, and Update still marks the wave as enacted, so it
		// never tries again.
		if(Phases.phase>Phases.PHASE_PLAY){
			return;
		}
		GetComponent<AudioSource>().Play();
		int spiroPair=0;
		GameObject spiroLeader=null;
		if(Phases.weaponLag>1){
			// The list is padded with repeats of the last spawner: 4 spawners with weaponLag 1.5
			// give 6 entries, the last three being the fourth spawner.
			GameObject[] enlargedSpawners = new GameObject[Mathf.CeilToInt(spawners.Length*Phases.weaponLag)];
			int i=-1;
			while(++i<enlargedSpawners.Length){
				enlargedSpawners[i] = spawners[Mathf.Min(i, spawners.Length-1)]; 
			}
			spawners = enlargedSpawners;
		}


		ArrayList spawns = new ArrayList();
		GameObject g=null;
		foreach(GameObject spawner in spawners){
			spawns.Add(Instantiate(spawner));
			// This moves the wave object itself, not the new spawn.
			transform.position = safeStart;
			// The first GSpiro becomes the leader, and the next two are linked to it with slot 0
			// and slot 1. The leader then resets, so the fourth GSpiro starts a new group.
			if(spawner.name.StartsWith("GSpiro")){
				if(spiroLeader==null){
					spiroLeader = (GameObject)spawns[spawns.Count-1];
				}else{
					if(spiroPair<2){
						((GameObject)spawns[spawns.Count-1]).GetComponent<Gidrah>().SetLeader(spiroLeader.GetComponent<Gidrah>(), spiroPair);
						if(++spiroPair>=2){
							spiroPair = 0;
							spiroLeader=null;
						}
					}
				}
			}
		}

		if(name.StartsWith("SmartMine")){
			// Random.value can be 1, and scaling by 7.999 keeps the floor within 0 to 7.
			float type = Mathf.FloorToInt(Random.value*7.999f);
			// A name containing Mine6 always gets the plain circle, whatever type was rolled.
			if(name.Contains("Mine6")){
				SM_Simple(spawns);
			}else if(type==0){
				SM_Smile(spawns);
			}else if(type==1){
				SM_Square(spawns);
			}else if(type==2){
				SM_SplitEllipses(spawns);
			}else if(type==3){
				SM_Dot(spawns);
			}else if(type==4){
				SM_Cross(spawns);
			}else if(type==5){
				SM_Outer(spawns);
			}else if(type==6){
				SM_Threes(spawns);
			}else if(type==7){
				SM_Sixes(spawns);
			}

			//global rotation
			float angularOffset = Mathf.PI*2*Random.value;
			int i=-1;
			while(++i<spawns.Count){
				g = (GameObject)spawns[i];
				float x = g.transform.position.x;
				float z = g.transform.position.z;
				// The angle is measured from +z toward +x, matching the Sin-for-x and Cos-for-z
				// layouts. The radius includes y, which is flattened to 0 afterwards.
				float a = Mathf.Atan2(x,z);
				float radius = g.transform.position.magnitude;
				a+=angularOffset;
				x=Mathf.Sin(a)*radius;
				z=Mathf.Cos(a)*radius;
				g.transform.position = new Vector3(x, 0, z);
			}
		}
	}

	private void SM_Simple(ArrayList spawns){
		int spawnCount=spawns.Count;
		float radius = 25f;
		float angle = 0;
		// Spaces the spawns evenly on a circle of radius 25: 4 spawns land at (0,0,25), (25,0,0),
		// (0,0,-25) and (-25,0,0).
		float angleFactor = Mathf.PI*2.0f/spawnCount;
		GameObject g;
		int i=-1;
		while(++i<spawnCount){
			g = (GameObject)spawns[i];
			float x = radius*Mathf.Sin(angle);
			float z = radius*Mathf.Cos(angle);
			angle+=angleFactor;
			g.transform.position = new Vector3(x, 0, z);
		}
	}

	private void SM_Smile(ArrayList spawns){
		int spawnCount=spawns.Count;
		float radius = 30f;
		float angle = 0;
		float angleFactor = Mathf.PI*2.0f/spawnCount;
		int half=spawnCount/2;
		GameObject g;
		int i=-1;
		while(++i<spawnCount){
			// The first half of the spawns sits at radius 30 and the rest at radius 15, each group
			// following its own part of the turn.
			if(i==half){
				radius/=2;
			}
			g = (GameObject)spawns[i];
			float x = radius*Mathf.Sin(angle);
			float z = radius*Mathf.Cos(angle);
			angle+=angleFactor;
			g.transform.position = new Vector3(x, 0, z);
		}
	}
	
	private void SM_Square(ArrayList spawns){
		int quarter = spawns.Count/4;
		// Counts that are not a multiple of 4 fall back to SM_Smile.
		if(quarter*4!=spawns.Count){
			SM_Smile(spawns);
			return;
		}
		GameObject g;
		int i = 0;
		float left = -20f;
		float top = -20f;
		// With 8 spawns, quarter is 2 and the step is 20, so each side places points at -20 and 0.
		// The ±1 margins stop each side short of the next corner, where the following side begins.
		float edgeStep = 40f/quarter;
		while(left+1<20){
			g = (GameObject)spawns[i++];
			g.transform.position = new Vector3(left, 0, top);
			left+=edgeStep;
		}
		left = 20f;
		while(top+1<20){
			g = (GameObject)spawns[i++];
			g.transform.position = new Vector3(left, 0, top);
			top+=edgeStep;
		}
		top = 20f;
		while(left-1>-20){
			g = (GameObject)spawns[i++];
			g.transform.position = new Vector3(left, 0, top);
			left-=edgeStep;
		}
		left = -20f;
		while(top-1>-20){
			g = (GameObject)spawns[i++];
			g.transform.position = new Vector3(left, 0, top);
			top-=edgeStep;
		}
	}

	private void SM_SplitEllipses(ArrayList spawns){
		float spawnCount=spawns.Count;
		float angle = 0;
		float angleFactor = Mathf.PI*2.0f/spawnCount;
		float half = spawnCount/2f;
		GameObject g;
		int i=0;
		int j=-1;
		while(++j<spawnCount){
			g = (GameObject)spawns[i++];
			// The 35-by-15 ellipse is pushed 10 units further out in x on each side, splitting it
			// into two halves. A point with x exactly 0 is pushed by the sign of z instead.
			float x = 35f*Mathf.Sin(angle);
			float z = 15f*Mathf.Cos(angle);
			if(x<0){
				x-=10f;
			}else if(x>0){
				x+=10f;
			}else if(z<0){
				x-=10f;
			}else if(z>0){
				x+=10f;
			}
			angle+=angleFactor;
			g.transform.position = new Vector3(x, 0, z);
		}
	}

	private void SM_Dot(ArrayList spawns){
		float orientation = Random.value*Mathf.PI*2;
		// The layout is a ring of radius 15 centred on a random point 25 units from the origin.
		float midX = 25*Mathf.Sin(orientation);
		float midZ = 25*Mathf.Cos(orientation);
		float spawnCount = spawns.Count;
		float step = (Mathf.PI*2)/spawnCount;
		float half = spawnCount/2;
		orientation=0;
		GameObject g;
		int i=0;
		int j=-1;
		while(++j<spawnCount){
			g = (GameObject)spawns[i++];
			float x = midX + 15*Mathf.Sin(orientation);
			float z = midZ + 15*Mathf.Cos(orientation);
			orientation+=step;
			g.transform.position = new Vector3(x, 0, z);
		}
	}

	private void SM_Cross(ArrayList spawns){
		int quarter = spawns.Count/4;
		if(quarter*4!=spawns.Count){
			SM_Smile(spawns);
			return;
		}
		GameObject g;
		int i = 0;
		float step = 2.0f;
		// Four arms start 10 units from the centre and step 2 units outward: with 8 spawns the
		// left arm gets x = -10 and x = -12.
		float x = -10;
		float z = 0;
		while(i<quarter){
			g = (GameObject)spawns[i++];
			g.transform.position = new Vector3(x, 0, z);
			x-=step;
		}
		x = 10;
		z = 0;
		while(i<(quarter+quarter)){
			g = (GameObject)spawns[i++];
			g.transform.position = new Vector3(x, 0, z);
			x+=step;
		}
		x = 0;
		z = 10;
		while(i<(quarter+quarter+quarter)){
			g = (GameObject)spawns[i++];
			g.transform.position = new Vector3(x, 0, z);
			z+=step;
		}
		x = 0;
		z = -10;
		while(i<(quarter+quarter+quarter+quarter)){
			g = (GameObject)spawns[i++];
			g.transform.position = new Vector3(x, 0, z);
			z-=step;
		}
	}

	private void SM_Outer(ArrayList spawns){
		int spawnCount=spawns.Count;
		float radius = 42f;
		float angle = Random.value*Mathf.PI*2;
		float angleFactor = Mathf.PI*2.0f/spawnCount;
		int half=spawnCount/2;
		GameObject g;
		int i=-1;
		while(++i<spawnCount){
			// The first spawn gets radius 38, and the radius then alternates between 38 and 42,
			// starting from a random angle.
			if(radius == 42f){
				radius=38f;
			}else{
				radius = 42f;
			}
			g = (GameObject)spawns[i];
			float x = radius*Mathf.Sin(angle);
			float z = radius*Mathf.Cos(angle);
			angle+=angleFactor;
			g.transform.position = new Vector3(x, 0, z);
		}
	}

	private void SM_Threes(ArrayList spawns){
		int half = spawns.Count/2;
		// An odd count falls back to SM_Outer.
		if(half*2!=spawns.Count){
			SM_Outer(spawns);
			return;
		}
		GameObject g;
		int i = 0;
		// Places two columns at x = ±25: with 6 spawns the step is about 16.7, giving z values of
		// -25, -8.3 and 8.3.
		float edgeStep = 50f/half;
		float x = -25;
		float z = -25f;
		while(i < half){
			g = (GameObject)spawns[i++];
			g.transform.position = new Vector3(x, 0, z);
			z+=edgeStep;
		}
		x = 25;
		z = -25f;
		while(i < spawns.Count){
			g = (GameObject)spawns[i++];
			g.transform.position = new Vector3(x, 0, z);
			z+=edgeStep;
		}
	}
	private void SM_Sixes(ArrayList spawns){
		int quarter = spawns.Count/4;
		// Counts that are not a multiple of 4 fall back to SM_Outer. Otherwise four columns are
		// placed at x = -30, -15, 15 and 30.
		if(quarter*4!=spawns.Count){
			SM_Outer(spawns);
			return;
		}
		GameObject g;
		int i = 0;
		float edgeStep = 60f/quarter;
		float x = -30;
		float z = -30f;
		while(i < quarter){
			g = (GameObject)spawns[i++];
			g.transform.position = new Vector3(x, 0, z);
			z+=edgeStep;
		}
		x = -15;
		z = -30f;
		while(i < (quarter+quarter)){
			g = (GameObject)spawns[i++];
			g.transform.position = new Vector3(x, 0, z);
			z+=edgeStep;
		}
		x = 15;
		z = -30f;
		while(i < (quarter+quarter+quarter)){
			g = (GameObject)spawns[i++];
			g.transform.position = new Vector3(x, 0, z);
			z+=edgeStep;
		}
		x = 30;
		z = -30f;
		while(i < spawns.Count){
			g = (GameObject)spawns[i++];
			g.transform.position = new Vector3(x, 0, z);
			z+=edgeStep;
		}
	}
}
