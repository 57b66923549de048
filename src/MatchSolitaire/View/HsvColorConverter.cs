/*
 * Converts between Color and HSV packed into a Vector3 as (hue, saturation, value). Hue is a
 * sector number from 0 up to 6, not degrees, and saturation and value run from 0 to 1.
 */
using System;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    /// <summary>
    /// Converts colors to and from HSV
    /// </summary>
    static class HsvColorConverter
    {
        public static Vector3 ColorToHsv(Color color)
        {
            Vector3 vector = color.ToVector3();
            float hue, saturation;
            float max = Math.Max(vector.X, Math.Max(vector.Y, vector.Z));
            // Despite its name, min holds the chroma: the largest channel minus the smallest.
            float min = max - Math.Min(vector.X, Math.Min(vector.Y, vector.Z));
            // A gray color has zero chroma and gets hue 0 and saturation 0, which HsvToColor maps
            // straight back to (v, v, v).
            if (min == 0.0f)
            {
                saturation = 0;
                hue = 0;
            }
            else
            {
                saturation = min / max;
                if(vector.X == max)
                {
                    // With red largest, hue can go negative. For example, (1, 0, 0.5) gives -0.5
                    // here, which the wrap below turns into 5.5.
                    hue = (vector.Y - vector.Z) / min;
                }else
                if(vector.Y == max)
                {
                    hue = 2.0f + (vector.Z - vector.X) / min;
                }else
                {
                    hue = 4.0f + (vector.X - vector.Y) / min;
                }
                if (hue < 0.0f) hue += 6.0f;
            }
            return new Vector3(hue, saturation, max);
        }

        public static Color HsvToColor(Vector3 hsv)
        {
            return HsvToColor(hsv.X, hsv.Y, hsv.Z);
        }

        public static Color HsvToColor(float h, float s, float v)
        {
            if(h == 0.0f && s == 0.0f)
            {
                return new Color(v, v, v);
            }
            else
            {
                float c = s * v;
                // x is the middle channel before m is added. For example, h = 0.5, s = 1, v = 1
                // gives c = 1, x = 0.5 and m = 0, so the first branch returns (1, 0.5, 0).
                float x = c * (1 - Math.Abs(h % 2.0f - 1.0f));
                float m = v - c;
                // Each branch covers one hue sector. Hues of 5 and above, including any at or past
                // 6, fall into the last branch.
                if(h < 1.0f)
                {
                    return new Color(c + m, x + m, 0 + m);
                }
                else if (h < 2.0f)
                {
                    return new Color(x + m, c + m, 0 + m);
                }
                else if (h < 3.0f)
                {
                    return new Color(0 + m, c + m, x + m);
                }
                else if (h < 4.0f)
                {
                    return new Color(0 + m, x + m, c + m);
                }
                else if (h < 5.0f)
                {
                    return new Color(x + m, 0 + m, c + m);
                }
                else
                {
                    return new Color(c + m, 0 + m, x + m);
                }
            }
        }
    }
}
