/*
 * Spawns a prefab at a random spot inside this object's rect and hands it to another parent.
 */
using UnityEngine;

public class Respawner : MonoBehaviour
{
    private RectTransform rtr;
    // Use this for initialization
    void Start()
    {
        rtr = GetComponent<RectTransform>();
    }
    public T Respawn<T>(T pref, Transform parent) where T : MonoBehaviour
    {
        int halfWidth = (int)(rtr.rect.width / 2);
        int halfHeight = (int)(rtr.rect.height / 2);
        var x = Random.Range(-halfWidth, halfWidth);
        var y = Random.Range(-halfHeight, halfHeight);
        var spawned = Instantiate(pref, transform);
        var spawnedRtr = spawned.GetComponent<RectTransform>();
        spawnedRtr.anchoredPosition = new Vector2(x, y);
        // SetParent keeps the world position by default, so the object stays at the spot chosen
        // inside this rect.
        spawnedRtr.SetParent(parent);
        return spawned;
    }
}
