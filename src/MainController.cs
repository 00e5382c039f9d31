/*
 * Keeps one MainController across scene loads: the first to wake becomes Instance and is kept
 * alive, later copies destroy their own GameObject.
 */
using UnityEngine;

public class MainController : MonoBehaviour 
{
    static MainController instance;
    public static MainController Instance
    {
        get
        {
            return instance;
        }
    }
    public enum Language {En, Ru};
    public Language lang;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
