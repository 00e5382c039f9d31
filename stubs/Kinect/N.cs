namespace Windows.Kinect { class _N { } }
