/*
 * Finds volcano shapes in a depth-view texture and keeps one spawned prefab per detection. Each
 * frame after a settings-load delay, Update calls CheckVolcano. CheckVolcano thresholds one
 * channel of the texture inside the view's region of interest, keeps roughly square convex
 * contours, and reports each large box whose middle zone holds a smaller box. Update maps those
 * image positions onto the terrain in world space, reuses or spawns objects, and eases them toward
 * their targets. Unmatched objects are flagged through VolcanoObject.NeedDestroy, whose timestamp
 * lets them linger a few seconds before VolcanoController.StopAll fades them and they are
 * destroyed.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using UnityEngine;
using UnityEngine.UI;
using XMLSystem.Settings;

public class Volcano : MonoBehaviour
{
    /// <summary>
    /// Supplies the depth texture, terrain mesh, region of interest, calibration flags and debug
    /// preview that both Update and CheckVolcano read and write.
    /// </summary>
    public DepthSourceViewNature kinectDataDepth;
    /// <summary>
    /// When false, CheckVolcano stops at the first matched box pair, so at most one position is
    /// reported per frame.
    /// </summary>
    public bool CanMultiVolcano = true;
    /// <summary>
    /// Pixels of the checked channel at or below this value become foreground (255) in the inverted
    /// binary threshold, and brighter ones become 0.
    /// </summary>
    [Range(4, 255)]
    public int threshold = 4;
    /// <summary>
    /// The prefab must carry a VolcanoController, because removal calls
    /// GetComponent&lt;VolcanoController&gt;().StopAll on each spawned instance.
    /// </summary>
    public GameObject volcanoPref;
    /// <summary>
    /// Radius on the XZ plane used by HasVolcano.
    /// </summary>
    public float WarningVolcanoDistance = 40;
    /// <summary>
    /// World-space shift added to every computed volcano position; Start may replace it from
    /// settings.
    /// </summary>
    public Vector3 offset = new Vector3();
    /// <summary>
    /// Index into the Bgra image's channels (0 blue, 1 green, 2 red, 3 alpha) that CheckVolcano
    /// thresholds.
    /// </summary>
    [Range(0, 3)]
    public int channelCheck = 3;
    public Vector3 Offset
    {
        get => offset;
        set => offset = value;
    }
    public int Threshold
    {
        get => threshold;
        set => threshold = value;
    }
    /// <summary>
    /// Runs as a coroutine: it loads offset, the view's region of interest and threshold from the
    /// Volcano settings section, then waits three seconds before letting Update act.
    /// </summary>
    IEnumerator Start()
    {
        offset = XMLSettings.GetValueWithAdd<Vector3>(nameof(Volcano), nameof(offset), offset);
        kinectDataDepth.ROI = XMLSettings.GetValueWithAdd<Rect>(nameof(Volcano), "roi", kinectDataDepth.ROI);
        threshold = XMLSettings.GetValueWithAdd<int>(nameof(Volcano), nameof(threshold), threshold);
        yield return new WaitForSeconds(3);
        isInit = true;
    }
    /// <summary>
    /// One entry per tracked volcano; null until the first detection, then reallocated or compacted
    /// as the detection count changes.
    /// </summary>
    VolcanoObject[] volcanoObj;
    float t;
    bool isInit = false;
    private void Update()
    {
        if (!isInit) return;
        if (kinectDataDepth.tex != null)
        {
            Vector3 pos = kinectDataDepth.transform.position;
            pos.y = transform.position.y;
            // Each returned position is normalized to 0..1 against the texture size.
            VolcanoPos[] volcanoPos = CheckVolcano(kinectDataDepth.tex);
            if(volcanoPos.Length != 0) {
                pos.y = 0;
                var termrainBounds = kinectDataDepth.TerrainMesh.bounds;
                var viewPos = kinectDataDepth.transform.position;
                // Too few slots: existing objects are destroyed after one second and a fresh
                // all-null array is made, so every slot is respawned below.
                if ((volcanoObj == null)||(volcanoObj.Length < volcanoPos.Length))
                {
                    if(volcanoObj != null) Array.ForEach(volcanoObj, val => Destroy(val.volcanoObj, 1));
                    volcanoObj = new VolcanoObject[volcanoPos.Length];
                }
                else if (volcanoObj != null && volcanoObj.Length != volcanoPos.Length)
                {
                    // More slots than detections: only objects flagged for over two seconds are
                    // stopped and destroyed, so a brief miss does not remove them.
                    Array.ForEach(volcanoObj, val =>
                    {
                        if (val.NeedDestroy && Time.time - val.t > 2)
                        {
                            val.volcanoObj.GetComponent<VolcanoController>().StopAll();
                            Destroy(val.volcanoObj, 5);
                            val.volcanoObj = null;
                            val = null;
                        }
                    });
                    volcanoObj = Array.FindAll(volcanoObj, val => val != null && val.volcanoObj != null);
                    // If compacting left fewer slots than detections, this frame is skipped, and
                    // the next frame takes the reallocation branch.
                    if (volcanoObj.Length < volcanoPos.Length) return;
                }
                // All objects are flagged first and each matched one is cleared below.
                Array.ForEach(volcanoObj, val => { if (val != null) val.NeedDestroy = true; });
                for (int i = 0; i < volcanoPos.Length; i++)
                {
                    Vector2 meshSize = new Vector2(termrainBounds.size.x, termrainBounds.size.z);
                    bool swapX = XMLSystem.Settings.XMLSettings.GetValueWithAdd<bool>("KINECTDATA", "GroundScaleInvertX", false);
                    bool swapYZ = XMLSystem.Settings.XMLSettings.GetValueWithAdd<bool>("KINECTDATA", "GroundScaleInvertY", false);
                    // Centres and mirrors the 0..1 image position: (0.75, 0.25) becomes (-0.25,
                    // 0.25), and the image centre maps to zero.
                    Vector2 normalizedPos = (volcanoPos[i].normalizedPos - new Vector2(0.5f, 0.5f)) * -1;
                    Vector3 viewScale = kinectDataDepth.transform.localScale;
                    // Absolute scale keeps a negative view scale from flipping the mapping; only
                    // the two settings flags mirror it.
                    viewScale.x = Mathf.Abs(viewScale.x);
                    viewScale.z = Mathf.Abs(viewScale.z);
                    // Offsets scale by terrain size and view scale. For a 100-wide terrain at
                    // scale 1, -0.25 gives x = -25. The y term cancels viewPos.y, so target height
                    // is this object's height plus offset.y.
                    Vector3 calPos = new Vector3(
                        normalizedPos.x * meshSize.x * viewScale.x,
                        transform.position.y - viewPos.y,
                        normalizedPos.y * meshSize.y * viewScale.z);
                    if (swapX) calPos.x = -calPos.x;
                    if (swapYZ) calPos.z = -calPos.z;
                    var targetPos = viewPos + calPos + offset;
                    // Empty slot: spawn the prefab under this object, rotated -90 degrees about X;
                    // a new entry starts unflagged.
                    if (volcanoObj[i] == null || volcanoObj[i].volcanoObj == null)
                    {
                        volcanoObj[i] = new VolcanoObject
                        {
                            volcanoObj = Instantiate(volcanoPref, targetPos, Quaternion.Euler(-90, 0, 0), transform)
                        };
                    }
                    else
                    {
                        // An object within 5 units of the target counts as the same volcano;
                        // otherwise slot i is used.
                        var nearby = Array.Find(volcanoObj, val => Vector3.Distance(val.volcanoObj.transform.position, targetPos) < 5);
                        // Each frame moves the object a tenth of the remaining distance, so a
                        // 10-unit gap shrinks to 9, then 8.1. Clearing the flag keeps it alive.
                        if (nearby != null) { nearby.volcanoObj.transform.position = Vector3.Lerp(nearby.volcanoObj.transform.position, targetPos, 0.1f); nearby.NeedDestroy = false; } else
                        {
                            volcanoObj[i].volcanoObj.transform.position = Vector3.Lerp(volcanoObj[i].volcanoObj.transform.position, targetPos, 0.1f);
                            volcanoObj[i].NeedDestroy = false;
                        }
                    }
                }
            }
            else
            {
                // No detections: every object is flagged. Re-flagging an already flagged entry
                // keeps its first timestamp, so an object goes only after two seconds of
                // continuous misses.
                if (volcanoObj != null)
                {
                    Array.ForEach(volcanoObj, val => { if (val != null) val.NeedDestroy = true; });
                    Array.ForEach(volcanoObj, val =>
                    {
                        if (val.NeedDestroy && Time.time - val.t > 2)
                        {
                            val.volcanoObj.GetComponent<VolcanoController>().StopAll();
                            Destroy(val.volcanoObj, 5);
                            val.volcanoObj = null;
                            val = null;
                        }
                    });
                    volcanoObj = Array.FindAll(volcanoObj, val => val != null && val.volcanoObj != null);
                }
            }
        }//텍스쳐가 없는 경우
        else if (volcanoObj != null)
        {
            // No texture: nothing new is flagged, so only objects already flagged for more than
            // three seconds are removed.
            Array.ForEach(volcanoObj, val =>
            {
                if (val.NeedDestroy && Time.time - val.t > 3)
                {
                    val.volcanoObj.GetComponent<VolcanoController>().StopAll();
                    Destroy(val.volcanoObj, 5);
                    val.volcanoObj = null;
                    val = null;
                }
            });
            volcanoObj = Array.FindAll(volcanoObj, val => val != null && val.volcanoObj != null);
        }
    }
    /// <summary>
    /// Compares only X and Z. With the default 40, an object at (10, y, 10) and a query at (30, 40)
    /// are about 36.1 apart, so the result is true.
    /// </summary>
    internal bool HasVolcano(float x, float z)
    {
        return volcanoObj != null && volcanoObj.Length != 0 && Array.Exists(volcanoObj, val => val.volcanoObj != null && Vector2.Distance(new Vector2(val.volcanoObj.transform.position.x, val.volcanoObj.transform.position.z), new Vector2(x, z)) < WarningVolcanoDistance);
    }
    /// <summary>
    /// Returns one VolcanoPos per matched outer/inner box pair in full-image pixels. It may also
    /// recalibrate and clamp the view's region of interest and refresh the debug preview.
    /// </summary>
    private VolcanoPos[] CheckVolcano(Texture2D tex)
    {
        List<VolcanoPos> volcanoPositions = new List<VolcanoPos>();
        // Both images are disposed when the method ends; bw is the single channel chosen by
        // channelCheck.
        using (var colorImage = TextureConvert.Texture2dToImage<Bgra, byte>(tex, FlipType.None))
        using (Image<Gray, byte> bw = colorImage[channelCheck])
        {
            // AutoCalibrate runs once and is cleared, while AutoCalibrateFull runs on every call
            // for as long as it stays set.
            if (kinectDataDepth.AutoCalibrate)
            {
                kinectDataDepth.AutoCalibrateROI(colorImage, bw, false);
                kinectDataDepth.AutoCalibrate = false;
            }
            if (kinectDataDepth.AutoCalibrateFull)
            {
                kinectDataDepth.AutoCalibrateROI(colorImage, bw, true);
            }
            // Keeps the region inside the image: x is clamped to 0..image width minus region
            // width, then width to 1..remaining width. For a 512-wide image, x 500 with width 100
            // becomes x 412, width 100.
            if (kinectDataDepth.ROI != Rectangle.Empty)
            {
                var clampedRoi = kinectDataDepth.ROI;
                clampedRoi.x = Mathf.Clamp(kinectDataDepth.ROI.x, 0, bw.Width - kinectDataDepth.ROI.width);
                clampedRoi.y = Mathf.Clamp(kinectDataDepth.ROI.y, 0, bw.Height - kinectDataDepth.ROI.height);
                clampedRoi.width = Mathf.Clamp(kinectDataDepth.ROI.width, 1, bw.Width - clampedRoi.x);
                clampedRoi.height = Mathf.Clamp(kinectDataDepth.ROI.height, 1, bw.Height - clampedRoi.y);
                kinectDataDepth.ROI = clampedRoi;
            }
            // Limiting bw to the region makes contour coordinates relative to its corner, which is
            // why boxes are shifted back below.
            bw.ROI = kinectDataDepth.ROI;
            CvInvoke.Threshold(bw, bw, threshold, 255, ThresholdType.BinaryInv);
            List<System.Drawing.Rectangle> rects = new List<System.Drawing.Rectangle>();
            using (VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint())
            {
                // List retrieval returns every contour, nested ones included, without hierarchy;
                // nesting is worked out later from box containment.
                CvInvoke.FindContours(bw, contours, null, RetrType.List, ChainApproxMethod.ChainApproxSimple);
                for (int i = 0; i < contours.Size; i++)
                {
                    using (VectorOfPoint approxContour = new VectorOfPoint())
                    {
                        double perimeter = CvInvoke.ArcLength(contours[i], true);
                        double epsilon = 0.03; // approximation accuracy
                        // Simplifies each contour with a tolerance of 3% of its perimeter, so
                        // small wobbles do not break the convexity test.
                        CvInvoke.ApproxPolyDP(contours[i], approxContour, perimeter * epsilon, true);
                        CvInvoke.ContourArea(approxContour, false);
                        System.Drawing.Point[] points = approxContour.ToArray();
                        bool firstClockwise = false;
                        // A polygon passes when every consecutive vertex triple turns the same way
                        // as the first; fewer than three points never pass.
                        bool convex = points.Length > 2;
                        if (convex)
                        {
                            for (int j = 0; j < points.Length - 2; j++)
                            {
                                bool clockwise = IsClockWise(points[j], points[j + 1], points[j + 2]);
                                if (j == 0)
                                {
                                    firstClockwise = clockwise;
                                }
                                else
                                {
                                    if (firstClockwise != clockwise)
                                        convex = false;
                                }
                            }
                        }
                        if (convex)
                        {
                            // The box comes from the raw contour, not the simplified polygon.
                            var rec = CvInvoke.BoundingRectangle(contours[i]);
                            if (kinectDataDepth.ROI != Rectangle.Empty)
                            {
                                rec.Offset((int)kinectDataDepth.ROI.x, (int)kinectDataDepth.ROI.y);
                            }
                            float aspect = 0;
                            // Aspect is long side over short side: 60x40 gives 1.5 and is kept,
                            // 100x40 gives 2.5 and is dropped.
                            if (rec.Width > rec.Height) aspect = (float)rec.Width / (float)rec.Height; else aspect = (float)rec.Height / (float)rec.Width;
                            if (aspect < 2) rects.Add(rec);
                            // Debug drawing uses the unshifted box because the images are still
                            // limited to the region; the colour image takes the same region
                            // temporarily.
                            if (kinectDataDepth.ShowDebugView)
                            {
                                if (kinectDataDepth.ShowGray)
                                {
                                    bw.Draw(approxContour.ToArray(), new Gray(150), 2);
                                    bw.Draw(rec.Area.ToString(), CvInvoke.BoundingRectangle(contours[i]).Location, FontFace.HersheyComplex, 1, new Gray(255), 1);
                                    CvInvoke.Rectangle(bw, CvInvoke.BoundingRectangle(contours[i]), new MCvScalar(255, 255, 255, 255), 1);
                                }
                                else
                                {
                                    colorImage.ROI = kinectDataDepth.ROI;
                                    colorImage.Draw(approxContour.ToArray(), new Bgra(25, 255, 255, 255), 2);
                                    colorImage.Draw(rec.Area.ToString(), CvInvoke.BoundingRectangle(contours[i]).Location, FontFace.HersheyComplex, 1, new Bgra(25, 255, 255, 255), 1);
                                    CvInvoke.Rectangle(colorImage, CvInvoke.BoundingRectangle(contours[i]), new MCvScalar(255, 255, 255, 255), 1);
                                    colorImage.ROI = Rectangle.Empty;
                                }
                            }

                        }
                    }
                }
                // Pairs a large box (area over 2000) with a contained smaller box (area over 200).
                // Each pair becomes one position, so an outer box holding two qualifying inner
                // boxes yields two.
                bool breaking = false;
                if (rects.Count > 1)
                    for (int i = 0; i < rects.Count; i++)
                    {
                        for (int j = 0; j < rects.Count; j++)
                        {
                            if (rects[i].Area > 2000)
                            {
                                if (rects[j].Area > 200)
                                {
                                    if (i != j)
                                    {
                                        if (rects[i].Contains(rects[j]))
                                        {
                                            // Inner boxes whose centres lie near the outer box's
                                            // edges are rejected by testing against this shrunken
                                            // zone.
                                            var centreZone = rects[i].GetInflate(-rects[i].Width / 4, -rects[i].Height / 4);
                                            if (centreZone.Contains(rects[j].Center))
                                            {
                                                // Position is the inner box centre and size the
                                                // outer box size. A centre of (256, 212) in a
                                                // 512x424 texture gives (0.5, 0.5), which Update
                                                // places at the view centre plus offset.
                                                var pos = ((Rect)rects[j]).center;
                                                var size = ((Rect)rects[i]).size;
                                                volcanoPositions.Add(new VolcanoPos
                                                {
                                                    realPos = pos,
                                                    normalizedPos = new Vector2(pos.x / tex.width, pos.y / tex.height),
                                                    normalizedSize = new Vector2(size.x / tex.width, size.y / tex.height),
                                                    nameArea = rects[i].Area.ToString(),
                                                    nameCenter = rects[j].Area.ToString()
                                                });
                                                if (kinectDataDepth.ShowDebugView)
                                                {
                                                    if (kinectDataDepth.ShowGray)
                                                    {
                                                        // Pair boxes are in full-image coordinates, so the
                                                        // region is lifted while drawing and restored
                                                        // afterwards.
                                                        bw.ROI = Rectangle.Empty;
                                                        CvInvoke.Rectangle(bw, rects[i], new MCvScalar(255, 255, 255, 255), 3);
                                                        CvInvoke.Rectangle(bw, rects[j], new MCvScalar(255, 255, 255, 255), 3);
                                                        bw.ROI = kinectDataDepth.ROI;
                                                    }
                                                    else
                                                    {
                                                        colorImage.ROI = Rectangle.Empty;
                                                        CvInvoke.Rectangle(colorImage, rects[i], new MCvScalar(10, 205, 255, 255), 3);
                                                        CvInvoke.Rectangle(colorImage, rects[j], new MCvScalar(10, 205, 255, 255), 3);
                                                        colorImage.ROI = Rectangle.Empty;
                                                    }
                                                }
                                                if (!CanMultiVolcano) { breaking = true; break; }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (!CanMultiVolcano && breaking) break;
                    }
            }
            if (kinectDataDepth.ShowDebugView)
            {
                // The region is lifted so the whole image reaches the preview, with the region
                // outline drawn on it.
                bw.ROI = Rectangle.Empty;
                if (kinectDataDepth.ShowGray)
                {
                    CvInvoke.Rectangle(bw, kinectDataDepth.ROI, new MCvScalar(255, 255, 255, 255), 2, LineType.FourConnected);
                }
                else
                {
                    CvInvoke.Rectangle(colorImage, kinectDataDepth.ROI, new MCvScalar(10, 255, 10, 255), 2, LineType.FourConnected);
                }
                if (!kinectDataDepth.debugPreview.gameObject.activeSelf)
                {
                    kinectDataDepth.debugPreview.gameObject.SetActive(true);
                }
                // The preview texture is created once and afterwards overwritten in place.
                if (kinectDataDepth.cvtex == null)
                {
                    if (kinectDataDepth.ShowGray)
                    {
                        kinectDataDepth.cvtex = TextureConvert.ImageToTexture2D(bw, FlipType.None);
                    }
                    else
                    {
                        kinectDataDepth.cvtex = TextureConvert.ImageToTexture2D(colorImage, FlipType.None);
                    }
                    kinectDataDepth.debugPreview.texture = kinectDataDepth.cvtex;
                }
                else
                {
                    if (kinectDataDepth.ShowGray)
                    {
                        TextureConvert.ApplyImageToTexture2D(bw, kinectDataDepth.cvtex, FlipType.None);
                    }
                    else
                    {
                        TextureConvert.ApplyImageToTexture2D(colorImage, kinectDataDepth.cvtex, FlipType.None);
                    }
                }
            }
            else
            {
                if (kinectDataDepth.debugPreview != null)
                    kinectDataDepth.debugPreview.gameObject.SetActive(false);
            }
        }
        return volcanoPositions.ToArray();
    }
    /// <summary>
    /// realPos is the inner box centre in full-image pixels, normalizedSize the outer box size over
    /// the texture size, and the name strings hold outer and inner box areas as text.
    /// </summary>
    public class VolcanoPos
    {
        public Vector2 realPos;
        public Vector2 normalizedPos;
        public Vector2 normalizedSize;
        public string nameArea;
        public string nameCenter;
    }
    /// <summary>
    /// NeedDestroy's setter records Time.time in t only when the flag actually changes, giving
    /// Update the moment flagging began.
    /// </summary>
    [Serializable]
    public class VolcanoObject
    {
        [SerializeField] bool needDestroy = false;
        public GameObject volcanoObj;
        public bool NeedDestroy
        {
            get { return needDestroy; }
            set
            {
                if (needDestroy != value) t = Time.time;
                needDestroy = value;
            }
        }
        public float t;
    }

    /// <summary>
    /// Sign of the 2D cross product of AB and BC: A(0,0), B(1,0), C(1,1) gives 1 and returns true;
    /// collinear points give 0 and return false.
    /// </summary>
    public static bool IsClockWise(System.Drawing.Point ps_a, System.Drawing.Point ps_b, System.Drawing.Point ps_c)
    {
        Vector2 A = ps_a;
        Vector2 B = ps_b;
        Vector2 C = ps_c;
        Vector2 AB = B - A;
        Vector2 BC = C - B;
        return AB.x * BC.y - AB.y * BC.x > 0; //after cross
    }
}
