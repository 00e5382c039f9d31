/*
 * A Bug that destroys its own GameObject once BugInPosition is called.
 */
using UnityEngine;

public class Meteorit : Bug
{
    protected override void BugInPosition()
    {
        Destroy(gameObject);
    }
}
