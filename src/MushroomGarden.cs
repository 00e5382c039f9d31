/*
 * Keeps a set number of flower objects scattered over a UI area and tracks hand blobs from a depth
 * camera as trigger colliders. Start loads settings, fills every slot with a random flower prefab
 * at a random spot and orders the flowers by height. Each frame, Update turns the blobs from
 * GetHand2 into hand objects, reusing ones that match. It then refills one empty flower slot and
 * destroys the hand objects no blob claimed. The flowers array and the hands list carry this state
 * from frame to frame.
 */
using Emgu.CV.Structure;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XMLSystem.Settings;

public class MushroomGarden : MonoBehaviour
{
    public DepthSourceViewNature kinectData;
    [Range(0, 255)]
    public int threshold = 172;
    public Flower[] flowerPref;
    public bool IsShowColliders;
    public int countVisibleFlowers = 10;

    private void Start()
    {
        // Settings load first so that countVisibleFlowers from the file sizes the array.
        LoadSettings();
        flowers = new Flower[countVisibleFlowers];
        for (int i = 0; i < flowers.Length; i++)
        {
            // Integer Range excludes its maximum, so x falls in -476..475 and y in -427..426.
            var x = UnityEngine.Random.Range(-476, 476);
            var y = UnityEngine.Random.Range(-427, 427);
            var flower = Instantiate(flowerPref[UnityEngine.Random.Range(0, flowerPref.Length)], transform);
            flower.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
            flower.OnShow();
            flowers[i] = flower;
        }
        SortZ();
    }
    /// <summary>
    /// Each value comes from the MUSHROOMGARDEN section, with the current field as the default.
    /// ShowDebugView defaults to false whatever the inspector holds.
    /// </summary>
    protected virtual void LoadSettings()
    {
        kinectData.ShowDebugView = XMLSettings.GetValueWithAdd("MUSHROOMGARDEN", "kinectData.ShowDebugView", false);
        kinectData.MinDepth = XMLSettings.GetValueWithAdd("MUSHROOMGARDEN", "kinectData.MinDepth", kinectData.MinDepth);
        kinectData.MaxDepth = XMLSettings.GetValueWithAdd("MUSHROOMGARDEN", "kinectData.MaxDepth", kinectData.MaxDepth);
        threshold = XMLSettings.GetValueWithAdd("MUSHROOMGARDEN", "threshold", threshold);
        IsShowColliders = XMLSettings.GetValueWithAdd("MUSHROOMGARDEN", "IsShowColliders", IsShowColliders);
        countVisibleFlowers = XMLSettings.GetValueWithAdd("MUSHROOMGARDEN", "countVisibleFlowers", countVisibleFlowers);
    }
    private void SortZ()
    {
        // The comparer never returns 0 for two flowers, so equal y values order arbitrarily; null
        // slots go last.
        Array.Sort(flowers, (a, b) =>
        {
            if (a == null)
            {
                return b == null ? 0 : 1;
            }
            if (b == null)
            {
                return -1;
            }
            return a.GetComponent<RectTransform>().anchoredPosition.y > b.GetComponent<RectTransform>().anchoredPosition.y ? -1 : 1;
        });
        // The sort is by descending y, so higher flowers get lower sibling indices and are drawn
        // first, and lower flowers overlap them. Null slots are skipped so the indices stay
        // consecutive.
        int count = 0;
        for (int i = 0; i < flowers.Length; i++)
        {
            if (flowers[i] != null)
            {
                flowers[i].transform.SetSiblingIndex(count);
                count++;
            }
        }
    }
    public List<HandInfo> hands = new List<HandInfo>();
    private Flower[] flowers;
    private void Update()
    {
        // Every hand starts the frame marked for removal; only hands matched to a blob below are
        // cleared.
        hands.ForEach(val => val.NeedDestroy = true);
        RotatedRect[] rects;
        if (kinectData.GetHand2(threshold, out rects))
        {
            var matched = new List<HandInfo>();
            for (int i = 0; i < rects.Length; i++)
            {
                var center = (Vector2)rects[i].Center;
                var size = (Vector2)rects[i].Size;
                // Blob values are treated as 0..1 fractions: centre (0.25, 0.5) maps to (-256, 0),
                // and size (0.1, 0.1) maps to (102.4, 84.8).
                var pos = new Vector2(Mathf.Lerp(-512, 512, center.x), Mathf.Lerp(-424, 424, center.y));
                var sz = new Vector2(Mathf.Lerp(0, 1024, size.x), Mathf.Lerp(0, 848, size.y));
                // A blob reuses the first existing hand, not taken by another blob this frame, that
                // IsThisHand accepts for its position, otherwise a new hand object is built.
                var hand = hands.Find(val => !matched.Contains(val) && val.IsThisHand(pos));
                if (hand == null)
                {
                    var handGo = new GameObject("hand_" + i, typeof(BoxCollider2D), typeof(RectTransform), typeof(Image), typeof(Rigidbody2D));
                    var handRtr = handGo.GetComponent<RectTransform>();
                    handRtr.SetParent(transform);
                    handRtr.localScale = Vector3.one;
                    if (!IsShowColliders)
                    {
                        // The Image only makes the box visible, so it is removed at once unless
                        // colliders are shown.
                        DestroyImmediate(handGo.GetComponent<Image>());
                    }
                    // Zero gravity keeps the rigidbody from pulling the hand away from where it is
                    // placed each frame.
                    handGo.GetComponent<Rigidbody2D>().gravityScale = 0;
                    hand = new HandInfo() { hand = handGo.transform as RectTransform, collider = handGo.GetComponent<BoxCollider2D>() };
                    hands.Add(hand);
                }
                matched.Add(hand);
                var handTrans = hand.hand;
                handTrans.anchoredPosition = pos;
                handTrans.sizeDelta = sz;
                handTrans.localEulerAngles = new Vector3(0, 0, rects[i].Angle);
                hand.collider.size = handTrans.sizeDelta;
                if (!hand.collider.isTrigger)
                {
                    hand.collider.isTrigger = true;
                }
                hand.NeedDestroy = false;
            }
        }
        // This runs before removal and fills at most one slot, so at most one flower appears per
        // frame.
        ShowNewFlowers();
        hands.RemoveAll(val =>
        {
            if (val.NeedDestroy)
            {
                Destroy(val.hand.gameObject);
                return true;
            }
            return false;
        });
    }
    public void ShowNewFlowers()
    {
        // A flower whose object was destroyed compares equal to null through Unity's equality, so
        // its slot is found here and refilled.
        int emptySlot = Array.FindIndex(flowers, val => val == null);
        if (emptySlot >= 0 && emptySlot < flowers.Length)
        {
            var x = UnityEngine.Random.Range(-476, 476);
            var y = UnityEngine.Random.Range(-427, 427);
            var flower = Instantiate(flowerPref[UnityEngine.Random.Range(0, flowerPref.Length)], transform);
            flower.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
            flower.OnShow();
            flowers[emptySlot] = flower;
            SortZ();
        }
    }
}
