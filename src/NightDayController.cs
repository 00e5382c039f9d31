/*
 * Drives a material's night–day blend from Side. Start applies the COLOURING tiling and offset
 * settings to all four splat textures. Update sends Side to the shader, lets the arrow keys shift
 * it and clamps it to 0–1.
 */
using UnityEngine;
using XMLSystem.Settings;

public class NightDayController : MonoBehaviour {
    [Range(0, 1)]
    public float Side = 0.5f;
    public MeshRenderer m_rend;
    Material mat;
    void Start()
    {
        if (mat == null)
        {
            // Reading .material gives this renderer its own material instance, so the changes
            // below don't reach other renderers sharing the original.
            mat = m_rend.material;
        }
        Vector2 scale = XMLSettings.GetValueWithAdd("COLOURING", "TextureTiling", Vector2.one);
        Vector2 offset = XMLSettings.GetValueWithAdd("COLOURING", "TextureOffset", Vector2.zero);
        mat.SetTextureScale("_SplatDarkN", scale);
        mat.SetTextureScale("_SplatDarkD", scale);
        mat.SetTextureScale("_SplatLightN", scale);
        mat.SetTextureScale("_SplatLightD", scale);
        mat.SetTextureOffset("_SplatDarkN", offset);
        mat.SetTextureOffset("_SplatDarkD", offset);
        mat.SetTextureOffset("_SplatLightN", offset);
        mat.SetTextureOffset("_SplatLightD", offset);
    }
	void Update () {
        if (mat == null)
        {
            mat = m_rend.material;
        }
        // Side is sent before the keys change it, so the shader sees each change one frame later.
        mat.SetFloat("_NightDaySlider", Side);

        if (Input.GetKey(KeyCode.LeftArrow))
        {
            // At 0.1 per second, a full sweep from 0 to 1 takes ten seconds of holding the key.
            Side -= Time.deltaTime * 0.1f;
        }
        else if (Input.GetKey(KeyCode.RightArrow))
        {
            Side += Time.deltaTime * 0.1f;
        }

        Side = Mathf.Clamp01(Side);
	}

    public void SetSideDayOrNight(float side)
    {
        Side = side;
    }
}
