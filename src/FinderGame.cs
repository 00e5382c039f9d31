/*
 * Scatters treasure prefabs over a rectangle on the ground plane under a child container. It
 * rebuilds them on start, on the Return key and on the UDP command upd, which is unregistered when
 * the object is destroyed.
 */
using UnityEngine.UI;
using UnityEngine;

public class FinderGame : BaseGame
{
    [SerializeField] private Rect spawnRegion = Rect.MinMaxRect(-40, -40, 40, 40);

    [SerializeField] private GameObject[] threasures;

    private Transform treasuresParent; // здесь под основным контейнером находиться директория для сундуков и монеток

    protected override void Start()
    {
        base.Start();

        treasuresParent = new GameObject("ThreasuresParent").transform;
        treasuresParent.SetParent(transform);
        treasuresParent.localPosition = Vector3.zero;
        treasuresParent.localScale = Vector3.one;

        spawnRegion = XMLSystem.Settings.XMLSettings.GetValueWithAdd("SANDBOX_CHESTFINDER", "spawnRegion", spawnRegion);

        UDPController.Register("upd", (string command) => {
            Reload();
        });

        Reload();
    }
    protected override void Update()
    {
        base.Update();
        if (Input.GetKeyDown(KeyCode.Return))
        {
            Reload();
        }
    }
    private void Reload()
    {
        while (treasuresParent.childCount > 0)
        {
            // DestroyImmediate lowers childCount at once, so the loop ends; Destroy would keep the
            // child until frame end and never let it finish.
            DestroyImmediate(treasuresParent.GetChild(0).gameObject);
        }
        // Each prefab is placed twice, cycling through the array: with 3 prefabs, i = 0..5 picks
        // 0,1,2,0,1,2.
        for (int i = 0; i < threasures.Length * 2; i++)
        {
            float xmin = spawnRegion.xMin;
            float xmax = spawnRegion.xMax;
            float ymin = spawnRegion.yMin;
            float ymax = spawnRegion.yMax;
            Vector3 initPosition = new Vector3(Random.Range(xmin, xmax), 0f, Random.Range(ymin, ymax));
            Instantiate(threasures[(int)Mathf.Repeat(i, threasures.Length)], initPosition, Quaternion.Euler(0f, Random.Range(0, 360), 0f), treasuresParent);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        UDPController.Unregister("upd");
    }
}
