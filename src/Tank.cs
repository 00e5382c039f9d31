/*
 * A tank that steers toward toPos in its parent's local XZ plane without stopping, follows ground
 * height and slope by raycasting down, and is destroyed when the ground under it jumps or rises
 * past the depth limit. TanksController creates these tanks and sets their targets. The class also
 * has grid helpers: GetGridPosition maps a position to a cell of the depth grid, and
 * GetMeshPolygon returns that cell's corner points. Intersect is a standalone ray–triangle test.
 */
using UnityEngine;
using XMLSystem.Settings;

public class Tank : MonoBehaviour
{
    public float speed = 1;
    public float speedRotation = 2;
    public Vector2 toPos;
    public LayerMask ground;

    public Transform normalTransform;
    public GameObject explosionPref;

    private float YPos;
    private bool isStart = true;
    private DepthSourceViewNature kinectDataDepth;
    private Vector3 normal = Vector3.up;
    private float killsensorMax = 2f;
    private float killsensorMin = 2f;
    public MeshRenderer[] m_renderer;

    // Use this for initialization
    void Start()
    {
        kinectDataDepth = FindObjectOfType<DepthSourceViewNature>();

        killsensorMax = XMLSettings.GetValueWithAdd("TANKSGAME", "killsensorMax", killsensorMax);
        killsensorMin = XMLSettings.GetValueWithAdd("TANKSGAME", "killsensorMin", killsensorMin);

        // Copies the TANKSGAME setting, which defaults to true, into kinectDataDepth.UsePhisycs.
        kinectDataDepth.UsePhisycs = XMLSettings.GetValueWithAdd("TANKSGAME", "kinectDataDepth.UsePhisycs", true);


        foreach (var item in m_renderer)
        {
            item.material.color = UnityEngine.Random.ColorHSV();
            // col ends up as the last renderer's colour and is used by the gizmo.
            col = item.material.color;
        }
    }

    private Color col;
    // Update is called once per frame
    void Update()
    {
        // toPos.y is used as the z coordinate; the +10 on y is dropped when dir.y is zeroed.
        Vector3 dir = new Vector3(toPos.x, transform.localPosition.y + 10, toPos.y) - transform.localPosition;
        dir.y = 0;
        dir.Normalize();

        // LookRotation is skipped for a zero direction, which occurs when the tank stands exactly
        // over its target.
        if (dir != Vector3.zero)
        {
            Quaternion rotation = Quaternion.LookRotation(dir, normal);

            transform.localRotation = Quaternion.Lerp(transform.localRotation, rotation, Time.deltaTime * speedRotation);

        }


        var toposition = transform.position;
        toposition.y = YPos;
        transform.position = toposition;

        // The tank moves forward every frame, so after reaching toPos it keeps circling around it.
        transform.localPosition += transform.forward * Time.deltaTime * speed;

        Ray ray = new Ray(transform.position + Vector3.up * 10, -Vector3.up);

        RaycastHit hit;
        bool kill = false;
        if (Physics.Raycast(ray, out hit, 5000, ground.value))
        {
            var dif = Mathf.Abs(YPos - hit.point.y);
            // A ground-height change of more than 0.5 since the previous hit marks the tank for
            // destruction, except on the very first hit.
            kill = !isStart && dif > 0.5f;
            YPos = hit.point.y;

            normal = hit.normal;

           
            isStart = false;
        }

        float depthRange = kinectDataDepth.MaxDepth - kinectDataDepth.MinDepth;

        // Destroying the tank empties its slot in TanksController, which then creates a new tank
        // there.
        if (kill || YPos > depthRange - killsensorMax)
        {
            var explode = Instantiate(explosionPref, transform.position + Vector3.up * 50, Quaternion.identity);
            Destroy(explode, 2);

            Destroy(gameObject);
        }
    }


    /// <summary>
    /// Shifts the position by half of (grid size + 1) and flips z. For GridSize (10,8) and tankPos
    /// (0,0,0), pos2D is (5.5,4.5), so x = ceil(5.5) - 1 = 5 and y = 4.
    /// </summary>
    public Vector2 GetGridPosition(Vector3 tankPos)
    {
        Vector2 gridSize = kinectDataDepth.GridSize;

        Vector2 pos2D = (gridSize + Vector2.one) / 2 + new Vector2(tankPos.x, -tankPos.z);
        int x = Mathf.CeilToInt(pos2D.x) - 1;
        int y = (int)pos2D.y;
        return new Vector2(x, y);
    }

    /// <summary>
    /// Treats the triangle array as six indices per cell, stored row by row, and uses entries 0, 1,
    /// 5 and 2 of the cell's block as its corners, shifted by the depth view's world position. For
    /// cell (5,4) in a grid 10 wide, the index is 45 and the entries used are 270 to 275. Returns
    /// null when that block starts past the end of the array.
    /// </summary>
    public Vector3[] GetMeshPolygon(Vector2 gridPosition)
    {
        Vector2 gridSize = kinectDataDepth.GridSize;


        int index = (int)(gridPosition.y * gridSize.x + gridPosition.x);
        int[] DepthMeshTriangles = kinectDataDepth.GridTriangles;
        if (index * 6 < DepthMeshTriangles.Length)
            return new Vector3[] {
            kinectDataDepth.GridPoints[DepthMeshTriangles[index * 6]] + kinectDataDepth.transform.position,
            kinectDataDepth.GridPoints[DepthMeshTriangles[index * 6 + 1]] + kinectDataDepth.transform.position,
            kinectDataDepth.GridPoints[DepthMeshTriangles[index * 6 + 5]] + kinectDataDepth.transform.position,
            kinectDataDepth.GridPoints[DepthMeshTriangles[index * 6 + 2]] + kinectDataDepth.transform.position
        };

        return null;

    }


    Vector3 GetNormal(Vector3 a, Vector3 b, Vector3 c)
    {
        return Vector3.Normalize(Vector3.Cross(b - a, c - a));
    }


    /// <summary>
    /// Möller–Trumbore ray–triangle test: returns true only when the ray crosses the triangle
    /// inside its edges (u ≥ 0, v ≥ 0, u + v ≤ 1) at a point in front of the ray's origin.
    /// </summary>
    public static bool Intersect(Vector3 p1, Vector3 p2, Vector3 p3, Ray ray)
    {
        Vector3 e1 = p2 - p1;
        Vector3 e2 = p3 - p1;
        Vector3 s1 = Vector3.Cross(ray.direction, e2);
        float divisor = Vector3.Dot(e1, s1);

        // A divisor near zero means the ray runs parallel to the triangle's plane.
        if (divisor > -Mathf.Epsilon && divisor < Mathf.Epsilon)
            return false;
        float invDivisor = 1 / divisor;

        // Compute first barycentric coordinate
        Vector3 d = ray.origin - p1;
        float u = Vector3.Dot(d, s1) * invDivisor;
        if (u < 0 || u > 1)
            return false;

        // Compute second barycentric coordinate
        Vector3 s2 = Vector3.Cross(d, e1);
        float v = Vector3.Dot(ray.direction, s2) * invDivisor;
        if (v < 0 || u + v > 1)
            return false;

        // Compute _t_ to intersection point
        if (Vector3.Dot(e2, s2) * invDivisor > Mathf.Epsilon)
            return true;
        return false;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = col;
        // Draws the target relative to the parent's position, so the tank needs a parent.
        Gizmos.DrawSphere(transform.parent.position + new Vector3(toPos.x, transform.localPosition.y + 10, toPos.y), 1);
        Gizmos.color = Color.white;
    }

}
