/*
 * Reads PIANOGAME settings once, then each frame mirrors the depth camera's hand blobs as trigger
 * boxes under this transform. A blob with no matching hand gets a new hand object placed on it at
 * once. A blob near an existing hand moves that hand gradually toward it. Hand objects that no
 * blob matched are destroyed at the end of the frame.
 */
using Emgu.CV.Structure;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XMLSystem.Settings;

public class PianoGame : MonoBehaviour
{
    public DepthSourceViewNature kinectData;
    [Range(0, 255)]
    public int threshold = 172;
    public bool IsShowColliders;

    public List<HandInfo> hands = new List<HandInfo>();

    private float handColliderOffset = 10;

    // Use this for initialization
    void Start()
    {
        // ShowDebugView defaults to false; the other values fall back to what the fields already
        // hold.
        kinectData.ShowDebugView = XMLSettings.GetValueWithAdd("PIANOGAME", "kinectData.ShowDebugView", false);
        kinectData.MinDepth = XMLSettings.GetValueWithAdd("PIANOGAME", "kinectData.MinDepth", kinectData.MinDepth);
        kinectData.MaxDepth = XMLSettings.GetValueWithAdd("PIANOGAME", "kinectData.MaxDepth", kinectData.MaxDepth);
        threshold = XMLSettings.GetValueWithAdd("PIANOGAME", "threshold", threshold);
        IsShowColliders = XMLSettings.GetValueWithAdd("PIANOGAME", "IsShowColliders", IsShowColliders);
        handColliderOffset = XMLSettings.GetValueWithAdd("PIANOGAME", "handColliderOffset", handColliderOffset);
    }

    // Update is called once per frame
    void Update()
    {
        // All hands are marked first, and a hand is kept only if a blob claims it below.
        hands.ForEach(val => val.NeedDestroy = true);
        RotatedRect[] rects;
        if (kinectData.GetHand2(threshold, out rects))
        {
            for (int i = 0; i < rects.Length; i++)
            {
                var center = (Vector2)rects[i].Center;
                var size = (Vector2)rects[i].Size;
                // Normalised blob values map onto a 1024 x 848 area centred on the origin; for
                // example, centre (0.75, 0.5) becomes (256, 0).
                var pos = new Vector2(Mathf.Lerp(-512, 512, center.x), Mathf.Lerp(-424, 424, center.y));
                var sz = new Vector2(Mathf.Lerp(0, 1024, size.x), Mathf.Lerp(0, 848, size.y));
                // The first hand in the list that IsThisHand accepts for this position is reused;
                // if none does, a new hand object is built.
                var hand = hands.Find(val => val.IsThisHand(pos));
                bool isEnter = false;
                if (hand == null)
                {
                    isEnter = true;
                    var handGo = new GameObject("hand_" + i, typeof(BoxCollider2D), typeof(RectTransform), typeof(Image), typeof(Rigidbody2D));
                    var handRtr = handGo.GetComponent<RectTransform>();
                    handRtr.SetParent(transform);
                    handRtr.localScale = Vector3.one;
                    if (!IsShowColliders)
                    {
                        DestroyImmediate(handGo.GetComponent<Image>());
                    }
                    handGo.GetComponent<Rigidbody2D>().gravityScale = 0;
                    // rotRect records the blob only when the hand is created.
                    hand = new HandInfo() { hand = handGo.transform as RectTransform, collider = handGo.GetComponent<BoxCollider2D>(), rotRect = rects[i] };
                    hands.Add(hand);
                }
                var handTrans = hand.hand;
                if (isEnter)
                {
                    handTrans.anchoredPosition = pos;
                }
                else
                {
                    // The step is the gap times 4 per second, so the hand eases onto the blob.
                    var deltaPosition = pos - handTrans.anchoredPosition;
                    handTrans.anchoredPosition += deltaPosition * Time.deltaTime * 4;
                }
                handTrans.sizeDelta = sz;
                handTrans.localEulerAngles = new Vector3(0, 0, rects[i].Angle);
                // The trigger box is smaller than the drawn rect by handColliderOffset on each
                // axis: a 100 x 80 hand with offset 10 gets a 90 x 70 box.
                hand.collider.size = handTrans.sizeDelta - new Vector2(handColliderOffset, handColliderOffset);
                if (!hand.collider.isTrigger)
                {
                    hand.collider.isTrigger = true;
                }
                hand.NeedDestroy = false;
            }
        }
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
}
