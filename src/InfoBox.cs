using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scene's message box, left visible in the scene: it hides itself at load; Show puts a heading and a body into
/// its texts and shows it.
/// </summary>
public class InfoBox : MonoBehaviour
{
    static InfoBox instance;
    public Text headingText;
    public Text bodyText;

    private void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    public static void Show(string heading, string body, System.Action onClose)
    {
        instance.headingText.text = heading;
        instance.bodyText.text = body;
        instance.gameObject.SetActive(true);
    }
}
