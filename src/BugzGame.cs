/*
 * Tracks hands from depth data and keeps a pool of bugs filled. Each frame every known hand is
 * marked for removal. Each detected rotated rectangle is scaled from normalized values onto a 1024
 * by 848 area centred on zero, then matched to an existing hand by position or given a new trigger
 * collider object, and unmarked. Hands still marked after the pass are destroyed, and in between
 * one empty bug slot is refilled from a random respawner and prefab. Start reads settings from the
 * BUGZGAME section, using current values as defaults.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using Emgu.CV.Structure;

public class BugzGame : MonoBehaviour
{
    public DepthSourceViewNature kinectData;
    [Range(0, 255)]
    public int threshold = 172;

    public Bug[] bugPref;
    public Respawner[] respawners;
    public int countBugz = 5;
    private Bug[] bugs;

    public List<HandInfo> hands = new List<HandInfo>();

    public bool IsShowColliders = false;

    void Start()
    {
        kinectData.ShowDebugView = XMLSystem.Settings.XMLSettings.GetValueWithAdd("BUGZGAME", "kinectData.ShowDebugView", false);
        kinectData.MinDepth = XMLSystem.Settings.XMLSettings.GetValueWithAdd("BUGZGAME", "kinectData.MinDepth", kinectData.MinDepth);
        kinectData.MaxDepth = XMLSystem.Settings.XMLSettings.GetValueWithAdd("BUGZGAME", "kinectData.MaxDepth", kinectData.MaxDepth);
        threshold = XMLSystem.Settings.XMLSettings.GetValueWithAdd("BUGZGAME", "threshold", threshold);
        IsShowColliders = XMLSystem.Settings.XMLSettings.GetValueWithAdd("BUGZGAME", "IsShowColliders", IsShowColliders);
        countBugz = XMLSystem.Settings.XMLSettings.GetValueWithAdd("BUGZGAME", "countBugz", countBugz);

        Vector2 rectColliderSize = GetComponent<RectTransform>().sizeDelta * 0.5f;
        // The slot array is sized only here, so countBugz changed later does not resize it; null
        // entries are the slots waiting for a bug.
        bugs = new Bug[countBugz];
    }
    void Update()
    {
        hands.ForEach(val => { val.NeedDestroy = true; });
        if (kinectData.GetHand2(threshold, out RotatedRect[] rectsHands))
        {
            for (int i = 0; i < rectsHands.Length; i++)
            {
                var rect = rectsHands[i];
                Vector2 normCenter = rect.Center;
                Vector2 normSize = rect.Size;
                // Example: a centre of (0.5, 0.25) maps to (0, -212), and a size of (0.1, 0.1)
                // maps to 102.4 by 84.8.
                Vector2 nextPos = new Vector2(Mathf.Lerp(-512, 512, normCenter.x), Mathf.Lerp(-424, 424, normCenter.y));
                Vector2 nextSize = new Vector2(Mathf.Lerp(0, 1024, normSize.x), Mathf.Lerp(0, 848, normSize.y));

                HandInfo hinfo = hands.Find((val) => val.IsThisHand(nextPos));
                if (hinfo == null)
                {
                    GameObject hand = new GameObject("hand_" + i.ToString(), typeof(BoxCollider2D), typeof(RectTransform), typeof(Image), typeof(Rigidbody2D));
                    RectTransform rtHand = hand.GetComponent<RectTransform>();
                    rtHand.SetParent(transform);
                    rtHand.localScale = Vector3.one;
                    if (!IsShowColliders)
                    {
                        // The Image makes the collider area visible; it is removed immediately
                        // unless IsShowColliders is set.
                        DestroyImmediate(hand.GetComponent<Image>());
                    }
                    hand.GetComponent<Rigidbody2D>().gravityScale = 0;
                    hinfo = new HandInfo { hand = hand.transform as RectTransform, collider = hand.GetComponent<BoxCollider2D>() };
                    hands.Add(hinfo);
                }
                RectTransform rt = hinfo.hand;
                rt.anchoredPosition = nextPos;
                rt.sizeDelta = nextSize;
                rt.localEulerAngles = new Vector3(0, 0, rect.Angle);
                // The collider copies the rect's size each frame and is made a trigger, so
                // overlaps with bugs arrive as trigger callbacks.
                hinfo.collider.size = rt.sizeDelta;
                if (!hinfo.collider.isTrigger)
                {
                    hinfo.collider.isTrigger = true;
                }
                hinfo.NeedDestroy = false;
            }
        }
        SpawnNewBug();
        hands.RemoveAll((val) =>
        {
            if (val.NeedDestroy)
            {
                Destroy(val.hand.gameObject);
                return true;
            }
            return false;
        });
    }
    public void SpawnNewBug()
    {
        // A destroyed bug compares equal to null under Unity's object equality, so its slot is
        // found here and refilled; at most one bug spawns per frame.
        int nextBugpos = Array.FindIndex(bugs, val => val == null);
        if (nextBugpos >= 0 && nextBugpos < bugs.Length)
        {
            Vector2 rectColliderSize = GetComponent<RectTransform>().sizeDelta * 0.5f;
            bugs[nextBugpos] = respawners[UnityEngine.Random.Range(0, respawners.Length)].Respawn(bugPref[UnityEngine.Random.Range(0, bugPref.Length)], transform);
            bugs[nextBugpos].SetToPoint(new Vector2(UnityEngine.Random.Range(-rectColliderSize.x, rectColliderSize.x), UnityEngine.Random.Range(-rectColliderSize.y, rectColliderSize.y)));
            bugs[nextBugpos].speed = UnityEngine.Random.Range(100, 200);
        }
    }
}
