/*
 * Switches a flower between growing and hiding child animations. Any collider not tagged Flower
 * that enters or stays in its trigger calls OnHide, and SelfDestroy removes it immediately.
 */
using UnityEngine;

public class Flower : MonoBehaviour
{
    public AnimatedElementEx Growing;
    public AnimatedElementEx Hiding;

    public void OnHide()
    {
        if (!Growing.gameObject.activeSelf)
        {
            Growing.gameObject.SetActive(false);
            Hiding.gameObject.SetActive(true);
        }
    }
    public void OnShow()
    {
        // OnShow does nothing while the hiding object is active.
        if (!Hiding.gameObject.activeSelf)
        {
            Growing.gameObject.SetActive(true);
            Hiding.gameObject.SetActive(false);
        }
    }
    public void SelfDestroy()
    {
        DestroyImmediate(gameObject);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!collision.gameObject.CompareTag("Flower"))
        {
            OnHide();
        }
    }
    private void OnTriggerStay2D(Collider2D collision)
    {
        if (!collision.gameObject.CompareTag("Flower"))
        {
            OnHide();
        }
    }
}
