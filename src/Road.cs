using UnityEngine;

/// <summary>
/// Scrolls the road texture and slides the line strip in step, both driven by one phase t.
/// </summary>
public class Road : MonoBehaviour
{
    public float speed = 0.1f;
    public float linespeed = 1;
    private float t;
    public Material roadMat;
    public RectTransform lineRoad;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        roadMat.mainTextureOffset = new Vector2(t, 0);
        lineRoad.anchoredPosition = new Vector2(-lineRoad.sizeDelta.x * linespeed * t, 0);
        // t wraps in [0,1), so the texture offset and the line strip reset together once per
        // cycle.
        t = Mathf.Repeat(t + Time.deltaTime * speed, 1f);
    }
}
