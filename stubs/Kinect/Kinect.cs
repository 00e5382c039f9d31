// Stand-in for the Kinect v2 SDK: one sensor with no camera, whose 512x424 depth frames carry zeros, or the depth
// the host set (stand-in-only API).
using System;

namespace Windows.Kinect
{
    public class KinectSensor
    {
        static KinectSensor _default;
        internal static ushort[] depth;

        // Stand-in only: the depth in millimetres, row by row, that the frames hand out from now on; null gives zeros.
        public static void SetDepth(ushort[] frame)
        {
            depth = frame;
        }

        public static KinectSensor GetDefault()
        {
            return _default ??= new KinectSensor();
        }

        public bool IsOpen { get; private set; }
        public DepthFrameSource DepthFrameSource { get; } = new DepthFrameSource();

        public void Open()
        {
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
        }
    }

    public class FrameDescription
    {
        public int Width { get; } = 512;
        public int Height { get; } = 424;
    }

    public class DepthFrameSource
    {
        public FrameDescription FrameDescription { get; } = new FrameDescription();

        public DepthFrameReader OpenReader()
        {
            return new DepthFrameReader();
        }
    }

    public class DepthFrameReader : IDisposable
    {
        /// <summary>
        /// A new frame while the sensor is open, else null.
        /// </summary>
        public DepthFrame AcquireLatestFrame()
        {
            return KinectSensor.GetDefault().IsOpen ? new DepthFrame() : null;
        }

        public void Dispose()
        {
        }
    }

    public class DepthFrame : IDisposable
    {
        public void CopyFrameDataToArray(ushort[] frameData)
        {
            if (KinectSensor.depth == null)
                Array.Clear(frameData);
            else
                KinectSensor.depth.CopyTo(frameData, 0);
        }

        public void Dispose()
        {
        }
    }
}
