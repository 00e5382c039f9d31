/*
 * Carries a string between scenes: the static field survives scene loads, and Start raises
 * OnApplyArgs with it, or null if it was never set.
 */
using UnityEngine;
using UnityEngine.Events;

public class SceneArguments : MonoBehaviour {
    [System.Serializable]
    public class ApplyArguments : UnityEvent<string> { };

    private static string arguments;
    public ApplyArguments OnApplyArgs;

    public static void SetArguments(string args) {
        arguments = args;
        Debug.Log("Set arguments: " + args);
    }
    void Start() {
        OnApplyArgs.Invoke(arguments);
    }
}
