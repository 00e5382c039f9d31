/*
 * Fills a UI area with a fixed pool of flower instances at random spots and turns hand blobs from
 * a depth camera into invisible trigger colliders that can touch them. Start reads the settings
 * and builds the flower array, so it must run before Update. Each Update first marks every tracked
 * hand for removal. It then matches each detection to an existing hand by distance or creates a
 * new one, and clears the mark on matched hands. Finally it refills one empty flower slot and
 * destroys hands whose mark has held for over half a second.
 */
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FlowersGarden : MonoBehaviour
{
    public DepthSourceViewNature kinectData;

    /// <summary>
    /// Passed to GetHand2 each frame; Start may replace it from settings.
    /// </summary>
    [Range(0, 255)]
    public int threshold = 172;

    public Flower flowerPref;
    /// <summary>
    /// Read once in Start to size the flower array; later changes do not resize it.
    /// </summary>
    public int countVisibleFlowers = 10;

    private RectTransform r_transform;
    /// <summary>
    /// When false, each new hand loses its Image, so only the collider remains.
    /// </summary>
    public bool IsShowColliders;

    /// <summary>
    /// NeedHide reads true only after needHide has stayed true for more than 0.1 seconds; the
    /// setter restarts the timer only when the value changes.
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

    public class HandInfo
    {
        public RectTransform hand;
        public BoxCollider2D collider;
        private bool needDestroy;
        private float t;
        public bool NeedDestroy
        {
            // Debounce example: with the flag set at 3.0 s, a read at 3.4 s gives false and one at
            // 3.6 s gives true; setting true again while already true does not restart the timer.
            get { return needDestroy && Time.time - t > 0.5f; }
            set { if (needDestroy != value) { t = Time.time; } needDestroy = value; }
        }

        public bool IsThisHand(Vector2 pos)
        {
            // Fixed 10-unit match radius in the parent's anchored space.
            return Vector2.Distance(hand.anchoredPosition, pos) < 10;
        }
    }
    private FlowersInfo[] flowers;
    public List<HandInfo> hands = new List<HandInfo>();

    void Start()
    {
        // Obrtener configuraciones del juego
        kinectData.ShowDebugView = XMLSystem.Settings.XMLSettings.GetValueWithAdd("FLOWERSGARDEN", "kinectData.ShowDebugView", false);
        // Each value is looked up under the FLOWERSGARDEN section, with the current field value as
        // the fallback.
        kinectData.MinDepth = XMLSystem.Settings.XMLSettings.GetValueWithAdd("FLOWERSGARDEN", "kinectData.MinDepth", kinectData.MinDepth);
        kinectData.MaxDepth = XMLSystem.Settings.XMLSettings.GetValueWithAdd("FLOWERSGARDEN", "kinectData.MaxDepth", kinectData.MaxDepth);
        this.threshold = XMLSystem.Settings.XMLSettings.GetValueWithAdd("FLOWERSGARDEN", "threshold", this.threshold);
        IsShowColliders = XMLSystem.Settings.XMLSettings.GetValueWithAdd("FLOWERSGARDEN", "IsShowColliders", IsShowColliders);
        this.countVisibleFlowers = XMLSystem.Settings.XMLSettings.GetValueWithAdd("FLOWERSGARDEN", "countVisibleFlowers", this.countVisibleFlowers);

        r_transform = GetComponent<RectTransform>();

        flowers = new FlowersInfo[countVisibleFlowers];

        for(int i = 0; i < flowers.Length; i++)
        {
            // Integer Random.Range excludes its maximum, so x falls in -476..475 and y in
            // -427..426.
            var pVec = new UnityEngine.Vector2(UnityEngine.Random.Range(-476, 476), UnityEngine.Random.Range(-427, 427));
            flowers[i] = new FlowersInfo {
                flower = Instantiate(flowerPref, transform),
            };
            var rt = flowers[i].flower.GetComponent<RectTransform>();
            rt.anchoredPosition = pVec;
            // Random tilt of 0 to 359 degrees about the screen axis.
            rt.localRotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0, 360));

            flowers[i].flower.OnShow();
        }
    }

    private void Update()
    {
        // Matched hands flip back to false below, so a hand seen every frame restarts its timer
        // each time, while an unseen one keeps the timer from its first missed frame.
        hands.ForEach(hand => { hand.NeedDestroy = true; } );

        RotatedRect[] rotRects = null;
        if (kinectData.GetHand2(threshold, out rotRects))
        {
            for (int i = 0; i < rotRects.Length; i++)
            {
                var kPos = rotRects[i].Center;
                var kSize = rotRects[i].Size;

                // Mathf.Lerp clamps its factor to 0..1, so a center of (0.25, 0.5) lands at (-256,
                // 0) and values outside that range pin to the edges.
                var pos = new Vector2(Mathf.Lerp(-512, 512, kPos.X), Mathf.Lerp(-424, 424, kPos.Y));
                var posSize = new Vector2(Mathf.Lerp(0, 1024, kSize.Width), Mathf.Lerp(0, 848, kSize.Height));

                // The first hand within 10 units wins, so two detections close together both drive
                // the same object.
                var hand = hands.Find(val => val.IsThisHand(pos));
                if(hand == null)
                {
                    // The Rigidbody2D lets the trigger collider report contacts; its gravity is
                    // zeroed below so it does not fall.
                    var go = new GameObject("hand_" + i, typeof(BoxCollider2D), typeof(RectTransform), typeof(Image), typeof(Rigidbody2D));
                    var handTransform = go.GetComponent<RectTransform>();
                    handTransform.SetParent(transform);
                    // Scale is reset after parenting so the collider size matches the mapped size.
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

        // At most one flower is added per frame.
        ShowNewFlowers();

        hands.RemoveAll(val => { if (val.NeedDestroy) { Destroy(val.hand.gameObject); return true; } return false; });
    }

    public void ShowNewFlowers()
    {
        // Unity's == reports a destroyed Flower as null, so that slot counts as free; -1 means
        // every slot is live.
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
            rt.localRotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0, 360));

            flowers[noVisible].flower.OnShow();
        }
    }
}
