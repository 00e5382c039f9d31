/*
 * Fills an aquarium volume with maxCount fish, split into groups of groupCount consecutive fish
 * that share one target point. Every 1 to 4 seconds it sends one random group to a new point. The
 * bound's x and y map to local x and z, with height between YMin and YMax.
 */
using UnityEngine;

public class FishInWaterController : MonoBehaviour
{
    public FishInWater fishPrefab;
    public float YMax = -0.02f;
    public float YMin = -0.2f;
    public Rect aquariumBound = Rect.MinMaxRect(-1, -1, 1, 1);
    public int maxCount = 12;
    public int groupCount = 4;

    float t = 0;
    float timeUpdate = 0;
    FishInWater[] fishes;

	// Use this for initialization
	void Start()
    {
        fishes = new FishInWater[maxCount];

        int index = -1;
        Vector3 toPoint = Vector3.zero;
        for (int i = 0; i < maxCount; i++)
        {
            fishes[i] = Instantiate(fishPrefab, transform, false);
            fishes[i].transform.localPosition = new Vector3(Random.Range(aquariumBound.xMin, aquariumBound.xMax), Random.Range(YMin, YMax), Random.Range(aquariumBound.yMin, aquariumBound.yMax));
            fishes[i].transform.localRotation = Quaternion.Euler(Random.Range(-10, 10), Random.Range(0, 360), 0);
            fishes[i].transform.localScale *= Random.Range(1F, 1.5F);

            // Each fish gets a speed from 0.1 to 0.2 and turns at three times its speed.
            fishes[i].speed = Random.Range(0.1f, 0.2f);
            fishes[i].speedRotation = fishes[i].speed * 3;

            // A new group and target start whenever i / groupCount changes: with groupCount 4,
            // fish 0 to 3 share one point and fish 4 to 7 the next.
            if (index != i / groupCount)
            {
                index = i / groupCount;
                toPoint = new Vector3(Random.Range(aquariumBound.xMin, aquariumBound.xMax), Random.Range(YMin, YMax), Random.Range(aquariumBound.yMin, aquariumBound.yMax));
            }

            fishes[i].SetToPoint(toPoint);
        }
    }
	
	// Update is called once per frame
	void Update()
    {
        // The first retarget comes after at least one frame, since t and timeUpdate both start at
        // 0.
        if (t > timeUpdate)
        {
            t = 0;
            timeUpdate = Random.Range(1f, 4f);

            // Draws a group index over all groups, maxCount / groupCount rounded up.
            int index = Random.Range(0, (maxCount + groupCount - 1) / groupCount);
            Vector3 toPoint = new Vector3(Random.Range(aquariumBound.xMin, aquariumBound.xMax), Random.Range(YMin, YMax), Random.Range(aquariumBound.yMin, aquariumBound.yMax));
            for (int i = 0; i < maxCount; i++)
            {
                if (index == i / groupCount)
                {
                    fishes[i].SetToPoint(toPoint);
                }
            }
        }
        else
        {
            t += Time.deltaTime;
        }
    }
}
