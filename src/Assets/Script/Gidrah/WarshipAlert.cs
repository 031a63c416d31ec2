/*
 * Blinks a warning marker every half second while it stays below y = -10, and beeps through the
 * main camera's audio source each time it appears above y = -250. On the first such beep, it
 * starts the BossShip on its grandparent once. Once it reaches y = -10 or higher, it hides and is
 * destroyed a second later.
 */
using UnityEngine;

public class WarshipAlert : MonoBehaviour 
{
	public AudioClip beep;
	GameObject mainCamera;
	PlayerCamera cameraLogic;
	float flashDuration = 0.50f;
	bool began = false;

	// Use this for initialization
	void Start () 
	{
		mainCamera = GameObject.Find ("Main Camera");
		cameraLogic = (PlayerCamera) mainCamera.GetComponent ("PlayerCamera");
	}
	
	// Update is called once per frame
	void Update () 
	{
		flashDuration -= Time.deltaTime;

		if (flashDuration < 0)
		{
			flashDuration = 0.50f;

			if (transform.position.y < -10)
			{
				GetComponent<Renderer>().enabled = !GetComponent<Renderer>().enabled;

				if (GetComponent<Renderer>().enabled && beep != null)
				{
					if (transform.position.y > -250)
					{
						mainCamera.GetComponent<AudioSource>().PlayOneShot (beep);

						if (!began)
						{
							BossShip bossShip = (BossShip) transform.parent.parent.gameObject.GetComponent ("BossShip");
							bossShip.Begin ();
							began = true;
						}
					}
				}
			} else {
				GetComponent<Renderer>().enabled = false;
				Destroy (gameObject, 1);
			}
		}
	}
}
