/*
 * Static helpers that spawn bullets and short-lived explosions. Each call finds the scene's
 * BulletSpawner the first time and caches it in a static field, so one instance with both prefabs
 * set must exist in the scene.
 */
using UnityEngine;

public class BulletSpawner : MonoBehaviour
{
    public GameObject bulletPref;
    public GameObject explosionPref;

    private static BulletSpawner instance = null;

    public static void Spawn(Vector3 from, Vector3 dir, float damage)
    {
        if (instance == null)
            instance = FindObjectOfType<BulletSpawner>();
        var bullet = Instantiate(instance.bulletPref, from, Quaternion.LookRotation(dir));
        // With a unit-length dir, the bullet's target lies 70 units from the spawn point along
        // that direction.
        bullet.GetComponent<Bullet>().target = from + dir * 70;
        bullet.GetComponent<Bullet>().damage = damage;
    }


    public static void SpawnExplosion(Vector3 pos)
    {
        if (instance == null)
            instance = FindObjectOfType<BulletSpawner>();
        var explode = Instantiate(instance.explosionPref, pos, Quaternion.identity);
        // The explosion object is removed two seconds after it is created.
        Destroy(explode, 2);
    }


}
