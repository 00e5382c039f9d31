/*
 * Tracks hands from depth data as trigger colliders and drops meteors. Each frame every known hand
 * is marked for removal. Each detected rotated rectangle is scaled from normalized values onto a
 * 1024 by 848 area centred on zero, then matched to a hand by position or given a new collider
 * object, and unmarked; hands left marked are destroyed. A timer then spawns a meteor after a
 * random wait of up to 5 seconds. Start reads settings from the DOWNLOADVEHICLEGAME section.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Emgu.CV.Structure;
using Emgu.CV;

public class DownloadVehicleGame : MonoBehaviour
{
    public DepthSourceViewNature kinectData;
    [Range(0, 255)] public int threshold = 172;

    public bool IsShowColliders = false;

    public List<HandInfo> hands = new List<HandInfo>();

    public Respawner respawners;

    public Bug meteoritPref;

    private float t = 0;

    private float wait = 0f;
    void Start()
    {
        kinectData.ShowDebugView = XMLSystem.Settings.XMLSettings.GetValueWithAdd("DOWNLOADVEHICLEGAME", "kinectData.ShowDebugView", false);
        kinectData.MinDepth = XMLSystem.Settings.XMLSettings.GetValueWithAdd("DOWNLOADVEHICLEGAME", "kinectData.MinDepth", kinectData.MinDepth);
        kinectData.MaxDepth = XMLSystem.Settings.XMLSettings.GetValueWithAdd("DOWNLOADVEHICLEGAME", "kinectData.MaxDepth", kinectData.MaxDepth);
        threshold = XMLSystem.Settings.XMLSettings.GetValueWithAdd("DOWNLOADVEHICLEGAME", "threshold", threshold);
        IsShowColliders = XMLSystem.Settings.XMLSettings.GetValueWithAdd("DOWNLOADVEHICLEGAME", "IsShowColliders", IsShowColliders);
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
                // Example: centre (0.75, 0.5) maps to (256, 0); size (0.2, 0.1) maps to 204.8 by
                // 84.8.
                Vector2 nextPos = new Vector2(Mathf.Lerp(-512, 512, normCenter.x), Mathf.Lerp(-424, 424, normCenter.y));
                Vector2 nextSize = new Vector2(Mathf.Lerp(0, 1024, normSize.x), Mathf.Lerp(0, 848, normSize.y));

                // The first hand whose IsThisHand accepts the new centre is reused; with none, a
                // fresh object is built.
                HandInfo hinfo = hands.Find((val) => val.IsThisHand(nextPos));
                bool IsNew = false;
                if (hinfo == null)
                {
                    IsNew = true;
                    GameObject hand = new GameObject("hand_" + i.ToString(), typeof(BoxCollider2D), typeof(RectTransform), typeof(Image), typeof(Rigidbody2D));
                    RectTransform rtHand = hand.GetComponent<RectTransform>();
                    rtHand.SetParent(transform);
                    rtHand.localScale = Vector3.one;
                    if (!IsShowColliders)
                    {
                        DestroyImmediate(hand.GetComponent<Image>());
                    }
                    hand.GetComponent<Rigidbody2D>().gravityScale = 0;
                    // rotRect holds the first detection only; later frames update the transform
                    // and collider, not this field.
                    hinfo = new HandInfo { hand = hand.transform as RectTransform, collider = hand.GetComponent<BoxCollider2D>(), rotRect = rect };
                    hands.Add(hinfo);
                }
                RectTransform rt = hinfo.hand;
                // A new hand is placed at once; a known hand eases toward the detection by the gap
                // times 4 per second, which smooths jitter.
                if (IsNew)
                {
                    rt.anchoredPosition = nextPos;
                }
                else
                {
                    Vector2 delta = nextPos - rt.anchoredPosition;
                    rt.anchoredPosition += delta * Time.deltaTime * 4f;
                }
                rt.sizeDelta = nextSize;
                rt.localEulerAngles = new Vector3(0, 0, rect.Angle);
                // The box collider copies the rect size, and trigger mode makes it report overlaps
                // without pushing meteors physically.
                hinfo.collider.size = rt.sizeDelta;
                if (!hinfo.collider.isTrigger)
                {
                    hinfo.collider.isTrigger = true;
                }
                hinfo.NeedDestroy = false;
            }
        }
        hands.RemoveAll((val) =>
        {
            if (val.NeedDestroy)
            {
                Destroy(val.hand.gameObject);
                return true;
            }
            return false;
        });

        // With t and wait both starting at zero, the first meteor appears on the second frame;
        // each spawn draws a new wait of 0 to 5 seconds.
        if (t > wait)
        {
            wait = UnityEngine.Random.value * 5;
            t = 0;
            Bug meteor = respawners.Respawn(meteoritPref, transform);
            // Keeping the spawn x and aiming at y -1000 sends the meteor straight down in anchored
            // space.
            meteor.SetToPoint(new Vector2(meteor.GetComponent<RectTransform>().anchoredPosition.x, -1000f));
            float r = UnityEngine.Random.value;
            // One random r sets both speed and size: r = 0.5 gives speed 125 and scale 1.1.
            meteor.speed = 100 + 50 * r;
            meteor.transform.localScale = Vector3.one + new Vector3(0.2f, 0.2f, 0.2f) * r;
        }
        else
        {
            t += Time.deltaTime;
        }
    }

}
