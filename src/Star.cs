/*
 * Wanders a UI element: it moves toward a random local point inside the parent RectTransform's
 * rect at speed units per second and picks a new point on arrival.
 */
using UnityEngine;

public class Star : MonoBehaviour
{
    private Vector3 targetPoint;
    public float speed;
    private GameObject starBase;


    void Start()
    {
        starBase = transform.parent.gameObject;
        GenerateNewTarget();
    }

    void Update()
    {
        transform.localPosition = Vector3.MoveTowards(transform.localPosition, targetPoint, speed * Time.deltaTime);

        // MoveTowards returns the target exactly once within reach, so this equality is met.
        if(transform.localPosition == targetPoint)
        {
            GenerateNewTarget();
        }

        // Outside the parent rect, the Rigidbody2D velocity is cleared.
        if(!transform.parent.GetComponent<RectTransform>().rect.Contains(GetComponent<RectTransform>().anchoredPosition))
        {
            GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        }
    }

    void GenerateNewTarget()
    {
        targetPoint = new Vector3(Random.Range(-starBase.GetComponent<RectTransform>().rect.width / 2, starBase.GetComponent<RectTransform>().rect.width / 2),
            Random.Range(-starBase.GetComponent<RectTransform>().rect.height / 2, starBase.GetComponent<RectTransform>().rect.height / 2),
            transform.localPosition.z);
    }
}
