/*
 * Blends two textures into a render texture through a shader material and puts the result on one
 * material of a mesh renderer. Start builds the blend material and the render target once. Update
 * renders again only when the blend factor changes, unless AlwaysUpdate is set, and OnDestroy
 * frees both objects.
 */
using UnityEngine;

public class LerpTextureScript : MonoBehaviour
{

    public string texturePropertyName = "_MainTex";
    public Texture tex1;
    public Texture tex2;
    [Range(0f, 1f)]
    public float lerp;
    /// <summary>
    /// Starts at -1, outside the inspector range, so the first Update always renders.
    /// </summary>
    private float old_lerp = -1f;
    public MeshRenderer applyToMR;
    public int applyToIndex;
    private Material applyTo;
    public Material ApplyTo { get { return applyTo; } }
    public bool AlwaysUpdate;

    // Start is called before the first frame update
    void Start()
    {
        applyTo = applyToMR.materials[applyToIndex];
        mat = new Material(Shader.Find("Unlit/LerpTexture"));
        mat.SetTexture("_MainTex", tex1);
        mat.SetTexture("_MainTex2", tex2);
        rt = new RenderTexture(tex1.width, tex1.height, 24);
    }

    private RenderTexture rt;
    private Material mat;
    // Update is called once per frame
    void Update()
    {
        if(old_lerp != lerp || AlwaysUpdate)
        {
            RenderTexture.active = rt;
            mat.SetFloat("_Lerp", lerp);
            // No source texture is passed; the blend material supplies both inputs, and _Lerp
            // picks the mix.
            Graphics.Blit(null, rt, mat);
            RenderTexture.active = null;

            applyTo.SetTexture(texturePropertyName, rt);

            old_lerp = lerp;
        }
    }

    void OnDestroy()
    {
        Destroy(rt);
        Destroy(mat);
    }
}
