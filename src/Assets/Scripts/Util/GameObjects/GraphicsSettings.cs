/*
 * Finds three image effects on the main camera by component type name, then every 0.2 seconds
 * enables or disables each from stored player preferences. Outside the "title" scene it applies
 * the settings once and then destroys itself.
 */
using UnityEngine;

public class GraphicsSettings : MonoBehaviour
{
    private MonoBehaviour aa;

    private MonoBehaviour bloom;

    private MonoBehaviour pp;

    private float tick;

    private void Start()
    {
        this.aa = (Camera.main.GetComponent("AntialiasingAsPostEffect") as MonoBehaviour);
        this.bloom = (Camera.main.GetComponent("Bloom") as MonoBehaviour);
        this.pp = (Camera.main.GetComponent("ContrastEnhance") as MonoBehaviour);
    }

    private void Update()
    {
        if (this.tick > 0f)
        {
            this.tick -= Time.deltaTime;
        }
        else
        {
            // A setting counts as on only when stored as 1, and a missing key reads as 1, so each
            // effect defaults to enabled.
            this.aa.enabled = (PlayerPrefs.GetInt("option_antialiasing", 1) == 1);
            this.bloom.enabled = (PlayerPrefs.GetInt("option_bloom", 1) == 1);
            this.pp.enabled = (PlayerPrefs.GetInt("option_postprocessing", 1) == 1);
            // The settings are applied before this check, so a non-title scene still gets them
            // once.
            if (Application.loadedLevelName != "title")
            {
                Destroy(gameObject);
            }
            this.tick = 0.2f;
        }
    }
}
