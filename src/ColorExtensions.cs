/*
 * Extension methods that return an altered copy of a Unity Color, so calls can be chained. The Set
 * methods replace one channel. The Scale overloads multiply channels by another color, a Vector4,
 * four floats, or a Vector3 with an optional separate alpha factor. Color is a struct passed by
 * value, so the caller's own variable is never changed; only the returned value carries the
 * result.
 */
using UnityEngine;

public static class ColorExtensions
{
    // lets you chain calls like:
    // red.SetA(0.25f).SetG(0.1f)
    public static Color SetR(this Color color, float r) { color.r = r; return color; }
    public static Color SetG(this Color color, float g) { color.g = g; return color; }
    public static Color SetB(this Color color, float b) { color.b = b; return color; }
    public static Color SetA(this Color color, float alpha) { color.a = alpha; return color; }

    // Color multiply Component mask helpers.
    public static Color Scale(this Color color, Color otherColor)
    {
        color.r *= otherColor.r;
        color.g *= otherColor.g;
        color.b *= otherColor.b;
        color.a *= otherColor.a;
        return color;
    }
    /// <summary>
    /// With a Vector3 the alpha channel is untouched: (1, 1, 1, 0.5) scaled by (0.5, 0.2, 1) gives
    /// (0.5, 0.2, 1, 0.5).
    /// </summary>
    public static Color Scale(this Color color, Vector3 vector)
    {
        color.r *= vector.x;
        color.g *= vector.y;
        color.b *= vector.z;
        return color;
    }
    public static Color Scale(this Color color, float r, float g, float b, float a)
    {
        color.r *= r;
        color.g *= g;
        color.b *= b;
        color.a *= a;
        return color;
    }
    public static Color Scale(this Color color, Vector3 vector, float a)
    {
        color.r *= vector.x;
        color.g *= vector.y;
        color.b *= vector.z;
        color.a *= a;
        return color;
    }
    public static Color Scale(this Color color, Vector4 vector)
    {
        color.r *= vector.x;
        color.g *= vector.y;
        color.b *= vector.z;
        color.a *= vector.w;
        return color;
    }
}
