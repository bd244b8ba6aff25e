// Stand-in for the engine's ColorUtility: reading HTML colour strings.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Unity's ColorUtility can also write colours, with ToHtmlStringRGB and ToHtmlStringRGBA; this
    /// stub can only read them.
    /// </summary>
    public static class ColorUtility
    {
        // Reads "#RGB", "#RRGGBB", "#RGBA", "#RRGGBBAA" (alpha 1 when left out) or one of the HTML colour
        // names. On failure color is default(Color) (all channels 0) and false is returned.
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default(Color);
            if (string.IsNullOrEmpty(htmlString)) return false;
            string s = htmlString.Trim();

            if (s[0] != '#')
            {
                switch (s.ToLowerInvariant())
                {
                    case "red": color = new Color(1f, 0f, 0f, 1f); return true;
                    case "cyan": color = new Color(0f, 1f, 1f, 1f); return true;
                    case "blue": color = new Color(0f, 0f, 1f, 1f); return true;
                    case "darkblue": color = new Color32(0, 0, 160, 255); return true;
                    case "lightblue": color = new Color32(173, 216, 230, 255); return true;
                    case "purple": color = new Color32(128, 0, 128, 255); return true;
                    case "yellow": color = new Color(1f, 1f, 0f, 1f); return true;
                    case "lime": color = new Color(0f, 1f, 0f, 1f); return true;
                    case "fuchsia":
                    case "magenta": color = new Color(1f, 0f, 1f, 1f); return true;
                    case "white": color = new Color(1f, 1f, 1f, 1f); return true;
                    case "silver": color = new Color32(192, 192, 192, 255); return true;
                    case "grey":
                    case "gray": color = new Color32(128, 128, 128, 255); return true;
                    case "black": color = new Color(0f, 0f, 0f, 1f); return true;
                    case "orange": color = new Color32(255, 165, 0, 255); return true;
                    case "brown": color = new Color32(165, 42, 42, 255); return true;
                    case "maroon": color = new Color32(128, 0, 0, 255); return true;
                    case "green": color = new Color32(0, 128, 0, 255); return true;
                    case "olive": color = new Color32(128, 128, 0, 255); return true;
                    case "navy": color = new Color32(0, 0, 128, 255); return true;
                    case "teal": color = new Color32(0, 128, 128, 255); return true;
                    case "aqua": color = new Color(0f, 1f, 1f, 1f); return true;
                    default: return false;
                }
            }

            string hex = s.Substring(1);
            uint value;
            if (!uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value)) return false;
            switch (hex.Length)
            {
                case 3:
                    color = new Color32(Nibble(value >> 8), Nibble(value >> 4), Nibble(value), 255);
                    return true;
                case 4:
                    color = new Color32(Nibble(value >> 12), Nibble(value >> 8), Nibble(value >> 4), Nibble(value));
                    return true;
                case 6:
                    color = new Color32((byte)(value >> 16), (byte)(value >> 8), (byte)value, 255);
                    return true;
                case 8:
                    color = new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
                    return true;
                default:
                    return false;
            }
        }

        // One hex digit repeated, so "F" is 0xFF.
        static byte Nibble(uint v)
        {
            uint n = v & 0xF;
            return (byte)(n * 17);
        }
    }
}
