// Stand-in for the Unity engine: renderers holding their materials (nothing is drawn).
namespace UnityEngine
{
    public class Renderer : Component
    {
        // Never changed in place, so a renderer cloned by Instantiate may share it.
        Material[] mats = new Material[0];

        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set
            {
                var m = mats.Length > 0 ? (Material[])mats.Clone() : new Material[1];
                m[0] = value;
                mats = m;
            }
        }

        public Material material
        {
            get => mats.Length > 0 ? Instance(0) : null;
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < mats.Length; i++)
                    Instance(i);
                return (Material[])mats.Clone();
            }
        }

        // A material not yet made for this renderer is replaced by its own copy, as Unity does.
        Material Instance(int i)
        {
            if (mats[i] != null && mats[i].owner != this)
            {
                var m = (Material[])mats.Clone();
                m[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)", owner = this };
                mats = m;
            }
            return mats[i];
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}
