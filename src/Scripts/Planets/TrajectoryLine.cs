/*
 * Draws a Vectrosity ring line around this object's pivot and animates it each frame. Start picks
 * the shape from the object's height. At height zero only the object named PlayfieldEdgePivot is
 * kept; it becomes a red arc that faces the main camera and fades in, with a buffer shader and
 * sound, as the camera moves out past 30 units. Any higher object becomes a green marker that
 * spins, pulses white and fades as the planet climbs toward it, then destroys itself. The col
 * field carries the colour from the create methods into Update.
 */
using UnityEngine;
using Vectrosity;

public class TrajectoryLine : MonoBehaviour
{
	public int numSegs;
	public float radius;
	public float lineThickness;
	public Material lineMaterial;
	
	private VectorLine line;
	private Vector3 v = Vector3.zero;
	private Transform planet;
	private Transform player;
	private Quaternion oldQuat = Quaternion.identity;
	private Color col;
	private float turn;
	private float tick = 1f;
	private float tickSpeed = 0.5f;
	private Color baseColor;
	private Color pulseColor;
	private Renderer bufferRenderer;
	private AudioSource bufferAudio;
	private float a;
	
	
	private void Awake ()
	{
		// planet is read by Start and by every Update, so it is found in Awake before any Start
		// runs.
		planet = GameObject.Find ("Planet").transform;
	}
	
	private void Start ()
	{
		if (transform.position.y == 0) {
			if (gameObject.name.Equals ("PlayfieldEdgePivot")) {
				CreatePlayfieldFence ();
				player = Camera.main.transform;
				bufferRenderer = transform.GetChild (0).GetComponent<Renderer> ();
				bufferAudio = bufferRenderer.GetComponent<AudioSource> ();
			} else {
				Destroy (gameObject);
			}
		} else {
			CreateTrajectoryMarker ();
		}

		// baseColor keeps the colour set by the create method; Update blends from it toward
		// pulseColor.
		baseColor = col;
		pulseColor = new Color (1, 1, 1, 0.75f);
		
		// altFrac is the object's height as a fraction of the planet's height plus 500. Higher
		// markers turn faster, e.g. altFrac 0.5 gives 30·sin(0.5) ≈ 14.4 degrees per second.
		float altFrac = transform.position.y / (planet.position.y + 500);
		turn = 30f * Mathf.Sin (altFrac);
		
		// Starting tick at 1 - altFrac puts markers at different heights out of step in their
		// pulse.
		tick = 1 - altFrac;
	}
	
	private void CreatePlayfieldFence ()
	{
		col = new Color (1, 0, 0, 0.25f);
		
		Vector3[] points = new Vector3[16];
		
		float x, z;
		float rad = 30;
		// Sixteen points 2 degrees apart, from -16 to +14 degrees about local +Z, form a 30-degree
		// arc of radius 30.
		float rot = 32f / points.Length;
		float scanAng = -rot * (points.Length / 2);
		int i = -1;
		while (++i < points.Length) {
			x = rad * Mathf.Sin (Mathf.Deg2Rad * scanAng);
			z = rad * Mathf.Cos (Mathf.Deg2Rad * scanAng);
			points [i] = new Vector3 (x, 0, z);
			scanAng += rot;
		}
		// A continuous line joins consecutive points into one curve.
		line = new VectorLine ("P", points, col, lineMaterial, 10.0f, LineType.Continuous);
		line.drawTransform = transform;
		line.Draw3DAuto ();
	}
	
	private void CreateTrajectoryMarker ()
	{
		float altFrac = transform.position.y / (planet.position.y + 500);
		// Alpha falls from 0.5 at ground level to 0 when altFrac reaches 1.
		col = new Color (0, 0.5f, 0, Mathf.Lerp (0.5f, 0, altFrac));
		
		// The Discrete line uses the points in pairs, giving 16 separate segments around a hexagon
		// of radius 30 with corners every 60 degrees from local +Z.
		Vector3[] points = new Vector3[32];
		
		float x, z;
		float rad1 = 30;
		float rad2 = 30.0f + 4.0f + 1.0f;
		
		x = rad1 * Mathf.Sin (0);
		z = rad1 * Mathf.Cos (0);
		points [0] = new Vector3 (x, 0, z);
		x = rad1 * Mathf.Sin ((1.0f / 3.0f) * Mathf.PI);
		z = rad1 * Mathf.Cos ((1.0f / 3.0f) * Mathf.PI);
		points [1] = new Vector3 (x, 0, z);
		points [2] = new Vector3 (x, 0, z);
		x = rad1 * Mathf.Sin ((2.0f / 3.0f) * Mathf.PI);
		z = rad1 * Mathf.Cos ((2.0f / 3.0f) * Mathf.PI);
		points [3] = new Vector3 (x, 0, z);
		x = rad1 * Mathf.Sin ((3.0f / 3.0f) * Mathf.PI);
		z = rad1 * Mathf.Cos ((3.0f / 3.0f) * Mathf.PI);
		points [8] = new Vector3 (x, 0, z);
		x = rad1 * Mathf.Sin ((4.0f / 3.0f) * Mathf.PI);
		z = rad1 * Mathf.Cos ((4.0f / 3.0f) * Mathf.PI);
		points [9] = new Vector3 (x, 0, z);
		points [10] = new Vector3 (x, 0, z);
		x = rad1 * Mathf.Sin ((5.0f / 3.0f) * Mathf.PI);
		z = rad1 * Mathf.Cos ((5.0f / 3.0f) * Mathf.PI);
		points [11] = new Vector3 (x, 0, z);
		
		// The 120-180 and 300-0 degree edges are each drawn as two quarter-length pieces, leaving
		// their middle half empty.
		points [4] = points [3];
		points [5] = Vector3.Lerp (points [3], points [8], 0.25f);
		points [6] = Vector3.Lerp (points [3], points [8], 0.75f);
		points [7] = points [8];
		points [12] = points [11];
		points [13] = Vector3.Lerp (points [11], points [0], 0.25f);
		points [14] = Vector3.Lerp (points [11], points [0], 0.75f);
		points [15] = points [0];
		points [16] = points [0];
		
		// Pairs from 16 on are six spokes from the inner corners out to radius 35. They also
		// include two middle-half pieces of the outer hexagon, between 120 and 180 degrees and
		// between 300 and 0 degrees.
		x = rad2 * Mathf.Sin (0);
		z = rad2 * Mathf.Cos (0);
		points [17] = new Vector3 (x, 0, z);
		points [18] = points [3];
		x = rad2 * Mathf.Sin ((2 / 3f) * Mathf.PI);
		z = rad2 * Mathf.Cos ((2 / 3f) * Mathf.PI);
		points [19] = new Vector3 (x, 0, z);
		points [20] = points [8];
		x = rad2 * Mathf.Sin ((3 / 3f) * Mathf.PI);
		z = rad2 * Mathf.Cos ((3 / 3f) * Mathf.PI);
		points [21] = new Vector3 (x, 0, z);
		points [22] = points [11];
		x = rad2 * Mathf.Sin ((5 / 3f) * Mathf.PI);
		z = rad2 * Mathf.Cos ((5 / 3f) * Mathf.PI);
		points [23] = new Vector3 (x, 0, z);
		points [24] = Vector3.Lerp (points [21], points [19], 0.25f);
		points [25] = Vector3.Lerp (points [21], points [19], 0.75f);
		points [26] = Vector3.Lerp (points [17], points [23], 0.25f);
		points [27] = Vector3.Lerp (points [17], points [23], 0.75f);
		points [28] = points [1];
		x = rad2 * Mathf.Sin ((1 / 3f) * Mathf.PI);
		z = rad2 * Mathf.Cos ((1 / 3f) * Mathf.PI);
		points [29] = new Vector3 (x, 0, z);
		points [30] = points [9];
		x = rad2 * Mathf.Sin ((4 / 3f) * Mathf.PI);
		z = rad2 * Mathf.Cos ((4 / 3f) * Mathf.PI);
		points [31] = new Vector3 (x, 0, z);
		
		line = new VectorLine ("T", points, col, lineMaterial, lineThickness, LineType.Discrete);
		line.drawTransform = transform;
		line.Draw3DAuto ();
	}
	
	private void CreateCrenulatedHexagon ()
	{
		int safety = 5000;
		
		float x, z, crenulation = 0.0f, prevx = 0.0f, prevz = 0.0f;
		float alt = transform.position.y;
		float altFrac = alt / (planet.position.y + 500);
		col = new Color (0, 1, 0, Mathf.Lerp (0.5f, 0, altFrac));
		
		float scanAng = 0.0f;
		float pointCount = numSegs;
		pointCount = 1.33f * pointCount - altFrac * pointCount;
		pointCount = 4 * Mathf.Round (pointCount / 4f);
		pointCount *= 2;
		Vector3[] points = new Vector3[(int)pointCount];
		float vertAng = 2 * Mathf.PI / pointCount;
		vertAng *= 2;
		
		int i = 0;
		while (i < pointCount) {
			if (--safety < 0) {
				Debug.LogError ("PANIC in line drawing");
				return;
			}
			
			x = (this.radius + crenulation) * Mathf.Sin (scanAng);
			z = (this.radius + crenulation) * Mathf.Cos (scanAng);
			
			if (i > 0) {
				v.Set (prevx, 0, prevz);
				points [i++] = v;
				if (i == pointCount) {
					break;
				}
				v.Set (x, 0, z);
				points [i++] = v;
				if (i == pointCount) {
					break;
				}
			}
			
			v.Set (x, 0, z);
			points [i] = v;
			scanAng += vertAng;
			i++;
			
			x = (this.radius + crenulation) * Mathf.Sin (scanAng);
			z = (this.radius + crenulation) * Mathf.Cos (scanAng);
			
			v.Set (x, 0, z);
			points [i] = v;
			scanAng += vertAng;
			i++;
			
			if (crenulation == 0) {
				crenulation = 5;
			} else {
				crenulation = 0;
			}
			
			prevx = x;
			prevz = z;
		}
		line = new VectorLine ("T", points, col, lineMaterial, lineThickness, LineType.Discrete);
		line.drawTransform = transform;
		line.Draw3DAuto ();
	}
	
	private void Update ()
	{
		// tick runs down from 1 to 0 at tickSpeed per second and then wraps, giving one pulse per
		// cycle.
		tick -= Time.deltaTime * tickSpeed;
		if (tick <= 0) {
			tick = 1;
		}
		a = col.a;
		// Color.Lerp clamps its factor, so the colour moves toward white only while tick is above
		// 0.9; tick 0.95 gives a half blend. Alpha is restored afterwards, so the pulse changes
		// hue only.
		col = Color.Lerp (baseColor, pulseColor, tick * 10f - 9f);
		col.a = a;
		// Only the fence assigns player in Start, so this branch runs for the markers.
		if (player == null) {
			// A marker is removed once the planet reaches its height or once it has fully faded.
			if (planet.transform.position.y >= transform.position.y) {
				VectorLine.Destroy (ref line, gameObject);
				return;
			}
			if (col.a == 0) {
				VectorLine.Destroy (ref line, gameObject);
				return;
			}
			// In campaign mode only planet levels fade the marker: 0.25 per second in the home
			// stretch, otherwise 0.1 per second once the planet is within 500 units below it.
			// Other game modes always use the 500-unit rule.
			if (Phases.gameMode == Phases.GAMEMODE_CAMPAIGN) {
				if (Phases.levelType == Phases.LEVEL_TYPE_PLANET) {
					if (Phases.homeStretch) {
						col.a = Mathf.Max (0, col.a - Time.deltaTime * 0.25f);
					} else {
						if (planet.transform.position.y >= transform.position.y - 500) {
							col.a = Mathf.Max (0, col.a - Time.deltaTime * 0.1f);
						}
					}
				}
			} else {
				if (planet.transform.position.y >= transform.position.y - 500) {
					col.a = Mathf.Max (0, col.a - Time.deltaTime * 0.1f);
				}
			}
			line.SetColor (col);
			v = transform.localEulerAngles;
			// Spins about Y at turn degrees per second.
			v.Set (0, v.y + Time.deltaTime * turn, 0);
			transform.localRotation = Quaternion.Euler (v);
			// Pulse speed follows the planet's height, clamped to 0.1–1.25: a planet height of
			// -1000 gives (4000 - 1000) / 3000 = 1.
			tickSpeed = Mathf.Max (0.1f, Mathf.Min (1.25f, (4000f + planet.transform.position.y) / 3000f));
		} else {
			if (Phases.homeStretch) {
				if (col.a == 0) {
					VectorLine.Destroy (ref line, gameObject);
					return;
				}
			}
			if (Phases.gameMode == Phases.GAMEMODE_CAMPAIGN) {
				if (Phases.levelType == Phases.LEVEL_TYPE_PLANET) {
					if (Phases.homeStretch) {
						col.a = Mathf.Max (0, col.a - Time.deltaTime * 0.25f);
					}
				}
			}

			float colA = 0;
			if (Phases.phase == Phases.PHASE_PLAY) {
				// colA rises from 0 with the camera 30 units from the origin to 0.5 at 40 units,
				// and is 0 outside play.
				colA = Mathf.Lerp (0f, 0.5f, (player.transform.position.magnitude - 30f) / 10f);
			}
			
			// LookAt is flattened to yaw only, and the result is eased in with a Slerp from the
			// previous rotation, so the arc trails the camera.
			oldQuat = transform.localRotation;
			transform.LookAt (player);
			v = transform.localEulerAngles;
			v.Set (0, v.y, 0);
			transform.localEulerAngles = v;
			transform.localRotation = Quaternion.Slerp (oldQuat, transform.localRotation, Time.deltaTime * 5.0f);
			
			// The buffer shader's _Seed scrolls faster as colA grows. Its _Alpha is last frame's
			// line alpha times colA.
			float offset = bufferRenderer.material.GetFloat ("_Seed");
			offset -= Time.deltaTime * (1 + 2 * colA);
			bufferRenderer.material.SetFloat ("_Seed", offset);
			
			bufferRenderer.material.SetFloat ("_Alpha", a * colA);
			
			// In the home stretch the fence alpha can only drop, so its 0.25 per second fade
			// reaches 0 and the check above then destroys the line.
			col.a = Phases.homeStretch ? Mathf.Min (col.a, colA) : colA;
			line.SetColor (col);
			
			if (Phases.phase == Phases.PHASE_PLAY) {
				if (!bufferAudio.isPlaying) {
					bufferAudio.Play ();
				}
				// Volume grows with the square of colA up to 0.1, and pitch rises from 0.8 to
				// 1.15. Outside play the sound fades out at one unit per second.
				bufferAudio.volume = colA * colA * 0.4f;
				bufferAudio.pitch = 0.8f + 0.7f * colA;
			} else {
				bufferAudio.volume = Mathf.MoveTowards (bufferAudio.volume, 0f, Time.deltaTime);
				bufferAudio.pitch = 1;
			}
		}
	}
}
