/*
 * Converts settings values to and from attribute text. ToText writes Unity vectors, rects and
 * colours as bracketed lists of invariant floats and passes everything else through Convert. Parse
 * turns such text back into the requested type.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace XMLSystem.Helpers
{
    /// <summary>
    /// Value text of the settings file: invariant numbers, vectors, rects and colours as "(a, b, ...)".
    /// Unity's Vector3.ToString("F5") text, "(1.00000, 2.00000, 3.00000)", reads back the same way, and so does a float
    /// written in a culture with a decimal comma ("0,12500").
    /// </summary>
    internal static class XMLValue
    {
        public static string ToText(object value)
        {
            switch (value)
            {
                // Each struct is written as its components in constructor order so Parse can
                // rebuild it; a Rect is x, y, width, height.
                case Vector2 v: return Join(v.x, v.y);
                case Vector3 v: return Join(v.x, v.y, v.z);
                case Rect r: return Join(r.x, r.y, r.width, r.height);
                case Color c: return Join(c.r, c.g, c.b, c.a);
                // Other values, such as ints, bools and enums, use their invariant text, which
                // Parse reads back by type.
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public static object Parse(string text, Type type)
        {
            if (type == typeof(string))
                return text;
            // Enum names match without regard to case.
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Rect) || type == typeof(Color))
            {
                // The brackets are trimmed and the rest is split on commas, so "(1, 2.5, 3)" gives
                // 1, 2.5 and 3. Extra numbers are ignored, and too few throw when indexed.
                float[] n = Array.ConvertAll(text.Trim().Trim('(', ')').Split(','), s => float.Parse(s, CultureInfo.InvariantCulture));
                if (type == typeof(Vector2)) return new Vector2(n[0], n[1]);
                if (type == typeof(Vector3)) return new Vector3(n[0], n[1], n[2]);
                if (type == typeof(Rect)) return new Rect(n[0], n[1], n[2], n[3]);
                return new Color(n[0], n[1], n[2], n[3]);
            }
            // A comma is taken as the decimal point only for float and double. This runs after the
            // vector branch, where commas separate numbers.
            if (type == typeof(float) || type == typeof(double))
                text = text.Replace(',', '.');
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        static string Join(params float[] values)
        {
            // Example: Join(1f, 0.5f) gives "(1, 0.5)".
            return "(" + string.Join(", ", Array.ConvertAll(values, f => f.ToString(CultureInfo.InvariantCulture))) + ")";
        }
    }
}
