// Stand-in for SunShafts (Unity Pro standard assets image effect): holds its settings, renders nothing.
using UnityEngine;

public class SunShafts : MonoBehaviour
{
	public float sunShaftIntensity = 1.15f;
	public Transform sunTransform;
}
