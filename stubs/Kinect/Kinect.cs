// Stand-in for the Kinect v2 SDK: one sensor with no camera, whose 512x424 depth frames carry zeros.
using System;

namespace Windows.Kinect
{
    public class KinectSensor
    {
        static KinectSensor _default;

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
            Array.Clear(frameData);
        }

        public void Dispose()
        {
        }
    }
}
