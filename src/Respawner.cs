using UnityEngine;

public class Respawner : MonoBehaviour
{
    private RectTransform rtr;
    // Use this for initialization
    void Start()
    {
        rtr = GetComponent<RectTransform>();
    }
    /// <summary>
    /// Spawns pref at a random point inside this rect, then moves it under parent.
    /// </summary>
    public T Respawn<T>(T pref, Transform parent) where T : MonoBehaviour
    {
        int halfWidth = (int)(rtr.rect.width / 2);
        int halfHeight = (int)(rtr.rect.height / 2);
        var x = Random.Range(-halfWidth, halfWidth);
        var y = Random.Range(-halfHeight, halfHeight);
        // Instantiating under this transform first makes anchoredPosition relative to this rect
        // before the reparent.
        var go = Instantiate(pref, transform);
        var rtrGo = go.GetComponent<RectTransform>();
        rtrGo.anchoredPosition = new Vector2(x, y);
        rtrGo.SetParent(parent);
        return go;
    }
}
