using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Включает  обработку команд по сети UDPController: "closeapp", "menu"
/// </summary>
public class BaseGame : MonoBehaviour
{
    // Use this for initialization
    protected virtual void Start()
    {
        // "CLOSEAPP"
        UDPController.Register("closeapp", (string cmd) =>
        {
            Application.Quit();
        });

        // "MENU"
        UDPController.Register("menu", (string cmd) =>
        {
            SceneManager.LoadScene(0);
        });
    }

    protected virtual void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            SceneManager.LoadScene(0);
        }
    }

    /// <summary>
    /// Subclasses overriding this must call base so these commands are freed.
    /// </summary>
    protected virtual void OnDestroy()
    {
        UDPController.Unregister("closeapp");
        UDPController.Unregister("menu");
    }
}
