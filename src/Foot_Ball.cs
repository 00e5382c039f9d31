/*
 * Pushes this ball with an impulse along the contact normal whenever it hits anything not tagged
 * Border.
 */
using UnityEngine;

public class Foot_Ball : MonoBehaviour
{
    Rigidbody rb;
    private void Start()
    {
        rb = GetComponent<Rigidbody>();
        impulseForce = XMLSystem.Settings.XMLSettings.GetValueWithAdd("FOOTBALL", "impulseForce", impulseForce);
        impulseStayForce = XMLSystem.Settings.XMLSettings.GetValueWithAdd("FOOTBALL", "impulseStayForce", impulseStayForce);
    }

    /// <summary>
    /// This default is replaced in Start by the FOOTBALL setting.
    /// </summary>
    float impulseForce = 0.5f;
    float impulseStayForce = 0.5f;

    private void OnCollisionEnter(Collision collision)
    {
        // Only the first contact point and its normal are used.
        if (!collision.gameObject.CompareTag("Border"))
            rb.AddForceAtPosition(collision.contacts[0].normal * impulseForce, collision.contacts[0].point, ForceMode.Impulse);
    }
}
