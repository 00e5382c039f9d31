/*
 * Loads ROADTRACK settings, then every frame turns the blobs GetHand2 finds into RectTransform
 * hand objects with trigger box colliders, kept in the public hands list. A blob matched to an
 * existing hand eases that hand toward it. An unmatched blob creates a hand that appears right at
 * the blob's spot. Hands that no blob matched this frame are destroyed and dropped from the list.
 */
using Emgu.CV.Structure;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XMLSystem.Settings;

public class RoadTrack : MonoBehaviour
{
    public DepthSourceViewNature kinectData;
    [Range(0, 255)]
    public int threshold = 172;
    public List<HandInfo> hands = new List<HandInfo>();
    public bool IsShowColliders;
    void Start()
    {
        // ShowDebugView defaults to false; the other settings use the current field values as
        // defaults.
        kinectData.ShowDebugView = XMLSettings.GetValueWithAdd("ROADTRACK", "kinectData.ShowDebugView", false);
        kinectData.MinDepth = XMLSettings.GetValueWithAdd("ROADTRACK", "kinectData.MinDepth", kinectData.MinDepth);
        kinectData.MaxDepth = XMLSettings.GetValueWithAdd("ROADTRACK", "kinectData.MaxDepth", kinectData.MaxDepth);
        threshold = XMLSettings.GetValueWithAdd("ROADTRACK", "threshold", threshold);
        IsShowColliders = XMLSettings.GetValueWithAdd("ROADTRACK", "IsShowColliders", IsShowColliders);
    }

    // Update is called once per frame
    void Update()
    {
        // Hands are marked for removal up front, and each blob that finds or creates a hand clears
        // that mark.
        hands.ForEach(val => val.NeedDestroy = true);
        RotatedRect[] rects;
        if (kinectData.GetHand2(threshold, out rects))
        {
            for (int i = 0; i < rects.Length; i++)
            {
                var center = (Vector2)rects[i].Center;
                var size = (Vector2)rects[i].Size;
                // Blob fractions map onto a 1024 x 848 area centred on the origin; centre (0, 1)
                // becomes (-512, 424).
                var pos = new Vector2(Mathf.Lerp(-512, 512, center.x), Mathf.Lerp(-424, 424, center.y));
                var sz = new Vector2(Mathf.Lerp(0, 1024, size.x), Mathf.Lerp(0, 848, size.y));
                // The first hand that IsThisHand accepts for this position is reused; if none
                // does, a new hand is built below.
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
                        // The Image only shows the box, so it is removed unless IsShowColliders is
                        // set.
                        DestroyImmediate(handGo.GetComponent<Image>());
                    }
                    handGo.GetComponent<Rigidbody2D>().gravityScale = 0;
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
                    // Existing hands move toward the blob by the gap times 4 per second rather than
                    // snapping to it.
                    var deltaPosition = pos - handTrans.anchoredPosition;
                    handTrans.anchoredPosition += deltaPosition * Time.deltaTime * 4;
                }
                handTrans.sizeDelta = sz;
                handTrans.localEulerAngles = new Vector3(0, 0, rects[i].Angle);
                // The box matches the drawn rect exactly, with no margin.
                hand.collider.size = handTrans.sizeDelta;
                if (!hand.collider.isTrigger)
                {
                    hand.collider.isTrigger = true;
                }
                hand.NeedDestroy = false;
            }
        }
        // Destroy removes the object at the end of the frame, while RemoveAll drops the list entry
        // right away.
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
