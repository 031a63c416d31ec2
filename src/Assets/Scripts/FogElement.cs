/*
 * Animates one piece of fog: it spins about its vertical axis at a random speed and fades its
 * shader tint alpha toward a target that follows the planet's height. Start reads the base fog
 * color and intensity from the main camera's PlayerCamera and records the planet's starting
 * height. Update then eases the color and alpha each frame. Lightning code can call Flash or Dim
 * to push the color briefly toward white or black, and the color returns to the base color as the
 * timer runs out.
 */
using UnityEngine;

public class FogElement : MonoBehaviour 
{
	float speed;
	float angle;
	
	Color baseColor;
	float baseIntensity;
	
	Color c;
	
	Transform planet;
	float baseDistance;
	
	float alpha = 0f;
	float target = 0f;
	
	PlayerCamera cameraLogic;
	
	float flash = 0f;
	float dim = 0f;
	
	Material mat;
	
	void Start () {
		speed = 5f + 10f * Random.value;
		transform.localPosition = new Vector3(-40f + Random.value * 80f, -10f - 90f * Random.value, -40f + Random.value * 80f);
		
		planet = GameObject.Find("Planet").transform;
			baseDistance = planet.transform.localPosition.y;
			
			cameraLogic = Camera.main.gameObject.GetComponent<PlayerCamera>();
			baseColor = cameraLogic.GetFogColor();
			baseIntensity = cameraLogic.GetFogIntensity();
			mat = GetComponent<Renderer>().material;
			// The material starts fully transparent, so the fog fades in from alpha 0.
			mat.SetColor("_TintColor", Color.clear);
			
			alpha = 0f;
		
		c = baseColor;
	}
	
	void Update () {
		angle += Time.smoothDeltaTime * speed;
		transform.localRotation = Quaternion.Euler( 90f, angle, 0f);
		
		// Reading the material's current color back keeps the last alpha and tint on frames where
		// neither changes.
		c = mat.GetColor("_TintColor");
		
		if( flash > 0f) {
			// Flash starts at 2 and drops by 5 per second. The min caps the blend at 1, so the fog
			// stays pure white for 0.2 s and then returns to the base color over the next 0.2 s.
			float tr = Mathf.Min( 1f, flash);
			c.r = Mathf.Lerp( baseColor.r, 1f, tr);
			c.g = Mathf.Lerp( baseColor.g, 1f, tr);
			c.b = Mathf.Lerp( baseColor.b, 1f, tr);
			flash = Mathf.Max( 0f, flash - 5f * Time.deltaTime);
		}
		else if( dim > 0f) {
			c.r = Mathf.Lerp( baseColor.r, 0f, dim);
			c.g = Mathf.Lerp( baseColor.g, 0f, dim);
			c.b = Mathf.Lerp( baseColor.b, 0f, dim);			
			dim = Mathf.Max( 0f, dim - 5f * Time.deltaTime);
		}
		
		if( alpha < target) {				
			// Alpha changes by 0.1 per second, so a fade from 0 to 1 takes about 10 s.
			alpha = Mathf.Min( target, alpha + 0.1f * Time.smoothDeltaTime);
			c.a = alpha;
		}
		else if( alpha > target) {			
			alpha = Mathf.Max( target, alpha - 0.1f * Time.smoothDeltaTime);
			c.a = alpha;
		}
		
		mat.SetColor("_TintColor", c);
		
		if( Phases.phase <= Phases.PHASE_PLAY) {
			// The target scales with planet height against the starting height. For example, with
			// baseDistance 400 and the planet at y 300, (300+100)/400 = 1 gives baseIntensity.
			// Negative results clamp to 0.
			target = Mathf.Max( 0f, baseIntensity * ((planet.transform.localPosition.y + 100f) / baseDistance));
		}
		else {
			target = 0f;
		}
	}
	
	public void Flash() {
		dim = 0f;
		flash = 2f;
	}
	
	public void Dim() {
		dim = 1f;
		flash = 0f;
	}
}
