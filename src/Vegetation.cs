/*
 * Keeps one vegetation object per spawn point and grows or shrinks each one by its height and by
 * any volcano under it. BeforeStart fills in missing scene references. Started reads the depth
 * limits from XML settings and sizes the slot array. Update fills empty slots at random spawn
 * points, then switches TreeGrowth once a hide state has held for over two seconds.
 */
using XMLSystem.Settings;
using UnityEngine;

public class Vegetation : SpawnerBehaviour {
    public Volcano volcano;
    public float minAlpha = 5, maxAlpha = 10;
    public float DistanceBetwen = 5;
    public GameObject[] vegetationsPrefab;
    VegetationInfo[] createdVeg;

    protected override void BeforeStart()
    {
        if(volcano == null)
        {
            volcano = FindObjectOfType<Volcano>();
        }
        if (VisibleArea == null)
        {
            VisibleArea = FindObjectOfType<Faders>();
        }
        type = SpawnerType.FullScreen;
    }

    protected override void Started()
    {
        minAlpha = XMLSettings.GetValueWithAdd("Vegetation", "minDepth", minAlpha);
        maxAlpha = XMLSettings.GetValueWithAdd("Vegetation", "maxDepth", maxAlpha);
        createdVeg = new VegetationInfo[spawnPoints.Length];
        kinectDataDepth.UsePhisycs = true;
    }

    private void Update()
    {
        // Update does nothing until Started has sized the array.
        if(createdVeg == null)
        {
            return;
        }
        for (int i = 0; i < createdVeg.Length; i++)
        {
            if (createdVeg[i] == null)
            {
                // Each slot picks a spawn point at random, so two slots can share one point.
                int spawnIndex = Random.Range(0, spawnPoints.Length);
                int gridIndex = spawnPoints[spawnIndex];
                createdVeg[i] = CreateVegetation(GetSpawnerPoint(spawnIndex), gridIndex);
            }

            var p = createdVeg[i].createdVeg.transform.position;
            // With the defaults 5 and 10, y = -7 stays visible, while y = 10 or y = 3 is hidden.
            createdVeg[i].NeedHide = !PointInRange(p.y) || (volcano != null && volcano.HasVolcano(p.x, p.z));

            // Acts only when NeedHide has kept its value for over two seconds since t.
            if (createdVeg[i].NeedHide && Time.time - createdVeg[i].t > 2)
            {
                createdVeg[i].createdVeg.GetComponent<TreeGrowth>().IsGrowth = false;
            }
            else if (!createdVeg[i].NeedHide && Time.time - createdVeg[i].t > 2)
            {
                createdVeg[i].createdVeg.GetComponent<TreeGrowth>().IsGrowth = true;
            }
        }
    }

    VegetationInfo CreateVegetation(Vector3 point, int gridIndex)
    {
        GameObject veg = Instantiate(vegetationsPrefab[Random.Range(0, vegetationsPrefab.Length)], point, Quaternion.Euler(0, Random.Range(0, 360), 0), transform);
		return new VegetationInfo() { gridIndex = gridIndex, createdVeg = veg };
	}

    private bool PointInRange(float y)
    {
        // Heights are compared by magnitude, so negative and positive y are treated alike.
        y = Mathf.Abs(y);
        return y > minAlpha && y < maxAlpha;
    }

    class VegetationInfo
    {
		public GameObject createdVeg;
		public int gridIndex;
		bool needHide;
        public float t;
        public bool NeedHide {
			get { return needHide; }
			set
			{
                // t is stamped only on a real change, so it marks when the current state began.
                // Because t starts at 0, a new object's state takes effect at once after the first
                // two seconds of play.
                if(needHide != value)
                {
                    t = Time.time;
                }
				needHide = value;
			}
		}
	}
}
