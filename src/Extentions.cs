/*
 * Geometry and lookup helpers with no shared state. Rect helpers move a rectangle, anchor it
 * inside a parent, list its corners, merge two rectangles and interpolate between them; the sized
 * Lerp also chooses which point stays fixed from a TextAnchor, as Alignment does. Integer
 * Rectangle gets center, area and inflate members, a Transform gets a name-and-component search of
 * its descendants, and strings get separator splitting and culture-independent float parsing.
 */
using System.Drawing;
using UnityEngine;

public static class Extentions {
    /// <summary>
    /// Returns a moved copy with the same size; the caller's Rect is a struct, so it is not
    /// changed.
    /// </summary>
    public static Rect Offset(this Rect r, float x_offset, float y_offset) {
        var rect = r;
        rect.x += x_offset;
        rect.y += y_offset;
        return rect;
    }
    public static Rect Offset(this Rect r, Vector2 offset) {
        return Offset(r, offset.x, offset.y);
    }

    /// <summary>
    /// Keeps r's size and ignores r's position, placing it against the parent's edges or centre;
    /// Lower anchors put its bottom at parent.yMax. Offsets are added after placement. Example:
    /// parent (0,0,100,50), r 20x10, LowerCenter gives x = (100-20)/2 = 40, y = 50-10 = 40.
    /// </summary>
    public static Rect Alignment(this Rect r, Rect parent, TextAnchor align, float x_offset, float y_offset) {
        if (align == TextAnchor.LowerCenter) {
            return new Rect(
                parent.x +       (parent.width - r.width) / 2 + x_offset, 
                parent.yMax -         r.height                + y_offset, 
                r.width, r.height
            );
        } else if (align == TextAnchor.UpperCenter) {
            return new Rect(
                parent.x +       (parent.width - r.width) / 2 + x_offset, 
                parent.y                                      + y_offset, 
                r.width, r.height
            );
        } else if (align == TextAnchor.LowerLeft) {
            return new Rect(
                parent.x + x_offset, 
                parent.yMax -         r.height                + y_offset, 
                r.width, r.height
            );
        } else if (align == TextAnchor.UpperLeft) {
            return new Rect(
                parent.x + x_offset, 
                parent.y                                      + y_offset, 
                r.width, r.height
            );
        } else if (align == TextAnchor.MiddleCenter) {
            return new Rect(
                parent.x +       (parent.width - r.width) / 2 + x_offset, 
                parent.y +      (parent.height - r.height) / 2 + y_offset, 
                r.width, r.height
            );
        } else if (align == TextAnchor.MiddleLeft) {
            return new Rect(
                parent.x + x_offset, 
                parent.y +      (parent.height - r.height) / 2 + y_offset, 
                r.width, r.height
            );
        } else if (align == TextAnchor.MiddleRight) {
            return new Rect(
                parent.xMax -         r.width + x_offset, 
                parent.y +      (parent.height - r.height) / 2 + y_offset, 
                r.width, r.height
            );
        } else if (align == TextAnchor.LowerRight) {
            return new Rect(
                parent.xMax -         r.width + x_offset, 
                parent.yMax -         r.height + y_offset, 
                r.width, r.height
            );
        } else if (align == TextAnchor.UpperRight) {
            return new Rect(
                parent.xMax -         r.width + x_offset, 
                parent.y                      + y_offset, 
                r.width, r.height
            );
        }
        // Every one of the nine named anchors returns above, so this is reached only for a value
        // outside them.
        return r;
    }
    public static Rect Alignment(this Rect r, Rect parent, TextAnchor align, Vector2 offset) {
        return r.Alignment(parent, align, offset.x, offset.y);
    }
    public static Rect Alignment(this Rect r, Rect parent, TextAnchor align) {
        return r.Alignment(parent, align, 0, 0);
    }
	public static Vector2 Size(this Rect r) { return new Vector2(r.width, r.height); }
	public static Vector2 Position(this Rect r) { return new Vector2(r.x, r.y); }
	public static Vector2 MaxPosition(this Rect r) { return new Vector2(r.xMax, r.yMax); }

	/// <summary>
	/// Corners go around the perimeter, so each point shares an edge with the next and the last
	/// with the first.
	/// </summary>
	public static Vector2[] GetPoints(this Rect r) => new [] {
		new Vector2(r.xMin, r.yMin),
		new Vector2(r.xMax, r.yMin),
		new Vector2(r.xMax, r.yMax),
		new Vector2(r.xMin, r.yMax),
	};
#region Union, Interpolation
	/// <summary>
	/// Taking min and max over both x and xMax makes this work even for a negative width or height;
	/// the result always has non-negative size. Example: (0,0,10,10) with (5,-5,10,10) gives min
	/// (0,-5), max (15,10).
	/// </summary>
	public static Rect Union(this Rect r, Rect rect) {
		return Rect.MinMaxRect(
			Mathf.Min(r.x, rect.x, r.xMax, rect.xMax), Mathf.Min(r.y, rect.y, r.yMax, rect.yMax), 
			Mathf.Max(r.x, rect.x, r.xMax, rect.xMax), Mathf.Max(r.y, rect.y, r.yMax, rect.yMax)
		);
	}
	/// <summary>
	/// Position and size are blended separately; Unity's Vector2.Lerp clamps t to 0..1.
	/// </summary>
	public static Rect Lerp(this Rect r, Rect to, float t) {
		var position = Vector2.Lerp(r.Position(), to.Position(), t);
		var size     = Vector2.Lerp(r.Size(),     to.Size(),     t);
		return new Rect(position.x, position.y, size.x, size.y);
	}
	/// <summary>
	/// Only the size is interpolated; the anchor picks which edge or centre of r stays put.
	/// Example: r (0,0,100,50), sizeTo (20,10), t 0.5 gives size (60,30); LowerRight keeps the
	/// bottom-right corner, giving x 40, y 20.
	/// </summary>
	public static Rect Lerp(this Rect r, Vector2 sizeTo, TextAnchor align, float t) {
		var size = Vector2.Lerp(r.Size(), sizeTo, t);
		switch (align) {
			case TextAnchor.LowerCenter: {
				var c = r.center;
				var half = size / 2;
				return new Rect(
					c.x - half.x, 
					r.yMax - size.y, 
					size.x, size.y
				);
			}
			case TextAnchor.LowerLeft: {
				return new Rect(
					r.x, 
					r.yMax - size.y, 
					size.x, size.y
				);
			}
			case TextAnchor.LowerRight: {
				return new Rect(
					r.xMax - size.x, 
					r.yMax - size.y, 
					size.x, size.y
				);
			}
			case TextAnchor.MiddleCenter: {
				var c = r.center;
				var half = size / 2;
				return new Rect(c.x - half.x, c.y - half.y, size.x, size.y);
			}
			case TextAnchor.MiddleLeft: {
				var c = r.center;
				var half = size / 2;
				return new Rect(
					r.x, 
					c.y - half.y, 
					size.x, size.y
				);
			}
			case TextAnchor.MiddleRight: {
				var c = r.center;
				var half = size / 2;
				return new Rect(
					r.xMax - size.x, 
					c.y - half.y, 
					size.x, size.y
				);
			}
			case TextAnchor.UpperCenter: {
				var c = r.center;
				var half = size / 2;
				return new Rect(
					c.x - half.x, 
					r.y, 
					size.x, size.y
				);
			}
			case TextAnchor.UpperLeft: {
				return new Rect(
					r.x, 
					r.y, 
					size.x, size.y
				);
			}
			case TextAnchor.UpperRight: {
				return new Rect(
					r.xMax - size.x, 
					r.y, 
					size.x, size.y
				);
			}
		}
		// As in Alignment, reached only for a value outside the nine named anchors.
		return r;
	}
#endregion

    /// <summary>
    /// Members for System.Drawing's integer Rectangle.
    /// </summary>
    extension(Rectangle r)
    {
        // Integer division rounds toward zero: X 0, width 5 gives centre x 2.
        public Point Center => new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
        // An int product, so in an unchecked context a very large rectangle wraps around.
        public int Area => r.Width * r.Height;
        // Returns an enlarged copy that grows dx on the left and on the right, so width rises by
        // 2*dx; r is unchanged.
        public Rectangle GetInflate(int dx, int dy) => Rectangle.Inflate(r, dx, dy);
    }

    /// <summary>
    /// Finds the first descendant called name that has a T, searching depth first.
    /// </summary>
    public static T FindX<T>(this Transform t, string name) where T : Component
    {
        foreach (Transform child in t)
        {
            // The transform the search starts from is never tested, only its children and their
            // descendants. A child with the right name but no T does not stop the search, which
            // then goes into that child's subtree before its siblings. Unity's overloaded == makes
            // a destroyed component count as null.
            var found = child.name == name ? child.GetComponent<T>() : null;
            if (found == null) found = child.FindX<T>(name);
            if (found != null) return found;
        }
        return null;
    }
}

public static class StringExtentions
{
    /// <summary>
    /// For "a|b|c" and "|": Before gives "a", After "b|c", AfterLast "c"; without the separator
    /// Before, AfterLast and After give "", After(sep, true) the whole text.
    /// </summary>
    public static string Before(this string text, string separator) => text.Split(separator, 2) is { Length: 2 } p ? p[0] : "";
    /// <summary>
    /// Splitting into at most two pieces keeps later separators in the result: "a|b|c" yields
    /// "b|c".
    /// </summary>
    public static string After(this string text, string separator, bool wholeIfAbsent = false) => text.Split(separator, 2) is { Length: 2 } p ? p[1] : wholeIfAbsent ? text : "";
    /// <summary>
    /// Splits at every separator and takes the last piece; fewer than two pieces means the
    /// separator is absent.
    /// </summary>
    public static string AfterLast(this string text, string separator) => text.Split(separator) is { Length: > 1 } p ? p[^1] : "";
    /// <summary>
    /// An ordinary static method, not an extension, that forwards to string.Split; a null text
    /// throws.
    /// </summary>
    public static string[] Split(string text, string separator) => text.Split(separator);
}

namespace ChuviExtensions
{
    public static class Extensions
    {
        /// <summary>
        /// Invariant culture makes "1.5" parse the same under every locale. Text that is not a
        /// number throws FormatException, and null throws ArgumentNullException.
        /// </summary>
        public static float ToFloat(this string text) => float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
    }
}
