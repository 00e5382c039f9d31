/*
 * Moves a bullet toward its fixed target each frame and spins it. The bullet is removed with an
 * explosion when it arrives, or when it touches an object tagged Player, which also damages the
 * tower.
 */
using UnityEngine;

public class Bullet : MonoBehaviour
{
    public float speed = 1;
    public float damage = 1;
    public Vector3 target;

    // Update is called once per frame
    void Update()
    {
        // speed is a distance per frame, not per second, because it is not scaled by
        // Time.deltaTime.
        transform.position = Vector3.MoveTowards(transform.position, target, speed);
        if (transform.position == target)
        {
            BulletSpawner.SpawnExplosion(transform.position);
            Destroy(gameObject);
        }

        transform.Rotate(0, Time.deltaTime * 100, 0);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Player")
        {
            BulletSpawner.SpawnExplosion(transform.position);
            Destroy(gameObject);
            GameController.TowerDamage(damage);
        }
    }
}
