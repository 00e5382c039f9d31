/*
 * Turns depth-camera hand blobs into trigger colliders that ease toward each new detection, and
 * spawns meteors from a respawner at random intervals of up to five seconds. Each Update marks all
 * hands for removal and matches detections within HandInfo's default 20-unit radius. New hands
 * snap into place while existing ones glide, and hands unseen for over half a second are
 * destroyed. KozmoShuttle reads the hands list to steer the player.
 */
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class KozmoGame : MonoBehaviour
{
    public DepthSourceViewNature kinectData;

    [Range(0, 255)]
    public int threshold = 172;

    public bool IsShowColliders;

    /// <summary>
    /// Creates each meteor through Respawn.
    /// </summary>
    public Respawner respawners;

    public List<HandInfo> hands = new List<HandInfo>();
    public Bug meteoritPref;
    /// <summary>
    /// Seconds since the last meteor, compared against wait.
    /// </summary>
    private float t;
    /// <summary>
    /// Starts at 0, so the first meteor appears on the second frame, once t has grown past zero.
    /// </summary>
    private float wait;

    void Start()
    {
        // Obrtener configuraciones del juego
        kinectData.ShowDebugView = XMLSystem.Settings.XMLSettings.GetValueWithAdd("KOZMOGAME", "kinectData.ShowDebugView", false);
        kinectData.MinDepth = XMLSystem.Settings.XMLSettings.GetValueWithAdd("KOZMOGAME", "kinectData.MinDepth", kinectData.MinDepth);
        kinectData.MaxDepth = XMLSystem.Settings.XMLSettings.GetValueWithAdd("KOZMOGAME", "kinectData.MaxDepth", kinectData.MaxDepth);
        this.threshold = XMLSystem.Settings.XMLSettings.GetValueWithAdd("KOZMOGAME", "threshold", this.threshold);
        IsShowColliders = XMLSystem.Settings.XMLSettings.GetValueWithAdd("KOZMOGAME", "IsShowColliders", IsShowColliders);
    }

    private void Update()
    {
        hands.ForEach(hand => { hand.NeedDestroy = true; });

        RotatedRect[] rotRects = null;
        if (kinectData.GetHand2(threshold, out rotRects))
        {
            for (int i = 0; i < rotRects.Length; i++)
            {
                var kPos = rotRects[i].Center;
                var kSize = rotRects[i].Size;

                var pos = new Vector2(Mathf.Lerp(-512, 512, kPos.X), Mathf.Lerp(-424, 424, kPos.Y));
                var posSize = new Vector2(Mathf.Lerp(0, 1024, kSize.Width), Mathf.Lerp(0, 848, kSize.Height));

                // Matching compares the eased position, not the last detection, so a hand moving
                // far ahead of its rect can spawn a second hand while the old one expires.
                var hand = hands.Find(val => val.IsThisHand(pos));
                bool isNew = false;

                if (hand == null)
                {
                    isNew = true;
                    var go = new GameObject("hand_" + i, typeof(BoxCollider2D), typeof(RectTransform), typeof(Image), typeof(Rigidbody2D));
                    var handTransform = go.GetComponent<RectTransform>();
                    handTransform.SetParent(transform);
                    handTransform.localScale = Vector3.one;
                    if (!IsShowColliders)
                        DestroyImmediate(go.GetComponent<Image>());
                    go.GetComponent<Rigidbody2D>().gravityScale = 0;
                    hand = new HandInfo()
                    {
                        hand = (go.transform as RectTransform),
                        collider = go.GetComponent<BoxCollider2D>(),
                        rotRect = rotRects[i]
                    };

                    hands.Add(hand);
                }

                var handRect = hand.hand;
                if (isNew)
                    handRect.anchoredPosition = pos;
                else
                {
                    // The hand eases toward the detection by the gap times 4 per second.
                    var dir = pos - handRect.anchoredPosition;
                    // At 60 frames per second the hand covers about 6.7 percent of the gap each
                    // frame.
                    handRect.anchoredPosition +=  dir * Time.deltaTime*4;
                }
                    
                handRect.sizeDelta = posSize;
                handRect.localEulerAngles = new Vector3(0, 0, rotRects[i].Angle);

                hand.collider.size = handRect.sizeDelta;
                if (!hand.collider.isTrigger)
                    hand.collider.isTrigger = true;

                hand.NeedDestroy = false;
            }
        }

        hands.RemoveAll(val => { if (val.NeedDestroy) { Destroy(val.hand.gameObject); return true; } return false; });

        if(t > wait)
        {
            // The next gap is 0 to 5 seconds.
            wait = UnityEngine.Random.value * 5;
            t = 0;
            var meteor = respawners.Respawn(meteoritPref, transform);

            // The target point keeps the meteor's spawn height and sets x to -2000.
            meteor.SetToPoint(new Vector2(-2000, meteor.GetComponent<RectTransform>().anchoredPosition.y));
            var r = UnityEngine.Random.value;
            // One random value drives both speed and scale: r = 0.5 gives speed 125 and scale 1.1,
            // so larger meteors move faster.
            meteor.speed = 100 + 50 * r;
            meteor.transform.localScale = Vector3.one + (new Vector3(0.2f, 0.2f, 0.2f) * r);
        }
        else
        {
            t += Time.deltaTime;
        }
    }
}
