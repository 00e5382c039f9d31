// Stand-in for the Unity engine: Camera, its projection maths and its post-render callback.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        public static CameraCallback onPostRender;

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        /// <summary>
        /// This stub fixes the field of view at 60 and makes it read-only, while Unity's
        /// fieldOfView also starts at 60 but can be set.
        /// </summary>
        public float fieldOfView { get; } = 60f;
        public int cullingMask { get; } = -1;

        float? _aspect;
        public float aspect { get => _aspect ?? (float)Screen.width / Screen.height; set => _aspect = value; }

        // First enabled camera tagged MainCamera, else the first enabled camera.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var c in FindObjectsOfType<Camera>())
                {
                    if (!c.enabled)
                        continue;
                    if (c.CompareTag("MainCamera"))
                        return c;
                    // Unlike Unity, whose Camera.main gives null when no enabled camera is tagged
                    // MainCamera, this stub falls back to the first enabled camera of any tag.
                    if (first == null)
                        first = c;
                }
                return first;
            }
        }

        // Called by the frame loop once per frame: onPostRender for each enabled camera.
        internal static void RaisePostRender()
        {
            if (onPostRender == null)
                return;
            foreach (var c in FindObjectsOfType<Camera>())
            {
                if (!c.enabled)
                    continue;
                try
                {
                    onPostRender?.Invoke(c);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // Half extents of the view at distance 1 (perspective) or of the whole view (orthographic).
        Vector2 HalfExtents
        {
            get
            {
                float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                return new Vector2(h * aspect, h);
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 e = HalfExtents;
            float d = orthographic ? 1f : p.z;
            float nx = p.x / (e.x * d), ny = p.y / (e.y * d);
            return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, p.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float nx = position.x / Screen.width * 2f - 1f;
            float ny = position.y / Screen.height * 2f - 1f;
            Vector2 e = HalfExtents;
            float d = orthographic ? 1f : position.z;
            var p = new Vector3(nx * e.x * d, ny * e.y * d, position.z);
            return transform.position + transform.rotation * p;
        }
    }
}
