// Stand-in for the Unity engine: LayerMask and TextAnchor.
namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;
    }

    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
    }
}
