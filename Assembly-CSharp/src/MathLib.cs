/*
 * Static helpers for absolute value, clamping, clamped linear interpolation of vectors and
 * colours, angle wrapping and difference, rectangle overlap and smoothstep easing. Each Ref
 * variant writes its result back through the ref argument instead of returning it, and
 * DegAngleDelta builds on RefClampAngle.
 */
using UnityEngine;

public static class MathLib
{
    public static float Abs(float number)
    {
        if (number < 0)
        {
            return -number;
        }
        return number;
    }

    public static void RefAbs(ref float number)
    {
        if (number < 0)
        {
            number = -number;
        }
    }

    public static float Clamp01(float number)
    {
        if (number > 1)
        {
            return 1;
        }
        else if (number < 0)
        {
            return 0;
        }

        return number;
    }

    public static void RefClamp01(ref float number)
    {
        if (number > 1)
        {
            number = 1;
        }
        else if (number < 0)
        {
            number = 0;
        }
    }

    public static Vector3 Lerp3(Vector3 one, Vector3 two, float t)
    {
        // t is clamped first, so values outside 0 to 1 never extrapolate: t = 1.5 returns two and
        // t = -0.2 returns one; Lerp4 and LerpColor do the same.
        RefClamp01(ref t);

        return new Vector3(
            one.x + (two.x - one.x) * t,
            one.y + (two.y - one.y) * t,
            one.z + (two.z - one.z) * t
        );
    }

    public static Vector4 Lerp4(Vector4 one, Vector4 two, float t)
    {
        RefClamp01(ref t);

        return new Vector4(
            one.x + (two.x - one.x) * t,
            one.y + (two.y - one.y) * t,
            one.z + (two.z - one.z) * t,
            one.w + (two.w - one.w) * t
        );
    }

    public static Color LerpColor(Color one, Color two, float t)
    {
        RefClamp01(ref t);

        return new Color(
            one.r + (two.r - one.r) * t,
            one.g + (two.g - one.g) * t,
            one.b + (two.b - one.b) * t,
            one.a + (two.a - one.a) * t
        );
    }

    public static float Clamp(float number, float min, float max)
    {
        if (number > max)
        {
            return max;
        }
        else if (number < min)
        {
            return min;
        }

        return number;
    }

    public static void RefClamp(ref float number, float min, float max)
    {
        if (number > max)
        {
            number = max;
        }
        else if (number < min)
        {
            number = min;
        }
    }

    public static int Clamp(int number, int min, int max)
    {
        if (number > max)
        {
            return max;
        }
        else if (number < min)
        {
            return min;
        }

        return number;
    }

    public static void RefClamp(ref int number, int min, int max)
    {
        if (number > max)
        {
            number = max;
        }
        else if (number < min)
        {
            number = min;
        }
    }

    public static float ClampAngle(float number)
    {
        // C# % keeps the dividend's sign, so negatives need 360 added: -90 becomes 270, while 450
        // takes the other branch and becomes 90.
        if (number < 0)
        {
            number %= 360;
            number += 360;
        }
        else
        {
            number %= 360;
        }

        return number;
    }

    public static void RefClampAngle(ref float number)
    {
        if (number < 0)
        {
            // Same wrapping as ClampAngle, applied in place.
            number = (number % 360) + 360;
        }
        else
        {
            number = number % 360;
        }
    }

    /// <summary>
    /// Signed shortest turn from angle1 to angle2: 350 and 10 give a raw difference of -340, which
    /// becomes 20.
    /// </summary>
    public static float DegAngleDelta(float angle1, float angle2)
    {
        RefClampAngle(ref angle1);
        RefClampAngle(ref angle2);

        float magnitude = angle2 - angle1;
        if (magnitude > 180)
        {
            magnitude -= 360;
        }
        else if (magnitude < -180)
        {
            magnitude += 360;
        }

        return magnitude;
    }

    public static bool RectsOverlap(Rect rect1, Rect rect2)
    {
        // Edges count as overlap because every test uses <=, so rectangles that only touch return
        // true.
        if (rect1.xMin <= rect2.xMax && rect2.xMin <= rect1.xMax && rect1.yMin <= rect2.yMax && rect2.yMin <= rect1.yMax)
        {
            return true;
        }
        return false;
    }

    public static float Hermite(float start, float end, float value)
    {
        // Smoothstep easing that weights value by 3v^2 - 2v^3 without clamping it; at 0.25 the
        // weight is 0.15625, so start 0 and end 10 give 1.5625.
        return ((end - start) * ((value) * (value) * (3.0f - 2.0f * (value))) + start);
    }
}
