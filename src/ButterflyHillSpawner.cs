/*
 * Spawns Troll monsters from a small set of randomly chosen spawn points, each marked by a hole
 * object kept on the ground. The points are picked by SetMonsterSpawnPoints, or lazily on the
 * first spawn, and CreateSpawnerObject draws among them. Monster speed and count are pushed into
 * the spawned objects and into the base class's dragons array.
 */
using UnityEngine;
using XMLSystem;
using XMLSystem.Settings;

public class ButterflyHillSpawner : SpawnerController
{
    int[] spawnerPointsIndexes;

    public GameObject holePref;
    public Transform holesParent;
    public LayerMask ground;

    float monster_speed = 4;

    protected override void LoadSettings()
    {
        MaxCountObjectName = "ButterflyHill_MaxCountMonster";
        // The count is read from the GAMES section under the key set just above.
        MaxCountTanks = XMLSettings.GetValueWithAdd<int>("GAMES", MaxCountObjectName, MaxCountTanks);
    }

    protected override void Update()
    {
        base.Update();

        for (int i = 0; i < holesParent.childCount; i++)
        {
            Transform hole = holesParent.GetChild(i);

            Vector3 targetPos = hole.position;
            Ray ray = new Ray(targetPos + Vector3.up * 10, -Vector3.up);
            RaycastHit hit;
            Vector3 normal = Vector3.up;
            if (Physics.Raycast(ray, out hit, 5000, ground.value))
            {
                // Each hole sits one unit above the ground hit by a ray cast down from 10 units
                // above it.
                targetPos.y = hit.point.y + 1;
                normal = hit.normal;
            }

            // Lerp by deltaTime*4 eases each hole toward the ground height and slope over several
            // frames instead of snapping.
            hole.position = Vector3.Lerp(hole.position, targetPos, Time.deltaTime * 4);
            hole.up = Vector3.Lerp(hole.up, normal, Time.deltaTime * 4);
        }
    }

    public void SetMonsterSpeed(float speed)
    {
        // Clamped to 2..6, e.g. 10 becomes 6; already spawned Trolls get the new speed too.
        monster_speed = Mathf.Clamp(speed, 2, 6);
        // update monner monster speed
        for (int i = 0; i < dragons.Length; i++)
        {
            if (dragons[i] != null)
            {
                Troll troll = dragons[i].GetComponent<Troll>();
                if (troll != null)
                {
                    troll.speed = monster_speed;
                }
            }
        }
    }

    public void SetMonsterCount(int count)
    {
        MaxCountTanks = count;

        // A negative count leaves the array as it is.
        if (MaxCountTanks >= 0)
        {
            System.Array.Resize(ref dragons, MaxCountTanks);
        }
    }

    public void SetMonsterSpawnPoints(int count)
    {
        if (spawnPoints != null)
        {
            spawnerPointsIndexes = new int[count];

            // destroy old pref
            while (holesParent.childCount > 0)
            {
                // DestroyImmediate lets this loop end: a deferred Destroy would leave childCount
                // unchanged.
                DestroyImmediate(holesParent.GetChild(0).gameObject);
            }

            for (int i = 0; i < spawnerPointsIndexes.Length; i++)
            {
                // Indexes are drawn independently, so two holes can share one spawn point.
                spawnerPointsIndexes[i] = Random.Range(0, spawnPoints.Length);

                Vector3 pos = GetSpawnerPoint(spawnerPointsIndexes[i]);
                Instantiate(holePref, pos, Quaternion.identity, holesParent);
            }
        }
    }

    protected override MovableObject CreateSpawnerObject()
    {
        if(spawnerPointsIndexes == null && spawnPoints != null)
        {
            // On the first spawn with no points chosen yet, two are picked.
            SetMonsterSpawnPoints(2);
        }

        Vector3 pos = GetSpawnerPoint(spawnerPointsIndexes[Random.Range(0, spawnerPointsIndexes.Length)]);
        // Random yaw from 0 to 360, parented under the spawner.
        MovableObject res = Instantiate(dragonPref, pos, Quaternion.Euler(0, Random.Range(0, 360), 0), transform);
        Troll troll = res.GetComponent<Troll>();
        if (troll != null)
        {
            troll.speed = monster_speed;
        }
        return res;
    }
}
