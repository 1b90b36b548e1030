/*
 * Helpers that return altered copies of Unity's Color and Vector3 structs, which are passed by
 * value so the caller's own value stays as it was, plus a search for a descendant Transform by
 * name.
 */
using UnityEngine;

namespace ExtensionMethods
{
    public static class MyExtensions
    {
        public static Color CopyAndSetAlpha(this Color c, float a)
        {
            c.a = a;
            return c;
        }

        public static Color CopyAlphaAndReplace(this Color c, Color replacement)
        {
            replacement.a = c.a;
            return replacement;
        }

        /// <summary>
        /// Only the colour channels are scaled and alpha is kept; nothing is clamped, so (0.8, 0.5,
        /// 0.2) times 1.5 gives (1.2, 0.75, 0.3).
        /// </summary>
        public static Color MulRGB(this Color c, float m)
        {
            return new Color(c.r * m, c.g * m, c.b * m, c.a);
        }

        public static Vector3 ChangeX(this Vector3 v, float x)
        {
            v.x = x;
            return v;
        }

        public static Vector3 ChangeY(this Vector3 v, float y)
        {
            v.y = y;
            return v;
        }

        public static Vector3 ChangeZ(this Vector3 v, float z)
        {
            v.z = z;
            return v;
        }

        // Depth-first search of every descendant, inactive ones included; null when absent.
        public static Transform FindRecurse(this Transform t, string name)
        {
            // Transform.Find checks the direct children before any descending happens, so a match
            // at this level wins over a deeper one of the same name.
            Transform found = t.Find(name);
            if (found != null)
                return found;
            foreach (Transform child in t)
            {
                found = child.FindRecurse(name);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
