/*
 * Holds only public fields filled in the Unity inspector: interface and impact sounds, weapon and
 * effect prefabs, and particle transforms for fractured chunks. It has no behaviour of its own.
 */
using UnityEngine;

public class PublicPrefabs : MonoBehaviour {
		
	public AudioClip caretSound;
	public AudioClip okSound;
	public AudioClip cancelSound;
	public AudioClip teleportSound;
	public AudioClip shieldHitSound;
	public AudioClip deathSpiralSound;
	public AudioClip spinOutSound;
	public AudioClip burnOutSound;
	
	public GameObject missile;
	public GameObject miningBeam;
	public GameObject miningBeamRenderer;
	public GameObject arcChain;
	public GameObject arcChainRenderer;
	public GameObject cannon;
	public GameObject serpentine;
	public GameObject chaff;
	public GameObject tailgun;
	public GameObject spawnInEffect;
	
	public Transform fracturedChunkParticles;
	public Transform fracturedChunkLateParticles;
}
