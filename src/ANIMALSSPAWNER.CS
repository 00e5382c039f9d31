using UnityEngine;

public class AnimalsSpawner : SpawnerBehaviour
{
    public int MaxCountAnimals = 5;
    public float minAlpha = 5;
    public float maxAlpha = 10;
    public Volcano volcano;
    public MovableObject[] animalPrefs;
    public LayerMask ground;
    private MovableObject[] animals;
    private bool isInit;
    private float t;
    private float timeWait;
    // Use this for initialization
    protected override void Started()
    {
        animals = new MovableObject[MaxCountAnimals];
        isInit = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (!isInit)
        {
            return;
        }
        if (Time.time - t > timeWait)
        {
            timeWait = Random.Range(1f, 3f);
            t = Time.time;
            for (int i = 0; i < animals.Length; i++)
            {
                if (animals[i] == null)
                {
                    animals[i] = CreateAnimal();
                }
                var animalPos = animals[i].transform.position;
                animals[i].NeedHide = !PointInRange(animalPos.y) || volcano != null && volcano.HasVolcano(animalPos.x, animalPos.z);
                if (animals[i].NeedHide)
                {
                    if (Time.time - animals[i].t > 2)
                    {
                        animals[i].GetComponent<TreeGrowth>().IsGrowth = false;
                    }
                }
                else
                {
                    if (Time.time - animals[i].t > 2)
                    {
                        animals[i].GetComponent<TreeGrowth>().IsGrowth = true;
                    }
                }
            }
        }
    }

    internal MovableObject CreateAnimal()
    {
        var pos = RandomPointInVisibleAreaScreenRect();
        var spawnPos = (Vector3)pos;
        spawnPos.z = pos.y;
        return Instantiate(animalPrefs[Random.Range(0, animalPrefs.Length)], spawnPos, Quaternion.identity, transform);
    }

    private bool PointInRange(float y)
    {
        y = Mathf.Abs(y);
        return y > minAlpha && y < maxAlpha;
    }
}
