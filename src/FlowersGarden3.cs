/*
 * Follows the same flow as the flower garden: a fixed pool of flowers is placed at random, and
 * depth-camera hands become trigger colliders, with settings read from the FLOWERSGARDEN3 section.
 * Flowers here are not rotated. After the initial spawn and after each refill, SortZ reorders them
 * so that lower flowers draw over higher ones. Hands use the top-level HandInfo class, so
 * detections are matched within its default 20-unit radius. Each Update marks all hands, refreshes
 * or creates those matched by new detections, refills at most one empty slot, then destroys hands
 * left unseen for over half a second.
 */
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FlowersGarden3 : MonoBehaviour
{
    public DepthSourceViewNature kinectData;

    [Range(0, 255)]
    public int threshold = 172;

    public Flower flowerPref;
    public int countVisibleFlowers = 10;

    private RectTransform r_transform;
    public bool IsShowColliders;

    /// <summary>
    /// NeedHide becomes true only once needHide has stayed set for over 0.1 seconds; the timer
    /// restarts only when the value changes.
    /// </summary>
    private class FlowersInfo
    {
        public Flower flower;
        private bool needHide;
        private float t;
        public bool NeedHide 
        { get { return (needHide && (Time.time - t) > 0.1f); } 
            set { if (needHide != value) { t = Time.time; } needHide = value; } 
        }
    }
    private FlowersInfo[] flowers;
    /// <summary>
    /// Elements are the top-level HandInfo type, not a nested one.
    /// </summary>
    public List<HandInfo> hands = new List<HandInfo>();

    void Start()
    {
        // Obrtener configuraciones del juego
        kinectData.ShowDebugView = XMLSystem.Settings.XMLSettings.GetValueWithAdd("FLOWERSGARDEN3", "kinectData.ShowDebugView", false);
        // Lookups fall back to the current field values and use this class's own section name.
        kinectData.MinDepth = XMLSystem.Settings.XMLSettings.GetValueWithAdd("FLOWERSGARDEN3", "kinectData.MinDepth", kinectData.MinDepth);
        kinectData.MaxDepth = XMLSystem.Settings.XMLSettings.GetValueWithAdd("FLOWERSGARDEN3", "kinectData.MaxDepth", kinectData.MaxDepth);
        this.threshold = XMLSystem.Settings.XMLSettings.GetValueWithAdd("FLOWERSGARDEN3", "threshold", this.threshold);
        IsShowColliders = XMLSystem.Settings.XMLSettings.GetValueWithAdd("FLOWERSGARDEN3", "IsShowColliders", IsShowColliders);
        this.countVisibleFlowers = XMLSystem.Settings.XMLSettings.GetValueWithAdd("FLOWERSGARDEN3", "countVisibleFlowers", this.countVisibleFlowers);

        r_transform = GetComponent<RectTransform>();

        // Sized once from the loaded setting.
        flowers = new FlowersInfo[countVisibleFlowers];

        for(int i = 0; i < flowers.Length; i++)
        {
            var pVec = new Vector2(UnityEngine.Random.Range(-476, 476), UnityEngine.Random.Range(-427, 427));
            flowers[i] = new FlowersInfo {
                flower = Instantiate(flowerPref, transform),
            };
            var rt = flowers[i].flower.GetComponent<RectTransform>();
            rt.anchoredPosition = pVec;

            flowers[i].flower.OnShow();
        }
        // Sorting once after all flowers exist sets the initial draw order.
        SortZ();
    }

    private void SortZ()
    {
        // Sorts by descending y: a flower at y 200 sorts before one at y -100 and gets the lower
        // sibling index, so it is drawn first and the lower flower appears on top.
        Array.Sort(flowers, delegate (FlowersInfo a, FlowersInfo b)
        {
            // Empty entries go last.
            if (a == null || a.flower == null)
                return b == null || b.flower == null ? 0 : 1;
            if (b == null || b.flower == null)
                return -1;
            return a.flower.GetComponent<RectTransform>().anchoredPosition.y > b.flower.GetComponent<RectTransform>().anchoredPosition.y ? -1 : 1;
        });
        // siblingIndex counts only live flowers, so the sibling indices stay packed with no gaps for
        // empty slots.
        for (int i = 0, siblingIndex = 0; i < flowers.Length; i++)
        {
            // Live flowers take sibling slots 0, 1, 2 and so on, which moves them ahead of other
            // children such as hand objects.
            if (flowers[i] != null && flowers[i].flower != null)
                flowers[i].flower.transform.SetSiblingIndex(siblingIndex++);
        }
    }

    private void Update()
    {
        // Matched hands reset to false below; only unseen hands keep the flag long enough to
        // expire.
        hands.ForEach(hand => { hand.NeedDestroy = true; } );

        RotatedRect[] rotRects = null;
        if (kinectData.GetHand2(threshold, out rotRects))
        {
            for (int i = 0; i < rotRects.Length; i++)
            {
                var kPos = rotRects[i].Center;
                var kSize = rotRects[i].Size;

                // Lerp clamps its factor to 0..1: a center of (0.75, 0.25) maps to (256, -212).
                var pos = new Vector2(Mathf.Lerp(-512, 512, kPos.X), Mathf.Lerp(-424, 424, kPos.Y));
                var posSize = new Vector2(Mathf.Lerp(0, 1024, kSize.Width), Mathf.Lerp(0, 848, kSize.Height));

                // Uses HandInfo.IsThisHand with its default 20-unit radius.
                var hand = hands.Find(val => val.IsThisHand(pos));
                if(hand == null)
                {
                    // The Rigidbody2D lets the trigger report contacts; gravity is turned off
                    // below.
                    var go = new GameObject("hand_" + i, typeof(BoxCollider2D), typeof(RectTransform), typeof(Image), typeof(Rigidbody2D));
                    var handTransform = go.GetComponent<RectTransform>();
                    handTransform.SetParent(transform);
                    // Reset after parenting so the mapped size is not scaled by the parent.
                    handTransform.localScale = Vector3.one;
                    if (!IsShowColliders)
                        DestroyImmediate(go.GetComponent<Image>());
                    go.GetComponent<Rigidbody2D>().gravityScale = 0;
                    hand = new HandInfo()
                    {
                        hand = (go.transform as RectTransform),
                        collider = go.GetComponent<BoxCollider2D>()
                    };

                    hands.Add(hand);
                }

                var handRect = hand.hand;
                handRect.anchoredPosition = pos;
                handRect.sizeDelta = posSize;
                handRect.localEulerAngles = new Vector3(0, 0, rotRects[i].Angle);

                hand.collider.size = handRect.sizeDelta;
                if (!hand.collider.isTrigger)
                    hand.collider.isTrigger = true;

                hand.NeedDestroy = false;
            }
        }

        ShowNewFlowers();

        // Destroy removes the GameObject after the current frame's updates, but the entry leaves
        // the list right away.
        hands.RemoveAll(val => { if (val.NeedDestroy) { Destroy(val.hand.gameObject); return true; } return false; });
    }

    public void ShowNewFlowers()
    {
        // Unity's == makes a destroyed Flower compare as null, which frees its slot; -1 means all
        // slots are live.
        var noVisible = Array.FindIndex(flowers, val => val == null || val.flower == null);
        if (noVisible >= 0 && noVisible < flowers.Length)
        {
            var newPos = new Vector2(UnityEngine.Random.Range(-476, 476), UnityEngine.Random.Range(-427, 427));

            flowers[noVisible] = new FlowersInfo
            {
                flower = Instantiate(flowerPref, transform),
            };
            var rt = flowers[noVisible].flower.GetComponent<RectTransform>();
            rt.anchoredPosition = newPos;

            flowers[noVisible].flower.OnShow();
            // Re-sorts so the new flower takes its place in the draw order.
            SortZ();
        }
    }
}
