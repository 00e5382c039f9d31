// Replacement for Emgu CV: the CvInvoke image functions (threshold, blur, contours, shapes, drawing) in managed code.
using System;
using System.Collections.Generic;
using System.Drawing;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;

namespace Emgu.CV
{
    public static class CvInvoke
    {
        // Chain codes as OpenCV numbers them: 0 = east, counted counterclockwise on screen (y down).
        static readonly int[] dx = { 1, 1, 0, -1, -1, -1, 0, 1 };
        static readonly int[] dy = { 0, -1, -1, -1, 0, 1, 1, 1 };

        /// <summary>
        /// Every thresholdType gives the same result here: a byte above the floored threshold
        /// becomes 0 and any other becomes maxValue, as BinaryInv does; OpenCV follows the type
        /// given.
        /// </summary>
        public static double Threshold(CvArray src, CvArray dst, double threshold, double maxValue, ThresholdType thresholdType)
        {
            int t = (int)Math.Floor(threshold);
            byte max = (byte)Math.Clamp(Math.Round(maxValue), 0, 255);
            for (int y = 0; y < src.Height; y++)
            {
                int s = src.Offset(0, y), d = dst.Offset(0, y);
                for (int i = 0; i < src.Width * src.channels; i++) dst.data[d + i] = src.data[s + i] > t ? (byte)0 : max;
            }
            // Returns the threshold as passed; OpenCV returns the value it computes when Otsu or
            // Triangle is set, and this stub computes none.
            return threshold;
        }

        // Separable Gaussian kernel, borders reflected as OpenCV's BORDER_REFLECT_101.
        public static void GaussianBlur(CvArray src, CvArray dst, Size ksize, double sigmaX)
        {
            int w = src.Width, h = src.Height, ch = src.channels;
            // Both kernels use sigmaX as given. OpenCV derives sigma from the kernel size when
            // sigmaX is 0 or less, but here a zero sigma divides by zero and the weights become
            // NaN. A zero kernel size gives an empty kernel and an all-zero output, where OpenCV
            // derives the size from sigma.
            double[] kx = Kernel(ksize.Width, sigmaX), ky = Kernel(ksize.Height, sigmaX);
            var tmp = new double[w * h * ch];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    for (int c = 0; c < ch; c++)
                    {
                        double sum = 0;
                        for (int i = 0; i < kx.Length; i++) sum += kx[i] * src.data[src.Offset(Reflect(x + i - kx.Length / 2, w), y) + c];
                        tmp[(y * w + x) * ch + c] = sum;
                    }
                }
            }
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    for (int c = 0; c < ch; c++)
                    {
                        double sum = 0;
                        for (int i = 0; i < ky.Length; i++) sum += ky[i] * tmp[(Reflect(y + i - ky.Length / 2, h) * w + x) * ch + c];
                        dst.data[dst.Offset(x, y) + c] = (byte)Math.Clamp(Math.Round(sum), 0, 255);
                    }
                }
            }
        }

        static double[] Kernel(int n, double sigma)
        {
            var k = new double[n];
            double sum = 0;
            for (int i = 0; i < n; i++) sum += k[i] = Math.Exp(-(i - (n - 1) / 2.0) * (i - (n - 1) / 2.0) / (2 * sigma * sigma));
            for (int i = 0; i < n; i++) k[i] /= sum;
            return k;
        }

        static int Reflect(int i, int n)
        {
            if (n == 1) return 0;
            while (i < 0 || i >= n) i = i < 0 ? -i : 2 * n - 2 - i;
            return i;
        }

        // Suzuki-Abe border following over the nonzero pixels of the ROI (outside counts as zero): every
        // outer and hole border, corner points only, in OpenCV's list order (last found first).
        public static void FindContours(CvArray image, VectorOfVectorOfPoint contours, object hierarchy, RetrType mode, ChainApproxMethod method)
        {
            // mode, method and hierarchy are ignored: every outer and hole border is listed with
            // corner points only, as RetrType.List with simple chain approximation, and no
            // hierarchy is filled. OpenCV honours the mode and method (External, for one, keeps
            // only outer borders) and writes the hierarchy.
            int w = image.Width + 2, h = image.Height + 2;
            var f = new int[w * h];
            for (int y = 1; y < h - 1; y++)
            {
                for (int x = 1; x < w - 1; x++) f[y * w + x] = image.data[image.Offset(x - 1, y - 1)] != 0 ? 1 : 0;
            }
            var step = new int[8];
            for (int s = 0; s < 8; s++) step[s] = dy[s] * w + dx[s];
            var found = new List<VectorOfPoint>();
            int nbd = 1;
            for (int p = w + 1; p < w * (h - 1) - 1; p++)
            {
                int v = f[p];
                if (v == 0) continue;
                bool outer = v == 1 && f[p - 1] == 0;
                if (outer || (v >= 1 && f[p + 1] == 0)) found.Add(Follow(f, w, step, p, outer ? 4 : 0, ++nbd));
            }
            contours.items.Clear();
            for (int i = found.Count - 1; i >= 0; i--) contours.items.Add(found[i]);
        }

        static VectorOfPoint Follow(int[] f, int w, int[] step, int p0, int s, int nbd)
        {
            var res = new VectorOfPoint();
            int start = s;
            do s = (s + 7) & 7; while (f[p0 + step[s]] == 0 && s != start);
            if (s == start)
            {
                f[p0] = -nbd;
                res.points.Add(new Point(p0 % w - 1, p0 / w - 1));
                return res;
            }
            int p1 = p0 + step[s], p3 = p0, prev = s ^ 4;
            while (true)
            {
                int end = s;
                do s++; while (f[p3 + step[s & 7]] == 0);
                s &= 7;
                if (s >= 1 && s <= end) f[p3] = -nbd;
                else if (f[p3] == 1) f[p3] = nbd;
                if (s != prev)
                {
                    res.points.Add(new Point(p3 % w - 1, p3 / w - 1));
                    prev = s;
                }
                int p4 = p3 + step[s];
                if (p4 == p0 && p3 == p1) break;
                p3 = p4;
                s = (s + 4) & 7;
            }
            return res;
        }

        public static double ArcLength(VectorOfPoint curve, bool isClosed)
        {
            var p = curve.points;
            double len = 0;
            for (int i = isClosed ? 0 : 1; i < p.Count; i++)
            {
                Point a = p[i == 0 ? p.Count - 1 : i - 1], b = p[i];
                len += Math.Sqrt((double)(b.X - a.X) * (b.X - a.X) + (double)(b.Y - a.Y) * (b.Y - a.Y));
            }
            return len;
        }

        // Douglas-Peucker on a closed curve, split first at an approximate diameter as OpenCV does.
        public static void ApproxPolyDP(VectorOfPoint curve, VectorOfPoint approxCurve, double epsilon, bool closed)
        {
            // closed is ignored, so an open curve is treated as closed and joined from its end
            // back to its start; OpenCV approximates an open curve from its first point to its
            // last.
            var c = curve.ToArray();
            var res = approxCurve.points;
            res.Clear();
            int n = c.Length, a = 0, far = 0;
            if (n == 0) return;
            double max = 0, eps2 = epsilon * epsilon;
            for (int it = 0; it < 3; it++)
            {
                a = (a + far) % n;
                far = 0;
                max = 0;
                for (int j = 1; j < n; j++)
                {
                    Point q = c[(a + j) % n];
                    double d = (double)(q.X - c[a].X) * (q.X - c[a].X) + (double)(q.Y - c[a].Y) * (q.Y - c[a].Y);
                    if (d > max)
                    {
                        max = d;
                        far = j;
                    }
                }
            }
            if (max <= eps2)
            {
                res.Add(c[a]);
                return;
            }
            var stack = new Stack<(int s, int e)>();
            stack.Push(((a + far) % n, a));
            stack.Push((a, (a + far) % n));
            while (stack.Count > 0)
            {
                var (s, e) = stack.Pop();
                double ex = c[e].X - c[s].X, ey = c[e].Y - c[s].Y, best = 0;
                int k = -1;
                for (int i = (s + 1) % n; i != e; i = (i + 1) % n)
                {
                    double d = Math.Abs((c[i].Y - c[s].Y) * ex - (c[i].X - c[s].X) * ey);
                    if (d > best)
                    {
                        best = d;
                        k = i;
                    }
                }
                if (k < 0 || best * best <= eps2 * (ex * ex + ey * ey)) res.Add(c[s]);
                else
                {
                    stack.Push((k, e));
                    stack.Push((s, k));
                }
            }
        }

        public static double ContourArea(VectorOfPoint contour, bool oriented = false)
        {
            var p = contour.points;
            double sum = 0;
            for (int i = 0; i < p.Count; i++)
            {
                Point a = p[i == 0 ? p.Count - 1 : i - 1], b = p[i];
                sum += (double)a.X * b.Y - (double)b.X * a.Y;
            }
            return oriented ? sum / 2 : Math.Abs(sum / 2);
        }

        // Pixel box: both end pixels count, as OpenCV's boundingRect.
        public static Rectangle BoundingRectangle(VectorOfPoint points)
        {
            var p = points.points;
            if (p.Count == 0) return default;
            int minX = int.MaxValue, minY = int.MaxValue, maxX = int.MinValue, maxY = int.MinValue;
            foreach (var q in p)
            {
                minX = Math.Min(minX, q.X);
                minY = Math.Min(minY, q.Y);
                maxX = Math.Max(maxX, q.X);
                maxY = Math.Max(maxY, q.Y);
            }
            return new System.Drawing.Rectangle(minX, minY, maxX - minX + 1, maxY - minY + 1);
        }

        // Smallest box with a side on an edge of the convex hull; sizes between pixel centres and the
        // angle in [-90, 0) as OpenCV before 4.5.1 (an upright w x h box gives size (h, w), angle -90).
        public static RotatedRect MinAreaRect(VectorOfPoint points)
        {
            List<Point> hull = Hull(points.points);
            if (hull.Count == 0) return new RotatedRect();
            if (hull.Count == 1) return new RotatedRect(hull[0], SizeF.Empty, 0);
            var best = new RotatedRect();
            double bestArea = double.MaxValue;
            for (int i = 0; i < hull.Count; i++)
            {
                Point a = hull[i], b = hull[(i + 1) % hull.Count];
                double len = Math.Sqrt((double)(b.X - a.X) * (b.X - a.X) + (double)(b.Y - a.Y) * (b.Y - a.Y));
                double ux = (b.X - a.X) / len, uy = (b.Y - a.Y) / len;
                double min1 = double.MaxValue, max1 = double.MinValue, min2 = double.MaxValue, max2 = double.MinValue;
                foreach (var q in hull)
                {
                    double d1 = q.X * ux + q.Y * uy, d2 = q.Y * ux - q.X * uy;
                    min1 = Math.Min(min1, d1);
                    max1 = Math.Max(max1, d1);
                    min2 = Math.Min(min2, d2);
                    max2 = Math.Max(max2, d2);
                }
                double width = max1 - min1, height = max2 - min2;
                if (width * height >= bestArea) continue;
                bestArea = width * height;
                double c1 = (min1 + max1) / 2, c2 = (min2 + max2) / 2, angle = Math.Atan2(uy, ux) * 180 / Math.PI;
                while (angle >= 0 || angle < -90)
                {
                    angle += angle >= 0 ? -90 : 90;
                    (width, height) = (height, width);
                }
                best = new RotatedRect(new PointF((float)(c1 * ux - c2 * uy), (float)(c1 * uy + c2 * ux)), new SizeF((float)width, (float)height), (float)angle);
            }
            return best;
        }

        // Andrew's monotone chain.
        static List<Point> Hull(List<Point> points)
        {
            var p = new List<Point>(new HashSet<Point>(points));
            p.Sort((a, b) => a.X != b.X ? a.X.CompareTo(b.X) : a.Y.CompareTo(b.Y));
            if (p.Count < 3) return p;
            var h = new List<Point>();
            for (int pass = 0; pass < 2; pass++)
            {
                int floor = h.Count;
                foreach (var q in p)
                {
                    while (h.Count >= floor + 2 && Cross(h[h.Count - 2], h[h.Count - 1], q) <= 0) h.RemoveAt(h.Count - 1);
                    h.Add(q);
                }
                h.RemoveAt(h.Count - 1);
                p.Reverse();
            }
            return h;
        }

        static long Cross(Point o, Point a, Point b)
        {
            return (long)(a.X - o.X) * (b.Y - o.Y) - (long)(a.Y - o.Y) * (b.X - o.X);
        }

        /// <summary>
        /// A negative thickness draws a one-pixel outline here, because thickness / 2 is 0, whereas
        /// OpenCV fills the contour.
        /// </summary>
        public static void DrawContours(CvArray image, VectorOfVectorOfPoint contours, int contourIdx, MCvScalar color, int thickness = 1)
        {
            for (int i = 0; i < contours.Size; i++)
            {
                if (contourIdx < 0 || contourIdx == i) Polyline(image, contours[i].ToArray(), color, thickness);
            }
        }

        /// <summary>
        /// lineType is ignored, and a negative thickness draws an outline instead of OpenCV's
        /// filled rectangle.
        /// </summary>
        public static void Rectangle(CvArray img, Rectangle rect, MCvScalar color, int thickness = 1, LineType lineType = LineType.EightConnected)
        {
            int r = rect.Right - 1, b = rect.Bottom - 1;
            Polyline(img, new[] { rect.Location, new Point(r, rect.Y), new Point(r, b), new Point(rect.X, b) }, color, thickness);
        }

        // Closed polyline; a thick line is a trail of discs.
        internal static void Polyline(CvArray img, Point[] pts, MCvScalar color, int thickness)
        {
            int rad = thickness / 2;
            for (int i = 0; i < pts.Length; i++)
            {
                Point a = pts[i], b = pts[(i + 1) % pts.Length];
                int x = a.X, y = a.Y, sx = Math.Sign(b.X - a.X), sy = Math.Sign(b.Y - a.Y);
                int ddx = Math.Abs(b.X - a.X), ddy = -Math.Abs(b.Y - a.Y), err = ddx + ddy;
                while (true)
                {
                    for (int oy = -rad; oy <= rad; oy++)
                    {
                        for (int ox = -rad; ox <= rad; ox++)
                        {
                            if (ox * ox + oy * oy <= rad * rad) img.Set(x + ox, y + oy, color);
                        }
                    }
                    if (x == b.X && y == b.Y) break;
                    int e2 = 2 * err;
                    if (e2 >= ddy)
                    {
                        err += ddy;
                        x += sx;
                    }
                    if (e2 <= ddx)
                    {
                        err += ddx;
                        y += sy;
                    }
                }
            }
        }
    }
}
