/*
 * Runs the sandbox scene content. At start it loads the depth-colour shader colours from settings
 * and scatters treasure prefabs at random points of spawnRegion under a generated child transform.
 * Each frame V and T toggle the volcano and vegetation, Return cycles the Colouring objects and
 * reshuffles the treasures, and Escape loads scene 0. The three shader colours also drift toward
 * random targets held in the c_*_to fields.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using XMLSystem.Settings;
public class SandboxContentController : MonoBehaviour
{
    /// <summary>
    /// Local placement rectangle: Rect x maps to local x and Rect y to local z; Start replaces it
    /// with the stored setting.
    /// </summary>
    public Rect spawnRegion = Rect.MinMaxRect(-40, -40, 40, 40);
    public Volcano volcano;
    public Vegetation vegetation;
    public GameObject[] Colouring;
    public MeshRenderer sandboxDepthColors, sandboxStaticDepthColors;
    public GameObject[] threasures;

    /// <summary>
    /// t is when the current colour targets were picked and timeWait is how long they last; both
    /// start at 0, so targets are picked on the first frame after time 0.
    /// </summary>
    private float t = 0f;
    private float timeWait;
    private Transform threasureParent;
    private DepthSourceViewNature kinectDataDepth;

    void Start()
    {
        kinectDataDepth = FindObjectOfType<DepthSourceViewNature>();
        // Treasures are parented here so a reshuffle can clear them by destroying its children.
        threasureParent = new GameObject().transform;
        threasureParent.SetParent(transform);
        threasureParent.localPosition = Vector3.zero;
        threasureParent.localScale = Vector3.one;

        if (sandboxDepthColors)
        {
            var mat = sandboxDepthColors.material;
            // The material's current colours are passed as the fallback for each key.
            var c_top = XMLSettings.GetValueWithAdd("SANDBOX_COLORS", "_ColorTop", mat.GetColor("_ColorTop"));
            var c_mid = XMLSettings.GetValueWithAdd("SANDBOX_COLORS", "_ColorMid", mat.GetColor("_ColorMid"));
            var c_bot = XMLSettings.GetValueWithAdd("SANDBOX_COLORS", "_ColorBot", mat.GetColor("_ColorBot"));
            mat.SetColor("_ColorTop", c_top);
            mat.SetColor("_ColorMid", c_mid);
            mat.SetColor("_ColorBot", c_bot);
        }

        if (threasures != null)
        {
            spawnRegion = XMLSettings.GetValueWithAdd("SANDBOX_CHESTFINDER", "spawnRegion", spawnRegion);
            while (threasureParent.childCount > 0)
            {
                DestroyImmediate(threasureParent.GetChild(0).gameObject);
            }
            // Two instances per prefab: Mathf.Repeat wraps the index, so 3 prefabs give i = 0..5
            // picking 0,1,2,0,1,2. An empty array spawns nothing.
            for (int i = 0; i < threasures.Length * 2; i++)
            {
                float spawnRegionMinX = spawnRegion.xMin;
                float spawnRegionMaxX = spawnRegion.xMax;
                float spawnRegionMinY = spawnRegion.yMin;
                float spawnRegionMaxY = spawnRegion.yMax;

                var pos = new Vector3(UnityEngine.Random.Range(spawnRegionMinX, spawnRegionMaxX), 0f, UnityEngine.Random.Range(spawnRegionMinY, spawnRegionMaxY));
                // The position is built in the parent's local space and converted with
                // TransformPoint; the int overload of Random.Range gives whole-degree yaw from 0
                // to 359.
                Instantiate(threasures[(int)Mathf.Repeat(i, threasures.Length)], threasureParent.TransformPoint(pos), Quaternion.Euler(0f, Random.Range(0, 360), 0f), threasureParent);
            }
        }
    }

    void Update()
    {
        if (volcano != null && Input.GetKeyDown(KeyCode.V))
            volcano.gameObject.SetActive(!volcano.gameObject.activeSelf);
        if (vegetation != null && Input.GetKeyDown(KeyCode.T))
            vegetation.gameObject.SetActive(!vegetation.gameObject.activeSelf);


        // Activates the entry after the first active one, wrapping around: with 3 entries and
        // index 2 active, index 0 turns on. If none is active, nothing changes.
        if (Colouring != null && Colouring.Length > 0 && Input.GetKeyDown(KeyCode.Return))
        {
            for (int i = 0; i < Colouring.Length; i++)
            {
                if (Colouring[i].activeSelf)
                {
                    Colouring[i].SetActive(false);
                    Colouring[(int)Mathf.Repeat(i + 1, Colouring.Length)].SetActive(true);
                    break;
                }
            }
        }

        if (sandboxDepthColors != null)
        {
            // Renderer.material returns this renderer's own material instance, so the drifting
            // colours leave the shared asset untouched.
            var mat = sandboxDepthColors.material;
            if (Time.time - t > timeWait)
            {
                t = Time.time;
                timeWait = Random.Range(5f, 10f);
                c_top_to = Random.ColorHSV();
                c_mid_to = Random.ColorHSV();
                c_bot_to = Random.ColorHSV();
            }

            var c_top = mat.GetColor("_ColorTop");
            var c_mid = mat.GetColor("_ColorMid");
            var c_bot = mat.GetColor("_ColorBot");

            // Each frame moves 2.5% of the remaining distance, so the drift speed depends on frame
            // rate.
            c_top = Color.Lerp(c_top, c_top_to, 25f * .001f);
            c_mid = Color.Lerp(c_mid, c_mid_to, 25f * .001f);
            c_bot = Color.Lerp(c_bot, c_bot_to, 25f * .001f);

            mat.SetColor("_ColorTop", c_top);
            mat.SetColor("_ColorMid", c_mid);
            mat.SetColor("_ColorBot", c_bot);
        }

        // This uses the same Return key as colour cycling, so one press does both.
        if (threasures != null && Input.GetKeyDown(KeyCode.Return))
        {
            while (threasureParent.childCount > 0)
            {
                DestroyImmediate(threasureParent.GetChild(0).gameObject);
            }

            for (int i = 0; i < threasures.Length * 2; i++)
            {
                float spawnRegionMinX = spawnRegion.xMin;
                float spawnRegionMaxX = spawnRegion.xMax;
                float spawnRegionMinY = spawnRegion.yMin;
                float spawnRegionMaxY = spawnRegion.yMax;

                var pos = new Vector3(UnityEngine.Random.Range(spawnRegionMinX, spawnRegionMaxX), 0f, UnityEngine.Random.Range(spawnRegionMinY, spawnRegionMaxY));
                Instantiate(threasures[(int)Mathf.Repeat(i, threasures.Length)], threasureParent.TransformPoint(pos), Quaternion.Euler(0f, Random.Range(0, 360), 0f), threasureParent);
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            SceneManager.LoadScene(0);
        }
    }
    private void OnDrawGizmos()
    {
        Color previousGizmos = Gizmos.color;
        Gizmos.color = Color.yellow;
        // Drawn at this object's position without rotation or scale, so it matches the spawn area
        // only when this transform is unrotated and unscaled.
        Gizmos.DrawWireCube(transform.position + new Vector3(spawnRegion.center.x, 0, spawnRegion.center.y),
            new Vector3(spawnRegion.width, 1, spawnRegion.height));
        Gizmos.color = previousGizmos;
    }

    private Color c_top_to = Color.white, c_mid_to = Color.white, c_bot_to = Color.white;
}
