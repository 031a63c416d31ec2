/*
 * Animates a title logo: three rings spin at different rates, a set of spars around it turn and
 * pulse in size and alpha, and a shader value on the logo sweeps in a repeating cycle. Start
 * caches the child transforms and gives each spar its starting angle, speed and thickness, which
 * Update applies every frame.
 */
using UnityEngine;

public class StagingLogo : MonoBehaviour {
    Renderer logo;

    Transform ring1;
    Transform ring2;
    Transform ring3;
    float a1;
    float a2;
    float a3;

    Transform sparNode;
    Transform[] spars;
    float[] sparAngles;
    float[] sparSpeeds;
    float[] sparScales;
    Vector3[] sparBaseScales;

    TitleCamera cameraLogic;
    float alphaLerp;

    Color col = new Color(0.5f, 0.5f, 0.5f, 0.5f);

    float effect = -2f;

    private     TextMesh feedText;
    private     Renderer feedShade;

    // Use this for initialization
    void Start () {
        logo = transform.FindChild("Title").GetComponent<Renderer>();

        ring1 = transform.FindChild("TitleRing1");
        ring2 = transform.FindChild("TitleRing2");
        ring3 = transform.FindChild("TitleRing3");

        a1 = 360f * Random.value;
        a2 = 360f * Random.value;
        a3 = 360f * Random.value;

        sparNode = transform.FindChild("Spars");
        spars = new Transform[sparNode.childCount];
        sparAngles = new float[sparNode.childCount];
        sparSpeeds = new float[sparNode.childCount];
        sparScales = new float[sparNode.childCount];
        sparBaseScales = new Vector3[sparNode.childCount];
        int index = -1;
        // Pre-increment from -1 visits each child index from 0 to n-1. Spars start evenly spaced,
        // with speed 3 + 2.5·sin(index), so between 0.5 and 5.5 in size. Even indices turn the
        // other way, and about a third of the spars get a thicker base.
        while(++ index < spars.Length)
        {
            spars[index] = sparNode.transform.GetChild(index);
            sparAngles[index] = index * (360f / spars.Length);
            sparSpeeds[index] = 3f + 2.5f * Mathf.Sin(index);
            if((index % 2) == 0) { sparSpeeds[index] = -sparSpeeds[index]; }
            sparScales[index] = 0f;
            sparBaseScales[index] = new Vector3(6f, 0.25f, 0.25f);
            if(Random.value >= 0.67f) { sparBaseScales[index].Set(6f, 0.5f, 0.5f); }
        }
    }

    // Update is called once per frame
    void Update () {
        // alphaLerp is fixed at 1, so the logo alpha is 1, the rings' tint alpha is 0.375 and each
        // spar's alpha stays between 0.01 and 0.79.
        alphaLerp = 1f;
        col.r = 0.5f;
        col.g = 0.5f;
        col.b = 0.5f;

        col.a = alphaLerp * 0.5f;

        logo.material.SetFloat("_Alpha", alphaLerp);

        col.a = alphaLerp * 0.375f;

        ring1.GetComponent<Renderer>().material.SetColor("_TintColor", col);
        ring2.GetComponent<Renderer>().material.SetColor("_TintColor", col);
        ring3.GetComponent<Renderer>().material.SetColor("_TintColor", col);

        col.a = alphaLerp * 0.25f;
        
        // effect cycles from -2 to 2 every 8 seconds, and SmoothStep clamps it. The shader value
        // sits at 0 for the first 4 s, eases up to 1 over the next 2 s and holds at 1 until the
        // reset.
        effect += 0.5f * Time.deltaTime;
        if(effect > 2f)
        {
            effect = -2f;
        }

        logo.material.SetFloat("_Effect", Mathf.SmoothStep(0f, 1f, Mathf.SmoothStep(0f, 1f, effect)));
        

        // The rings rotate about z at 1.3, -2.7 and 3.1 degrees per second.
        a1 += 1.3f * Time.deltaTime;
        a2 -= 2.7f * Time.deltaTime;
        a3 += 3.1f * Time.deltaTime;

        ring1.transform.localRotation = Quaternion.Euler(0f, 0f, a1);
        ring2.transform.localRotation = Quaternion.Euler(0f, 0f, a2);
        ring3.transform.localRotation = Quaternion.Euler(0f, 0f, a3);
        int index = -1;
        while(++ index < spars.Length)
        {
            // Each spar's sine phase sets both its alpha and its scale, 0.2..1.0 times its base
            // scale. The phase advances at a tenth of the spar's speed, and the angle at (5 + cos
            // index) times that speed.
            col.a = (0.4f + 0.39f * Mathf.Sin(sparScales[index])) * alphaLerp;

            spars[index].GetComponent<Renderer>().material.SetColor("_TintColor", col);
            spars[index].transform.localRotation = Quaternion.Euler(0f, 0f, sparAngles[index]);
            spars[index].transform.localScale = sparBaseScales[index] * (0.6f + 0.4f * Mathf.Sin(sparScales[index]));

            sparAngles[index] += (5f + Mathf.Cos(index)) * sparSpeeds[index] * Time.deltaTime;
            sparScales[index] += sparSpeeds[index] * 0.1f * Time.deltaTime;
        }
    }
}
