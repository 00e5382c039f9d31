/*
 * Plays this object's AudioSource each time a 2D collider enters its trigger; leaving or staying
 * inside the trigger does nothing.
 */
using UnityEngine;

public class NoteButton : MonoBehaviour
{
    public PianoGame track;
    private Collider2D car_collider;
    private bool HasCaptured;

    private Transform parentCapture;
    private AudioSource source;

    // Use this for initialization
    void Start()
    {
        source = GetComponent<AudioSource>();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        source.Play();
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
    }
}
