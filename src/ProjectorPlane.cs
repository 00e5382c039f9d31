/*
 * Builds a warpable projection surface from a grid of handle transforms and saves where the
 * handles are. Start makes the handles, named after this object plus "p[column,row]", and loads
 * their positions from the ProjectorSetting settings; if any is missing, or ResetOnStart is set,
 * Reset spreads them over cam1's view. Update watches the handles, rebuilds one patch per grid
 * cell with CreatePlaneEx and merges the patches into the shared mesh. The collider is refreshed
 * and OnMeshComplete raised one frame after a rebuild. The grid needs at least two columns and
 * rows, since spacing and UVs divide by one less than each count.
 */
using UnityEngine;
using UnityEngine.Events;
using XMLSystem.Settings;

public class ProjectorPlane : MonoBehaviour
{
    public Texture[] calibrate_textures;
    public GameObject planeGO;
    public Camera cam1;
    private int _old_segmentsX, _old_segmentsY;
    /// <summary>
    /// Indexed [column, row], not [row, column].
    /// </summary>
    public Transform[,] points_manipulator;
    public int segmentsX = 3;
    public int segmentsY = 3;
    public int Manipulator_columns = 2;
    public int Manipulator_rows = 2;
    public bool ResetOnStart = true;
    public float DistanceFromCamera = 10f;
    public Material mat_calibrate;
    Mesh mesh;
    int textureselectorcounter = 0;
    Material def_mat = null;

    public Mesh GetMesh
    { 
	    get { return mesh; }
    }

    public bool AutoSnapToCameras = true;
    float timeEvent = 3f;


    private bool updateCollider = false;

    public UnityEvent OnMeshComplete;
    Vector3 old_camPos1;
    Vector3 old_camPos2;
    private int snapCount;
    private float t;

    void Start()
    {
        if (planeGO == null)
            planeGO = gameObject;

        MeshFilter mf = planeGO.GetComponent<MeshFilter>();
        if (mf == null || mf.sharedMesh == null)
        {
            if(mf == null)
                mf = planeGO.AddComponent<MeshFilter>();
            mesh = new Mesh();
            mesh.MarkDynamic();
            mf.sharedMesh = mesh;
        }
        else
        {
            // Reading mf.mesh gives this renderer its own mesh instance, so edits here do not
            // reach other objects sharing the original mesh.
            mesh = mf.mesh;
        }

        MeshCollider mc = planeGO.GetComponent<MeshCollider>();
        if (mc != null)
        {
            mc.sharedMesh = mesh;
        }

        // Any handles from an earlier run are removed first, so children are never duplicated.
        while (transform.childCount > 0)
        {
            DestroyImmediate(transform.GetChild(0).gameObject);
        }

        points_manipulator = new Transform[Manipulator_columns, Manipulator_rows];
        bool autoreset = false;
        for (int i = 0; i < Manipulator_rows; i++)
            for (int j = 0; j < Manipulator_columns; j++)
            {
                // Save uses the same key format, so renaming the object loses saved handle
                // positions.
                string pointName = gameObject.name + "p[" + j.ToString() + "," + i.ToString() + "]";
                var point = new GameObject(pointName, typeof(Manipulator));
                point.layer = planeGO.layer;
                point.transform.SetParent(this.transform);
                Vector3 position;
                if (XMLSettings.TryGetValue("ProjectorSetting", pointName, out position))
                {
                    point.transform.position = position;
                }
                else
                {
                    autoreset = true;
                }
                points_manipulator[j, i] = point.transform;
            }

        if (autoreset || ResetOnStart)
            Reset(false);
    }

    void Update()
    {
        bool updatemesh = false;

        if (AutoSnapToCameras)
        {
            // Besides following camera moves, this forces a Reset for the first ten frames. While
            // snapping is on, it overrides loaded positions and saves after each Reset.
            if (cam1.transform.position != old_camPos1 
                || snapCount < 10
                )
            {
                old_camPos1 = cam1.transform.position;
                Reset(true);
                snapCount++;
            }
        }

        for (int i = 0; i < Manipulator_rows; i++)
            for (int j = 0; j < Manipulator_columns; j++)
            {
                // hasChanged is cleared here, so only edits made since the last frame trigger a
                // rebuild.
                if (points_manipulator[j,i].hasChanged)
                {
                    updatemesh = true;
                    points_manipulator[j,i].hasChanged = false;
                }
            }

        // Runs the frame after a rebuild, since updateCollider is set at the end of that rebuild.
        if (updateCollider)
        {
            updateCollider = false;
            MeshCollider mc = planeGO.GetComponent<MeshCollider>();
            if (mc != null)
            {
                mc.inflateMesh = true;
                mc.sharedMesh = mesh;
            }
            OnMeshComplete.Invoke();
        }

        // On the first frame the remembered segment counts are 0, so a mesh is always built once.
        if (updatemesh || _old_segmentsX != segmentsX || _old_segmentsY != segmentsY)
        {
            _old_segmentsX = segmentsX;
            _old_segmentsY = segmentsY;

            // Each cell spans an equal UV share: with three columns a cell is 0.5 wide, so cell 0
            // gets 0 to 0.5 and cell 1 gets 0.5 to 1.
            float uvEndX = 1f / (Manipulator_columns - 1f);
            float uvEndY = 1f / (Manipulator_rows - 1f);

            float uvStepX = uvEndX;
            float uvStepY = uvEndY;

            float uvStartX = 0;
            float uvStartY = 0;

            CombineInstance[] combine = new CombineInstance[(Manipulator_columns - 1) * (Manipulator_rows - 1)];
            int combineIndex = 0;

            for (int i = 0; i < Manipulator_rows - 1; i++)
            {
                for (int j = 0; j < Manipulator_columns - 1; j++)
                {
                    Vector3 leftEdge = (points_manipulator[j, i + 1].position - points_manipulator[j, i].position);
                    // The midpoint of the cell's left edge; corners are given relative to it, and
                    // the patch is moved back there by the combine transform below.
                    Vector3 center = points_manipulator[j, i].position + leftEdge.normalized * leftEdge.magnitude * 0.5f;
                    Mesh planeMesh = new Mesh();

                    CreatePlaneEx(planeMesh,
                        points_manipulator[j, i].position - center, 
                        points_manipulator[j + 1, i].position - center,
                        points_manipulator[j, i + 1].position - center, 
                        points_manipulator[j + 1, i + 1].position - center,
                        segmentsX, segmentsY,
                        uvStartX, uvStartY,
                        uvEndX, uvEndY);

                    uvStartX += uvStepX;
                    uvEndX += uvStepX;

                    // The same midpoint is taken again in local space, because the combined mesh
                    // is built from these transforms.
                    leftEdge = (points_manipulator[j, i + 1].localPosition - points_manipulator[j, i].localPosition);
                    center = points_manipulator[j, i].localPosition + leftEdge.normalized * leftEdge.magnitude * 0.5f;

                    combine[combineIndex] = new CombineInstance();
                    combine[combineIndex].mesh = planeMesh;
                    combine[combineIndex].transform = Matrix4x4.TRS(center, Quaternion.identity, Vector3.one);
                    combineIndex++;

                }

                // UV x restarts at each new row while y moves down by one cell.
                uvStartX = 0;
                uvEndX = uvStepX;
                uvStartY += uvStepY;
                uvEndY += uvStepY;
            }

            mesh.Clear();
            mesh.CombineMeshes(combine);
            // The per-cell meshes are temporary; CombineMeshes has already copied their data.
            foreach (var ci in combine)
                Destroy(ci.mesh);

            updateCollider = true;
        }        
    }

    public void ShowManipulators(bool show = true)
    {

        for (int i = 0; i < Manipulator_rows; i++)
            for (int j = 0; j < Manipulator_columns; j++)
            {
                points_manipulator[j, i].gameObject.SetActive(show);
            }
    }


    #region Pleae
    /// <summary>
    /// Fills a mesh with a grid of segmentsX by segmentsY quads spanning four corners. Each row
    /// interpolates along the left and right edges, then across between them. With 3 by 3 segments
    /// it makes 16 vertices and 18 triangles (54 indices). Every normal is straight up whatever the
    /// corners' tilt, and UVs run evenly from the start to the end values.
    /// </summary>
    public static void CreatePlaneEx(Mesh mesh, Vector3 p_lt, Vector3 p_rt, Vector3 p_lb, Vector3 p_rb, int segmentsX, int segmentsY, float uv_x_start = 0, float uv_y_start = 0, float uv_x_end = 1f, float uv_y_end = 1f)
    {
        mesh.Clear();

        Vector3[] vertices = new Vector3[(segmentsX + 1) * (segmentsY + 1)];
        Vector2[] uv = new Vector2[vertices.Length];
        Vector3[] normals = new Vector3[vertices.Length];
        int[] triangles = new int[(segmentsY * segmentsX) * 2 * 3];

        int vertexIndex = 0, triangleIndex = 0;

        float uvxpos = uv_x_start, uvypos = uv_y_start;
        float uvstepx = (uv_x_end - uv_x_start) / (segmentsX);
        float uvstepy = (uv_y_end - uv_y_start) / (segmentsY);

        for (int i = 0; i < segmentsY + 1; i++)
        {
            Vector3 lb = Vector3.Lerp(p_lt, p_lb, (float)i / segmentsY);
            Vector3 rb = Vector3.Lerp(p_rt, p_rb, (float)i / segmentsY);
            uvxpos = uv_x_start;
            for (int j = 0; j < segmentsX + 1; j++)
            {
                vertices[vertexIndex] = Vector3.Lerp(lb, rb, (float)j / segmentsX);
                uv[vertexIndex] = new Vector2(uvxpos, uvypos);
                normals[vertexIndex] = Vector3.up;

                // The last row and column add vertices only; each earlier vertex starts the quad
                // below and to its right.
                if (i < segmentsY && j < segmentsX)
                {
                    // Two triangles per quad: v, v+1, v+row+1 and v+row+1, v+row, v, where row is
                    // segmentsX+1.
                    triangles[triangleIndex++] = (short)(vertexIndex);
                    triangles[triangleIndex++] = (short)(vertexIndex + 1);
                    triangles[triangleIndex++] = (short)(vertexIndex + (segmentsX + 1) + 1);
                    triangles[triangleIndex++] = (short)(vertexIndex + (segmentsX + 1) + 1);
                    triangles[triangleIndex++] = (short)(vertexIndex + (segmentsX + 1));
                    triangles[triangleIndex++] = (short)(vertexIndex);
                }

                vertexIndex++;
                uvxpos += uvstepx;
            }
            uvypos += uvstepy;
        }

        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.normals = normals;
        mesh.triangles = triangles;
        mesh.RecalculateTangents();
        mesh.RecalculateBounds();

    }
    #endregion

    /// <summary>
    /// Each call steps through calibration textures on mat_calibrate, then restores the default.
    /// With three textures, calls one to three show textures 0, 1 and 2, and call four restores the
    /// default; the next call starts again. With no textures, the first call swaps in and restores
    /// at once.
    /// </summary>
    public void ToggleTexture()
    {
        var mr = planeGO.GetComponent<MeshRenderer>();
        if (def_mat == null)
        {
            def_mat = mr.sharedMaterial;
            mr.material = mat_calibrate;
        }
        if (textureselectorcounter < calibrate_textures.Length)
        {
            mr.sharedMaterial.mainTexture = calibrate_textures[textureselectorcounter];
            textureselectorcounter++;
        }
        else
        {
            textureselectorcounter = 0;
            mr.sharedMaterial = def_mat;
            def_mat = null;
        }
    }

    /// <summary>
    /// Places the four corner handles at cam1's screen corners, DistanceFromCamera in front of it,
    /// then respaces every handle on a grid spanned by the top and left edges. With three columns
    /// and a 12-unit top edge, the handles sit at 0, 6 and 12.
    /// </summary>
    public void Reset(bool SaveOnReset = true)
    {
        Vector3 p0 = new Vector3(0f, Screen.height, DistanceFromCamera);
        Vector3 p1 = new Vector3(Screen.width, Screen.height, DistanceFromCamera);
        Vector3 p2 = new Vector3(0, 0, DistanceFromCamera);
        Vector3 p3 = new Vector3(Screen.width, 0, DistanceFromCamera);

        points_manipulator[0, 0].position = cam1.ScreenToWorldPoint(p0);
        points_manipulator[Manipulator_columns - 1, 0].position = cam1.ScreenToWorldPoint(p1);
        points_manipulator[0, Manipulator_rows - 1].position = cam1.ScreenToWorldPoint(p2);
        points_manipulator[Manipulator_columns - 1, Manipulator_rows - 1].position = cam1.ScreenToWorldPoint(p3);

        var topLeft = points_manipulator[0, 0].position;
        var topRight = points_manipulator[Manipulator_columns - 1, 0].position;
        var bottomLeft = points_manipulator[0, Manipulator_rows - 1].position;

        var topEdge = (topRight - topLeft);
        var leftEdge = (bottomLeft - topLeft);

        float stepX = topEdge.magnitude / (Manipulator_columns - 1);
        float stepY = leftEdge.magnitude / (Manipulator_rows - 1);
        
        Vector3 start = topLeft;

        for (int i = 0; i < Manipulator_rows; i++)
        {
            for (int j = 0; j < Manipulator_columns; j++)
            {
                // The bottom-right handle is placed as top-left plus both edges, overriding the
                // position projected for it above.
                points_manipulator[j, i].position = start + topEdge.normalized * stepX * j;
            }

            start += leftEdge.normalized * stepY;
        }

        if (SaveOnReset) Save();
    }

    /// <summary>
    /// Сохранить настройки положения нодов
    /// </summary>
    public void Save()
    {
        for (int i = 0; i < Manipulator_rows; i++)
            for (int j = 0; j < Manipulator_columns; j++)
            {
                string pointName = gameObject.name + "p[" + j.ToString() + "," + i.ToString() + "]";
                // Positions are stored as text with five decimals, under the same keys Start
                // reads.
                XMLSettings.SetValue("ProjectorSetting", pointName, points_manipulator[j, i].position.ToString("F5"));
            }
        XMLSettings.Save();
    }
}
