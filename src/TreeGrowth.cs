/*
 * Scales an object along a curve, growing or shrinking, and keeps it on the ground with a downward
 * raycast.
 */
using UnityEngine;

public class TreeGrowth : MonoBehaviour
{

    public AnimationCurve curve;
    public Vector3 scale = Vector3.one;
    public LayerMask ground;

    public bool IsGrowth
    {
        get => isGrowth; set
        {
            // Switching direction restarts the animation at t = 0.
            if (isGrowth != value) t = 0f;
            isGrowth = value;
        }
    }

    private bool isGrowth = true;
    private float t = 0f;
    private float YPos;

    private void OnEnable()
    {
        t = 0f;
    }

    // Update is called once per frame
    void Update()
    {
        // Runs until t reaches the last key's time; shrinking reads the curve backwards through 1
        // - t.
        if(t < curve.keys[curve.length - 1].time)
        {
            transform.localScale = Vector3.LerpUnclamped(Vector3.zero, scale, curve.Evaluate(IsGrowth ? t : 1f - t));
            t += Time.deltaTime;    
        }

        Vector3 pos = transform.position;
        pos.y = YPos;
        transform.position = pos;

        RaycastHit hit;
        // The hit height is applied on the next frame, so the first frame sits at y = 0.
        if(Physics.Raycast(new Ray(transform.position + Vector3.up * 100f, -Vector3.up), out hit, 5000f, ground.value))
        {
            YPos = hit.point.y;
        }
    }

}
