// Replacement for Emgu CV: Image<TColor, TDepth> as managed bytes (byte depth) with a region of interest.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    // Pixels are stored row by row, row 0 at the top; Width/Height and all coordinates are those of the ROI.
    public abstract class CvArray : IDisposable
    {
        internal byte[] data;
        internal int cols, rows, channels;
        internal Rectangle roi;

        public int Width => roi.Width;
        public int Height => roi.Height;

        public Rectangle ROI
        {
            get { return roi; }
            set
            {
                var full = new Rectangle(0, 0, cols, rows);
                roi = value == Rectangle.Empty ? full : Rectangle.Intersect(full, value);
            }
        }

        internal int Offset(int x, int y)
        {
            return ((roi.Y + y) * cols + roi.X + x) * channels;
        }

        internal void Set(int x, int y, MCvScalar color)
        {
            if (x < 0 || y < 0 || x >= roi.Width || y >= roi.Height) return;
            int o = Offset(x, y);
            for (int c = 0; c < channels; c++) data[o + c] = (byte)Math.Clamp(Math.Round(color[c]), 0, 255);
        }

        public void Dispose()
        {
        }
    }

    public class Image<TColor, TDepth> : CvArray where TColor : struct, IColor
    {
        public Image(int width, int height)
        {
            cols = width;
            rows = height;
            channels = default(TColor).Dimension;
            // TDepth is ignored in this stub, so each channel is always one byte, whereas Emgu CV
            // stores each channel as a value of type TDepth.
            data = new byte[width * height * channels];
            roi = new Rectangle(0, 0, width, height);
        }

        public Image(int width, int height, int stride, IntPtr scan0) : this(width, height)
        {
            for (int y = 0; y < height; y++) Marshal.Copy(scan0 + y * stride, data, y * width * channels, width * channels);
        }

        // A copy of one channel of the ROI.
        public Image<Gray, TDepth> this[int channel]
        {
            get
            {
                var res = new Image<Gray, TDepth>(Width, Height);
                for (int y = 0; y < Height; y++)
                {
                    for (int x = 0; x < Width; x++) res.data[y * Width + x] = data[Offset(x, y) + channel];
                }
                return res;
            }
        }

        // Closed polygon.
        public void Draw(Point[] contour, TColor color, int thickness)
        {
            CvInvoke.Polyline(this, contour, color.MCvScalar, thickness);
        }

        public void Draw(CircleF circle, TColor color, int thickness)
        {
            // A negative thickness draws a one-pixel ring here, because half becomes
            // Math.Max(-0.5, 0.5) = 0.5 for thickness -1, whereas in Emgu CV a negative thickness
            // fills the circle.
            double r = circle.Radius, half = Math.Max(thickness / 2.0, 0.5);
            int cx = (int)Math.Round(circle.Center.X), cy = (int)Math.Round(circle.Center.Y), e = (int)Math.Ceiling(r + half);
            for (int y = cy - e; y <= cy + e; y++)
            {
                for (int x = cx - e; x <= cx + e; x++)
                {
                    if (Math.Abs(Math.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy)) - r) <= half) Set(x, y, color.MCvScalar);
                }
            }
        }

        // Text is not rendered.
        public void Draw(string message, Point bottomLeft, FontFace fontFace, double fontScale, TColor color, int thickness)
        {
        }
    }
}
