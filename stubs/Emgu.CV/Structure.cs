// Replacement for Emgu CV: colour types, scalars, shapes, enums and point vectors.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Emgu.CV
{
    public interface IColor
    {
        int Dimension { get; }
        Structure.MCvScalar MCvScalar { get; }
    }
}

namespace Emgu.CV.Structure
{
    public struct MCvScalar
    {
        public double V0, V1, V2, V3;

        public MCvScalar(double v0, double v1 = 0, double v2 = 0, double v3 = 0)
        {
            V0 = v0; V1 = v1; V2 = v2; V3 = v3;
        }

        internal double this[int i] => i == 0 ? V0 : i == 1 ? V1 : i == 2 ? V2 : V3;
    }

    public struct Gray : IColor
    {
        public double Intensity;
        public Gray(double intensity) { Intensity = intensity; }
        public int Dimension => 1;
        public MCvScalar MCvScalar => new MCvScalar(Intensity);
    }

    public struct Bgra : IColor
    {
        public double Blue, Green, Red, Alpha;
        public Bgra(double blue, double green, double red, double alpha) { Blue = blue; Green = green; Red = red; Alpha = alpha; }
        public int Dimension => 4;
        public MCvScalar MCvScalar => new MCvScalar(Blue, Green, Red, Alpha);
    }

    public struct CircleF
    {
        public PointF Center;
        public float Radius;
        public CircleF(PointF center, float radius) { Center = center; Radius = radius; }
    }

    public struct RotatedRect
    {
        public PointF Center;
        public SizeF Size;
        public float Angle;

        public RotatedRect(PointF center, SizeF size, float angle)
        {
            Center = center; Size = size; Angle = angle;
        }

        // Corners as OpenCV orders them (RotatedRect::points).
        public PointF[] GetVertices()
        {
            double rad = Angle * Math.PI / 180;
            float b = (float)Math.Cos(rad) * 0.5f, a = (float)Math.Sin(rad) * 0.5f;
            var p0 = new PointF(Center.X - a * Size.Height - b * Size.Width, Center.Y + b * Size.Height - a * Size.Width);
            var p1 = new PointF(Center.X + a * Size.Height - b * Size.Width, Center.Y - b * Size.Height - a * Size.Width);
            return new[] { p0, p1, new PointF(2 * Center.X - p0.X, 2 * Center.Y - p0.Y), new PointF(2 * Center.X - p1.X, 2 * Center.Y - p1.Y) };
        }

        // Integer box around the corners.
        public Rectangle MinAreaRect()
        {
            PointF[] v = GetVertices();
            int minX = (int)Math.Round(Math.Min(Math.Min(v[0].X, v[1].X), Math.Min(v[2].X, v[3].X)));
            int maxX = (int)Math.Round(Math.Max(Math.Max(v[0].X, v[1].X), Math.Max(v[2].X, v[3].X)));
            int minY = (int)Math.Round(Math.Min(Math.Min(v[0].Y, v[1].Y), Math.Min(v[2].Y, v[3].Y)));
            int maxY = (int)Math.Round(Math.Max(Math.Max(v[0].Y, v[1].Y), Math.Max(v[2].Y, v[3].Y)));
            return new Rectangle(minX, minY, maxX - minX, maxY - minY);
        }
    }
}

namespace Emgu.CV.CvEnum
{
    /// <summary>
    /// Each enum holds only a few of Emgu's members.
    /// </summary>
    public enum ThresholdType { BinaryInv = 1 }
    public enum RetrType { List = 1 }
    public enum ChainApproxMethod { ChainApproxSimple = 2 }
    public enum LineType { FourConnected = 4, EightConnected = 8 }
    public enum FontFace { HersheyComplex = 3 }
    public enum FlipType { None, Vertical }
}

namespace Emgu.CV.Util
{
    public class VectorOfPoint : IDisposable
    {
        internal List<Point> points = new List<Point>();
        public int Size => points.Count;
        public Point[] ToArray() => points.ToArray();
        public void Dispose() { }
    }

    public class VectorOfVectorOfPoint : IDisposable
    {
        internal List<VectorOfPoint> items = new List<VectorOfPoint>();
        public int Size => items.Count;
        public VectorOfPoint this[int index] => items[index];
        public void Dispose() { }
    }
}
