// Replacement for Emgu CV: its Unity glue between Texture2D and Image (texture row 0 is the bottom row).
using Emgu.CV.CvEnum;
using UnityEngine;

namespace Emgu.CV
{
    // FlipType.None keeps texture row r as image row r; Vertical turns the texture upside down.
    public static class TextureConvert
    {
        // A Bgra image: channels B, G, R, A of each pixel; an Alpha8 texture reads as (0, 0, 0, byte).
        public static Image<TColor, TDepth> Texture2dToImage<TColor, TDepth>(this Texture2D texture, FlipType flipType = FlipType.Vertical) where TColor : struct, IColor
        {
            int w = texture.width, h = texture.height;
            var img = new Image<TColor, TDepth>(w, h);
            byte[] raw = texture.GetRawTextureData();
            int n = raw.Length / (w * h);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int s = ((flipType == FlipType.Vertical ? h - 1 - y : y) * w + x) * n, o = (y * w + x) * 4;
                    img.data[o + 3] = raw[s + n - 1];
                    if (n == 1) continue;
                    img.data[o] = raw[s + 2];
                    img.data[o + 1] = raw[s + 1];
                    img.data[o + 2] = raw[s];
                }
            }
            return img;
        }

        public static Texture2D ImageToTexture2D<TColor, TDepth>(this Image<TColor, TDepth> image, FlipType flipType = FlipType.Vertical) where TColor : struct, IColor
        {
            var texture = new Texture2D(image.Width, image.Height, TextureFormat.RGBA32, false);
            ApplyImageToTexture2D(image, texture, flipType);
            return texture;
        }

        // Writes the ROI as RGBA32 bytes; a gray image becomes opaque gray.
        public static void ApplyImageToTexture2D<TColor, TDepth>(this Image<TColor, TDepth> image, Texture2D texture, FlipType flipType = FlipType.Vertical) where TColor : struct, IColor
        {
            int w = image.Width, h = image.Height, ch = image.channels;
            var bytes = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int o = image.Offset(x, y), t = ((flipType == FlipType.Vertical ? h - 1 - y : y) * w + x) * 4;
                    bytes[t] = image.data[o + (ch == 1 ? 0 : 2)];
                    bytes[t + 1] = image.data[o + (ch == 1 ? 0 : 1)];
                    bytes[t + 2] = image.data[o];
                    bytes[t + 3] = ch == 4 ? image.data[o + 3] : (byte)255;
                }
            }
            texture.LoadRawTextureData(bytes);
            texture.Apply();
        }
    }
}
