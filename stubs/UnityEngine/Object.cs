// Stand-in for the Unity engine (UnityEngine.dll): Object, the base of everything the engine owns.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; } = "";
    }
}
