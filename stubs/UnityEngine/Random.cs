// Stand-in for the Unity engine: Random.
namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random rnd = new System.Random();

        /// <summary>
        /// Never returns 1.0, whereas Unity's value can.
        /// </summary>
        public static float value => (float)rnd.NextDouble();
        public static int Range(int min, int max) => max > min ? rnd.Next(min, max) : min;
        public static float Range(float min, float max) => min + (max - min) * (float)(rnd.Next(0x1000001) / (double)0x1000000);
        public static Color ColorHSV() => Color.HSVToRGB(value, value, value);
    }
}
