// Stand-in for the Unity engine: textures kept as data.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }
}
