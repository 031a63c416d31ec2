/*
 * Builds a scrolling list of achievement rows, scrolls it by mouse wheel, cursor keys or icon
 * clicks, and slowly turns the skybox. Start creates one row for each Cheevo that has an icon
 * texture. Update only records an input token; LateUpdate applies it to the list position and then
 * clears it, so input must arrive every frame to keep scrolling.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatsCamera : MonoBehaviour, IconListener
{
    public AudioClip carouselSound;
    public Transform iconPrefab;
    public Transform textPrefab;

    /// <summary>
    /// Pending scroll or exit command, set in Update or ClickIcon and consumed and cleared in
    /// LateUpdate.
    /// </summary>
    string token;

    float targetAngle;
    float currentAngle;
    float angleLerp;

    
    Transform carousel;
	Transform skybox;
    float skyboxAngle;
    float stepSize = 0;
    float progress = 0;
    Transform listNode;
    Vector3 vec3 = Vector3.zero;
    /// <summary>
    /// Scroll rate in units per second. A wheel tick sets it to 50, held input eases it toward 15,
    /// and idle frames ease it back to 1.
    /// </summary>
    float speed = 1f;

    /// <summary>
    /// Colour for locked achievements: grey at two-thirds opacity.
    /// </summary>
    public static Color darkGray = new Color(0.33f, 0.33f, 0.33f, 0.67f);

    void Start()
    {
        

        Phases.SetPhase(Phases.PHASE_TITLE);

        Vector3 spot = Vector3.up * 5f;

        listNode = GameObject.Find("List").transform;

        var cheevos = Cheevo.GetAllProgress();

        foreach (Cheevo c in cheevos)
        {

            // Achievements with no texture under Textures/Cheevos/<key> are skipped and get no
            // row.
            Texture t = Resources.Load("Textures/Cheevos/" + c.key) as Texture;

            if (t != null)
            {
                GameObject node = new GameObject();
                node.transform.parent = listNode;
                node.transform.localPosition = spot;
                // Rows are placed 2 units apart from y = 5 downward. spot is lowered before the
                // offsets below use it, so the first row computes with spot.y = 3.
                spot.y -= 2f;

                var icon = Instantiate(iconPrefab);
                var title = Instantiate(textPrefab);
                var text = Instantiate(textPrefab);

                icon.parent = node.transform;
                title.parent = node.transform;
                text.parent = node.transform;

                // Start offsets grow with each row. For the first row, -10 + 3 = -7, so the icon
                // starts at x = 7 and both texts at x = -7, before their targets of x = -5 and -4
                // are set.
                icon.localPosition = Vector3.left * (-10f + spot.y);
                icon.localScale *= 0.67f;

                title.localPosition = Vector3.right * (-10f + spot.y) + Vector3.up * 0.2f;
                text.localPosition = Vector3.right * (-10f + spot.y) + Vector3.down * 0.1f;
                text.localScale *= 0.5f;

                FSElement fsIcon = icon.GetComponent<FSElement>();
                FSElement fsTitle = title.GetComponent<FSElement>();
                FSElement fsText = text.GetComponent<FSElement>();


                fsIcon.SetTarget(Vector3.left * 5f);
                fsTitle.SetTarget(Vector3.left * 4f + Vector3.up * 0.2f);
                fsText.SetTarget(Vector3.left * 4f + Vector3.down * 0.1f);

              

                fsIcon.GetComponent<Renderer>().material.SetTexture("_MainTex", t);
                fsTitle.GetComponent<TextMesh>().text = c.title;
                fsText.GetComponent<TextMesh>().text = c.desc;

                if (Cheevo.Success(c.key))
                {
                    fsTitle.GetComponent<TextMesh>().color = Color.white;
                    fsText.GetComponent<TextMesh>().color = Color.gray;
                }
                else
                {
                    fsTitle.GetComponent<TextMesh>().color = darkGray;
                    fsText.GetComponent<TextMesh>().color = darkGray;
                    // Locked achievements that need several steps and are not per-level show their
                    // count, for example " (2 of 5)".
                    if (c.requires > 1 && !c.perlevel)
                    {
                        fsTitle.GetComponent<TextMesh>().text += " (" + c.progress + " of " + c.requires + ")";

                    }
                }

            }
        }

    }

    void Update()
    {

        if (skybox == null)
        {
            skybox = GameObject.Find("Skybox Camera").transform;
        }

        vec3 = skybox.transform.localRotation.eulerAngles;
        // Adds a slow drift of 0.21, 0.67 and 0.35 degrees per second around x, y and z.
        vec3.Set(vec3.x + 0.21f * Time.deltaTime, vec3.y + 0.67f * Time.deltaTime, vec3.z + 0.35f * Time.deltaTime);

        skybox.transform.localRotation = Quaternion.Euler(vec3);

        var inputDevice = InControl.InputManager.ActiveDevice;

        // Wheel input takes priority over the cursor keys. Action2 is checked last, so exit
        // overrides any scrolling in the same frame.
        if (Input.GetAxis("mouse z") > 0f)
        {
            token = "bigup";
        }
        else if (Input.GetAxis("mouse z") < 0f)
        {
            token = "bigdown";
        }
        else if (Controls.IsCursorUpPressed())
        {
            token = "up";
        }
        else if (Controls.IsCursorDownPressed())
        {
            token = "down";
        }

        if (inputDevice.Action2.WasPressed)
        {
            token = "exit";
        }

    }

    void LateUpdate()
    {
        if (token != null)
        {
            if (token.Equals("bigup"))
            {
                speed = 50f;
                token = "up";
            }
            else if (token.Equals("bigdown"))
            {
                speed = 50f;
                token = "down";
            }

            // "exit" loads the title loader additively, so this scene stays loaded.
            if (token.Equals("exit"))
            {
                Application.LoadLevelAdditive("loadtitle");
            }
            else if (token.Equals("up"))
            {
                // The list moves only while its y is within 0..45, so one step can overshoot a
                // bound by up to a frame's movement.
                if (listNode.position.y > 0f)
                {
                    listNode.position += Vector3.down * speed * Time.deltaTime;
                    speed = Mathf.MoveTowards(speed, 15f, 3f * Time.deltaTime);
                }
            }
            else if (token.Equals("down"))
            {
                if (listNode.position.y < 45f)
                {
                    listNode.position += Vector3.up * speed * Time.deltaTime;
                    speed = Mathf.MoveTowards(speed, 15f, 3f * Time.deltaTime);
                }
            }
        }
        else
        {
            // Idle frames bring speed back toward 1 at 10 per second.
            speed = Mathf.MoveTowards(speed, 1f, Time.deltaTime * 10f);
        }

        token = null;
    }

    /// <summary>
    /// IconListener callback. The token passed in is handled at the next LateUpdate, like keyboard
    /// input.
    /// </summary>
    public void ClickIcon(string t)
    {
        token = t;
    }

    public void DragSlider(string t, float f)
    {

    }

}
