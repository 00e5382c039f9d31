// Stand-in for the Unity engine: textures kept as data.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGBA32 = 4
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        byte[] data;
        TextureFormat format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// mipChain is ignored, so the data holds only the full-size level, whereas Unity with
        /// mipChain true also stores mip levels in the raw data.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            data = new byte[width * height * BytesPerPixel];
        }

        int BytesPerPixel => format == TextureFormat.Alpha8 ? 1 : 4;

        public void LoadRawTextureData(byte[] bytes)
        {
            if (bytes.Length < data.Length)
                throw new Exception("LoadRawTextureData: not enough data provided (will result in overread).");
            Array.Copy(bytes, data, data.Length);
        }

        public byte[] GetRawTextureData()
        {
            return (byte[])data.Clone();
        }

        public void Apply()
        {
        }

        public Color GetPixel(int x, int y)
        {
            x = Math.Clamp(x, 0, width - 1);
            y = Math.Clamp(y, 0, height - 1);
            int i = (y * width + x) * BytesPerPixel;
            if (format == TextureFormat.Alpha8)
                return new Color(0, 0, 0, data[i] / 255f);
            return new Color(data[i] / 255f, data[i + 1] / 255f, data[i + 2] / 255f, data[i + 3] / 255f);
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length < width * height)
                throw new ArgumentException("SetPixels: array size is smaller than the texture");
            for (int p = 0; p < width * height; p++)
            {
                Color c = colors[p];
                if (format == TextureFormat.Alpha8)
                {
                    data[p] = ToByte(c.a);
                    continue;
                }
                data[p * 4] = ToByte(c.r);
                data[p * 4 + 1] = ToByte(c.g);
                data[p * 4 + 2] = ToByte(c.b);
                data[p * 4 + 3] = ToByte(c.a);
            }
        }

        static byte ToByte(float v)
        {
            return (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        /// <summary>
        /// depth is ignored here, whereas Unity's RenderTexture keeps it as its depth property.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }
}
