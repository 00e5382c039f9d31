/*
 * Keeps up to MaxCountBallss balls moving in the visible area while a round runs: every 1 to 3
 * seconds it refills empty slots and gives balls new random targets.
 */
using UnityEngine;
using XMLSystem.Settings;

public class SpawnerBalls : SpawnerBehaviour
{
    public MovableObject[] ballPrefs;

    [Range(2, 10)]
    public int MaxCountBallss = 5;

    private MovableObject[] balls;
    private bool isInit;

    // creation t
    float t;
    float timeWait;

    protected override void Started()
    {
        LoadSettings();

        kinectDataDepth.UsePhisycs = true;
        // The slot count is fixed here; Update refills slots whose ball was destroyed, because
        // Unity compares destroyed objects equal to null.
        balls = new MovableObject[MaxCountBallss];

        isInit = true;
    }

    protected virtual void LoadSettings()
    {
        // The XML value is not limited by the inspector's 2..10 range.
        MaxCountBallss = XMLSettings.GetValueWithAdd<int>("GAMES", "MaxCountBalls", MaxCountBallss);
    }

    // Update is called once per frame
    void Update()
    {
        if (!isInit || !GameController.IsStarted)
            return;

        if (Time.time - t > timeWait)
        {
            timeWait = Random.Range(1f, 3f);
            t = Time.time;
            for (int i = 0; i < balls.Length; i++)
            {
                bool newBall = Random.value > 0.5f;
                if (balls[i] == null)
                {
                    balls[i] = CreateBall();
                    newBall = true;
                }
                // A ball gets a new target when just created, by a 50% chance, or when within 1
                // unit of its current target on the x-z plane.
                if (newBall || Vector2.Distance(new Vector2(balls[i].transform.position.x, balls[i].transform.position.z), balls[i].toPos) < 1)
                {
                    balls[i].toPos = RandomPointInVisibleAreaScreenRect();
                }
            }
        }
    }

    internal MovableObject CreateBall()
    {
        Vector2 point = RandomPointInVisibleAreaScreenRect();
        Vector3 pos = new Vector3(point.x, 0, point.y);
        return Instantiate(ballPrefs[Random.Range(0, ballPrefs.Length)], pos, Quaternion.identity, transform);
    }
}
