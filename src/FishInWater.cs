/*
 * Swims one fish toward a local-space target point by turning gradually and moving forward every
 * frame.
 */
using UnityEngine;

public class FishInWater : MonoBehaviour
{ 
    public float speed = 1;
    public float speedRotation = 3;
    public Vector3 toPoint = Vector3.zero;
    Quaternion toRotation = Quaternion.identity;
    Animator anim;

    void Start()
    {
        anim = GetComponent<Animator>();
    }
	
	// Update is called once per frame
	void Update()
    {
        // dot compares forward with the target-to-fish direction. It is -1 when facing the target,
        // giving animation speed 1 + 2*speedRotation, and 1 when facing away, giving speed 1.
        float dot = Vector3.Dot(transform.forward, (transform.localPosition-toPoint).normalized);
        anim.speed = 1 + Mathf.Abs(1 - dot) * speedRotation;
        toRotation = Quaternion.LookRotation((toPoint - transform.localPosition).normalized, Vector3.up);
        transform.localRotation = Quaternion.Lerp(transform.localRotation, toRotation, Time.deltaTime * speedRotation);

        transform.localPosition += transform.forward * Time.deltaTime * speed;
    }

    public void SetToPoint(Vector3 to)
    {
        toPoint = to;
    }
}
