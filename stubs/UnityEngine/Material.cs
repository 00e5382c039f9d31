// Stand-in for the Unity engine: materials as property bags, shaders by name.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader here, unlike Unity, which returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        Shader shader;
        Dictionary<string, object> props = new Dictionary<string, object>();
        internal Object owner;

        internal Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            props = new Dictionary<string, object>(source.props);
        }

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }

        /// <summary>
        /// Only checks values set on this material, while Unity checks the properties its shader
        /// declares.
        /// </summary>
        public bool HasProperty(string name)
        {
            return props.ContainsKey(name) || props.ContainsKey(name + "_ST");
        }

        T Get<T>(string name, T def)
        {
            return props.TryGetValue(name, out object v) && v is T t ? t : def;
        }

        public void SetTexture(string name, Texture value) { props[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public void SetFloat(string name, float value) { props[name] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }
        public void SetColor(string name, Color value) { props[name] = value; }
        public Color GetColor(string name) { return Get(name, default(Color)); }

        Vector4 GetST(string name) { return Get(name + "_ST", new Vector4(1, 1, 0, 0)); }

        public Vector2 GetTextureScale(string name) { Vector4 st = GetST(name); return new Vector2(st.x, st.y); }
        public Vector2 GetTextureOffset(string name) { Vector4 st = GetST(name); return new Vector2(st.z, st.w); }

        public void SetTextureScale(string name, Vector2 value)
        {
            Vector4 st = GetST(name);
            props[name + "_ST"] = new Vector4(value.x, value.y, st.z, st.w);
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            Vector4 st = GetST(name);
            props[name + "_ST"] = new Vector4(st.x, st.y, value.x, value.y);
        }

        /// <summary>
        /// Sets up nothing and always returns true, while Unity's activates the pass for drawing
        /// and can return false.
        /// </summary>
        public bool SetPass(int pass)
        {
            return true;
        }
    }
}
