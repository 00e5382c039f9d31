using UnityEngine;
using Windows.Kinect;

/// <summary>
/// Opens the sensor's depth reader and keeps its latest frame: depth in millimetres, row by row.
/// </summary>
public class DepthSourceManager : MonoBehaviour
{
    KinectSensor _Sensor;
    DepthFrameReader _Reader;
    ushort[] _Data;

    public int DepthWidth { get; private set; }
    public int DepthHeight { get; private set; }

    /// <summary>
    /// Each frame lands in a new array, so an array already handed out is never overwritten.
    /// </summary>
    public ushort[] GetData()
    {
        return _Data;
    }

    void Awake()
    {
        _Sensor = KinectSensor.GetDefault();
        if (_Sensor != null)
        {
            var desc = _Sensor.DepthFrameSource.FrameDescription;
            DepthWidth = desc.Width;
            DepthHeight = desc.Height;
            _Data = new ushort[DepthWidth * DepthHeight];
            _Reader = _Sensor.DepthFrameSource.OpenReader();
            if (!_Sensor.IsOpen)
                _Sensor.Open();
        }
    }

    void Update()
    {
        if (_Reader == null)
            return;
        using (var frame = _Reader.AcquireLatestFrame())
        {
            if (frame != null)
            {
                var data = new ushort[DepthWidth * DepthHeight];
                frame.CopyFrameDataToArray(data);
                _Data = data;
            }
        }
    }

    void OnApplicationQuit()
    {
        if (_Reader != null)
        {
            _Reader.Dispose();
            _Reader = null;
        }
        if (_Sensor != null && _Sensor.IsOpen)
            _Sensor.Close();
        _Sensor = null;
    }
}
