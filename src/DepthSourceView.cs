/*
 * Applies and tunes the coloring material on the mesh of a DepthSourceViewNature.
 * ColouringElement, when enabled, gives its material the view's tex as main texture and puts that
 * material on the view's renderer. ColouringSetupSystem loads a named coloring material from
 * Resources and applies tiling and offset read through XMLSettings. In setup mode it lets sliders
 * adjust those values and writes each change back. Its texture work needs mat, which ArgumentsLoad
 * or UpdateFields fills from the view's renderer.
 */
using UnityEngine;
using System;
using System.Collections;



//////////////Отдельный элемент расскраски
public class ColouringElement : MonoBehaviour {
    public Material material;
    DepthSourceViewNature dsv;
    void OnEnable()
    {
        // The view is looked up only on the first enable; later enables reuse it and only refill a
        // cleared main texture.
        if (dsv == null)
        {
            dsv = FindObjectOfType<DepthSourceViewNature>();
            material.mainTexture = dsv.tex;
        }
        if (material.mainTexture == null)
            material.mainTexture = dsv.tex;
        dsv.GetComponent<MeshRenderer>().material = material;
    }

}

//////////////Настройка расскраски
public class ColouringSetupSystem : MonoBehaviour
{
    DepthSourceViewNature kinectDataDepth;
    public Vector2 TextureTiling;
    public Vector2 TextureOffset;
	
	/// <summary>
	/// IsShapeColoring moves the work from the three _Splat slots to _GridTex with swappable
	/// shapes; IsSetupMode turns on the slider setup in Start.
	/// </summary>
	public bool  IsShapeColoring,  IsSetupMode;

    public Texture[] shapes;
    int currentshape;

    Material mat;
    bool has_update = false;

    public UnityEngine.UI.Slider sliderOffsetX;
    public UnityEngine.UI.Slider sliderOffsetY;
    public UnityEngine.UI.Slider sliderTileX;
    public UnityEngine.UI.Slider sliderTileY;
    
    /// <summary>
    /// Slider offset relative to the centered offset; the applied and saved offset is this plus
    /// TextureOffset.
    /// </summary>
    Vector2 localOffset;
    /// <summary>
    /// Last tiling seen by UpdateFields, so the centered offset is recomputed only when tiling
    /// changes.
    /// </summary>
    Vector2 _TextureTiling, _TextureOffset;

    IEnumerator Start()
    {
        // Waits half a second before looking up the view, then in setup mode turns the stored
        // values into slider positions.
        yield return new WaitForSeconds(0.5f);
        kinectDataDepth = FindObjectOfType<DepthSourceViewNature>();

        if (IsSetupMode)
        {
            if (mat == null)
                mat = kinectDataDepth.GetComponent<MeshRenderer>().material;
            TextureTiling = XMLSystem.Settings.XMLSettings.GetValueWithAdd("COLOURING", "TextureTiling", mat.GetTextureScale("_Splat0"));
            var savedOffset = XMLSystem.Settings.XMLSettings.GetValueWithAdd("COLOURING", "TextureOffset", mat.GetTextureOffset("_Splat0"));


            // With tiling 0.8 the offset (1 - 0.8) / 2 = 0.1 keeps the scaled texture centered, so
            // a saved offset of 0.15 puts the slider at 0.05.
            var originalOffset = (Vector2.one - TextureTiling) / 2;
            TextureOffset = originalOffset;


            sliderTileX.value = TextureTiling.x;
            sliderTileY.value = TextureTiling.y;
            sliderOffsetX.value = savedOffset.x - TextureOffset.x;
            sliderOffsetY.value = savedOffset.y - TextureOffset.y;
        }
    }

    void Update() {
        if (mat == null)
        {
            return;
        }
		
		
		if (Input.GetKeyDown(KeyCode.Return)) {
			NextShape();
		}
	}

    public void NextShape()
    {
        if(IsShapeColoring)
        {
            // Wraps around: with three shapes, index 2 steps to Mathf.Repeat(3, 3) = 0.
            currentshape = ((int)Mathf.Repeat(currentshape + 1, shapes.Length));
            mat.SetTexture("_GridTex", shapes[currentshape]);
        }
      
    }

    public void OffsetX(float value)
    {
        localOffset.x = value;
        UpdateFields();
    }
    public void OffsetY(float value)
    {
        localOffset.y = value;
        UpdateFields();
    }

    public void TilingX(float value)
    {
        TextureTiling.x = value;
        UpdateFields();
    }
    public void TilingY(float value)
    {
        TextureTiling.y = value;
        UpdateFields();
    }

    /// <summary>
    /// Shared by all four slider callbacks; has_update makes a call that arrives while another is
    /// still running return at once.
    /// </summary>
    void UpdateFields()
    {
        if (has_update)
            return;

        has_update = true;

        // A tiling change resets TextureOffset to the centered value before the slider offset is
        // added; tiling 0.5 gives 0.25.
        if (_TextureTiling != TextureTiling)
        {
            _TextureTiling = TextureTiling;

            var originalOffset = (Vector2.one - _TextureTiling) / 2;
            TextureOffset = originalOffset;

            _TextureOffset = TextureOffset;
        }

        if (mat == null)
            mat = kinectDataDepth.GetComponent<MeshRenderer>().material;

        mat.SetTextureScale("_Splat0", TextureTiling);
        mat.SetTextureScale("_Splat1", TextureTiling);
        mat.SetTextureScale("_Splat2", TextureTiling);

        // All three splat layers get the same scale and the same centered-plus-slider offset.
        mat.SetTextureOffset("_Splat0", localOffset + TextureOffset);
        mat.SetTextureOffset("_Splat1", localOffset + TextureOffset);
        mat.SetTextureOffset("_Splat2", localOffset + TextureOffset);
        if (mat.HasProperty("_InvertVertical"))
        {
            mat.SetFloat("_InvertVertical", XMLSystem.Settings.XMLSettings.GetValueWithAdd("COLOURING", "GroundScaleInvertY", false) ? 1 : 0);
        }

        // The saved offset is the full applied value, which Start later splits back into its
        // centered part and slider position.
        XMLSystem.Settings.XMLSettings.SetValue("COLOURING", "TextureTiling", mat.GetTextureScale("_Splat0"), false, false);
        XMLSystem.Settings.XMLSettings.SetValue("COLOURING", "TextureOffset", mat.GetTextureOffset("_Splat0"), false, false);
        has_update = false;
    }

    /// <summary>
    /// Builds the resource name from args, so "A" gives "Splatmap(Colouring A)", and hands the
    /// loaded material to the view. mat is read back from the view's renderer even when loading
    /// failed.
    /// </summary>
    public void ArgumentsLoad(string args) {

        string resourceName = "Splatmap(Colouring " + args + ")";

        Material coloring = Resources.Load<Material>(resourceName);

        if (kinectDataDepth == null) {
		    kinectDataDepth = FindObjectOfType<DepthSourceViewNature>();
        }

		if (coloring != null)
		{
			kinectDataDepth.SetupNewMaterial(coloring);
		}
		else
		{
			Debug.LogError(resourceName + " request not found");
		}

		this.mat = kinectDataDepth.GetComponent<MeshRenderer>().material;

		// Here the stored offset is applied as it is, without the centering the sliders use.
		if (!IsShapeColoring)
		{

			TextureTiling = XMLSystem.Settings.XMLSettings.GetValueWithAdd("COLOURING", "TextureTiling", mat.GetTextureScale("_Splat0"));
			TextureOffset = XMLSystem.Settings.XMLSettings.GetValueWithAdd("COLOURING", "TextureOffset", mat.GetTextureOffset("_Splat0"));

			mat.SetTextureScale("_Splat0", TextureTiling);
			mat.SetTextureScale("_Splat1", TextureTiling);
			mat.SetTextureScale("_Splat2", TextureTiling);

			mat.SetTextureOffset("_Splat0", TextureOffset);
			mat.SetTextureOffset("_Splat1", TextureOffset);
			mat.SetTextureOffset("_Splat2", TextureOffset);
		}
		else
		{
			TextureTiling = XMLSystem.Settings.XMLSettings.GetValueWithAdd("COLOURING", "TextureTiling", mat.GetTextureScale("_GridTex"));
			TextureOffset = XMLSystem.Settings.XMLSettings.GetValueWithAdd("COLOURING", "TextureOffset", mat.GetTextureOffset("_GridTex"));

			mat.SetTextureScale("_GridTex", TextureTiling);
			mat.SetTextureOffset("_GridTex", TextureOffset);

			// Shape mode starts on a random shape, which NextShape then steps through.
			currentshape = UnityEngine.Random.Range(0, shapes.Length);
			mat.SetTexture("_GridTex", shapes[currentshape]);
		}

		if (mat.HasProperty("_InvertVertical"))
		{
			mat.SetFloat("_InvertVertical", XMLSystem.Settings.XMLSettings.GetValueWithAdd("COLOURING", "GroundScaleInvertY", false) ? 1 : 0);
		}
	}
}
