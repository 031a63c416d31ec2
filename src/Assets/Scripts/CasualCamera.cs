/*
 * This is the game-over scene controller. On start it sets the flare mesh material's alpha,
 * scatters sparks, fire and smoke effects over random vertices of that mesh, and records a
 * gameover flag in PlayerPrefs. Either the Action2 button or any icon click loads the title scene
 * additively.
 */
using UnityEngine;
using InControl;

public class CasualCamera : MonoBehaviour, IconListener {
	Vector3			vec3 = Vector3.zero;

	public Transform	sparksPrefab;
	public Transform	firePrefab;
	public Transform	smokePrefab;

	// Use this for initialization
	void Start () {
		GameObject flareNode = GameObject.Find ("SF_WAR");
		flareNode.GetComponent<Renderer>().materials[1].SetFloat("_Alpha", 1);
		MeshFilter mesh = flareNode.GetComponent<MeshFilter>();
		int i = 0;
		// The loop uses a pre-increment, so it runs 24 times and spawns 24 of each effect.
		while(++i < 25)
		{
			SpawnSparks(flareNode, mesh);
			SpawnFire(flareNode, mesh);
			SpawnSmoke(flareNode, mesh);
		}
		PlayerPrefs.SetInt("gameover", 1);
	}
	
	// Update is called once per frame
    void Update()
    {
        if (InputManager.ActiveDevice.Action2.WasPressed)
        {
            ClickIcon("exit");
        }
    }
	
	void SpawnSparks(GameObject flareNode, MeshFilter mesh)
	{
		// The index is truncated from a random fraction of vertexCount - 1, so it stays inside the
		// vertex array. Effects are parented to the flare so they follow its transform.
		int i = (int)(Random.value * (mesh.mesh.vertexCount - 1));
		vec3 = flareNode.transform.TransformPoint(mesh.mesh.vertices[i]);
		Transform p = Instantiate(sparksPrefab);
		p.position = vec3;
		p.parent = flareNode.transform;
	}
	
	void SpawnFire(GameObject flareNode, MeshFilter mesh)
	{
		int i = (int)(Random.value * (mesh.mesh.vertexCount - 1));
		vec3 = flareNode.transform.TransformPoint(mesh.mesh.vertices[i]);
		Transform p = Instantiate(firePrefab);
		p.position = vec3;
		p.parent = flareNode.transform;
	}
	
	void SpawnSmoke(GameObject flareNode, MeshFilter mesh)
	{
		int i = (int)(Random.value * (mesh.mesh.vertexCount - 1));
		vec3 = flareNode.transform.TransformPoint(mesh.mesh.vertices[i]);
		Transform p = Instantiate(smokePrefab);
		p.position = vec3;
		p.parent = flareNode.transform;
	}

    /// <summary>
    /// The token is ignored, so every icon exits to the title.
    /// </summary>
    public void ClickIcon(string token)
    {
        Application.LoadLevelAdditive("loadtitle");
    }

    public void DragSlider(string token, float value)
    {

    }
}
