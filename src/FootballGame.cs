/*
 * Turns depth-camera hand blobs into box colliders on a 10-by-10 plane under this object so they
 * can touch a physics ball. The R key puts the ball back at a fixed position. Hand tracking runs
 * in FixedUpdate: all hands are marked for removal, and each detection refreshes the hand within
 * half a unit or creates a new cube. Hands unseen for over half a second are destroyed.
 */
using Emgu.CV.Structure;
using System.Collections.Generic;
using UnityEngine;

public class FootballGame : MonoBehaviour
{
    public DepthSourceViewNature kinectData;

    [Range(0, 255)]
    public int threshold = 172;

    private Transform r_transform;
    public bool IsShowColliders;

    public class HandInfo
    {
        public Transform hand;
        private bool needDestroy;
        private float t;
        public bool NeedDestroy
        {
            get { return needDestroy && Time.time - t > 0.5f; }
            set { if (needDestroy != value) { t = Time.time; } needDestroy = value; }
        }

        public bool IsThisHand(Vector3 pos)
        {
            // Compares in this object's local space with a 0.5-unit match radius.
            return Vector3.Distance(hand.localPosition, pos) < 0.5f;
        }
    }

    public List<HandInfo> hands = new List<HandInfo>();
    public Transform ball;

    void Start()
    {
        // Obrtener configuraciones del juego
        kinectData.ShowDebugView = XMLSystem.Settings.XMLSettings.GetValueWithAdd("FOOTBALL", "kinectData.ShowDebugView", false);
        kinectData.MinDepth = XMLSystem.Settings.XMLSettings.GetValueWithAdd("FOOTBALL", "kinectData.MinDepth", kinectData.MinDepth);
        kinectData.MaxDepth = XMLSystem.Settings.XMLSettings.GetValueWithAdd("FOOTBALL", "kinectData.MaxDepth", kinectData.MaxDepth);
        this.threshold = XMLSystem.Settings.XMLSettings.GetValueWithAdd("FOOTBALL", "threshold", this.threshold);
        IsShowColliders = XMLSystem.Settings.XMLSettings.GetValueWithAdd("FOOTBALL", "IsShowColliders", IsShowColliders);

        r_transform = transform;
    }

    void FixedUpdate()
    {
        // The half-second removal delay still uses Time.time, although this runs in FixedUpdate.
        hands.ForEach(hand => { hand.NeedDestroy = true; });

        RotatedRect[] rotRects = null;
        if (kinectData.GetHand2(threshold, out rotRects))
        {
            for (int i = 0; i < rotRects.Length; i++)
            {
                var kPos = rotRects[i].Center;
                var kSize = rotRects[i].Size;

                // Image x maps to local x and image y to local z, so a center of (0.5, 0.1)
                // becomes (0, 0, -4).
                var pos = new Vector3(Mathf.Lerp(-5, 5, kPos.X), 0, Mathf.Lerp(-5, 5, kPos.Y));
                // Height is always 1; a blob width of 0.2 gives a cube 2 units wide.
                var posSize = new Vector3(Mathf.Lerp(0, 10, kSize.Width), 1, Mathf.Lerp(0, 10, kSize.Height));

                var hand = hands.Find(val => val.IsThisHand(pos));
                if (hand == null)
                {
                    // A primitive cube comes with a BoxCollider, which stays after the renderer is
                    // removed, leaving an invisible solid collider.
                    var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    if (!IsShowColliders)
                        DestroyImmediate(go.GetComponent<MeshRenderer>());
                    hand = new HandInfo()
                    {
                        hand = go.transform
                    };

                    hands.Add(hand);
                }

                var handTransform = hand.hand;
                // New cubes are created at the scene root, so parenting here places them in this
                // object's space; for existing hands the parent is already set.
                handTransform.SetParent(transform);
                handTransform.localPosition = pos;
                // The image angle becomes a rotation about the vertical axis, negated.
                handTransform.localEulerAngles = new Vector3(0, -rotRects[i].Angle, 0);
                // A unit cube scaled by posSize takes the blob's footprint.
                handTransform.localScale = posSize;

                hand.NeedDestroy = false;
            }
        }

        hands.RemoveAll(val => { if (val.NeedDestroy) { Destroy(val.hand.gameObject); return true; } return false; });

        if (Input.GetKey(KeyCode.R))
        {
            var ballBody = ball.GetComponent<Rigidbody>();
            // The body is made kinematic while it is moved, then made dynamic again.
            ballBody.isKinematic = true;
            ball.position = new Vector3(525.5f, 312.4115f, -0.7666274f);
            ballBody.isKinematic = false;
        }
    }
}
