using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Small vector, string and hashing helpers.
/// </summary>
public static class MathUtility
{
    // True when no component is negative; a cleared AABB (max below min) is not.
    public static bool All(Vector3 v)
    {
        return v.x >= 0 && v.y >= 0 && v.z >= 0;
    }

    public static bool All(Vector2 v)
    {
        return v.x >= 0 && v.y >= 0;
    }

    public static Vector2 Mul(Vector2 a, Vector2 b)
    {
        return new Vector2(a.x * b.x, a.y * b.y);
    }

    public static Vector2 Div(Vector2 a, Vector2 b)
    {
        return new Vector2(a.x / b.x, a.y / b.y);
    }

    // Component-wise, unclamped: t (0,0) gives a and (1,1) gives b, e.g. viewport to rect.
    public static Vector2 Lerp(Vector2 a, Vector2 b, Vector2 t)
    {
        return new Vector2(a.x + (b.x - a.x) * t.x, a.y + (b.y - a.y) * t.y);
    }

    public static Vector3 Lerp(Vector3 a, Vector3 b, Vector3 t)
    {
        return new Vector3(a.x + (b.x - a.x) * t.x, a.y + (b.y - a.y) * t.y, a.z + (b.z - a.z) * t.z);
    }

    public static Vector3 ExpandZ(Vector2 v, float z)
    {
        return new Vector3(v.x, v.y, z);
    }

    // Lengthens a shorter non-zero vector to min; a zero vector stays zero.
    public static Vector2 ClampMagnitudeMin(Vector2 v, float min)
    {
        float len = v.magnitude;
        if (len < min && len > 0)
            return v * (min / len);
        return v;
    }

    public static void ListSwap<T>(List<T> list, int a, int b)
    {
        T tmp = list[a];
        list[a] = list[b];
        list[b] = tmp;
    }

    // Box-Muller on UnityEngine.Random, so seeding Random repeats the points.
    public static Vector2 GaussianRandom2D(float stdDev)
    {
        float u1 = Mathf.Max(1f - UnityEngine.Random.Range(0f, 1f), 1e-7f);
        float u2 = UnityEngine.Random.Range(0f, 1f);
        float r = stdDev * (float)Math.Sqrt(-2.0 * Math.Log(u1));
        float a = 2f * (float)Math.PI * u2;
        return new Vector2(r * Mathf.Cos(a), r * Mathf.Sin(a));
    }

    /// <summary>
    /// View rectangle of an orthographic camera looking down +z, on the z = 0 game plane.
    /// </summary>
    public static AABB Camra2DWorldAABB(Camera camera)
    {
        Vector3 c = camera.transform.position;
        float h = camera.orthographicSize;
        float w = h * camera.aspect;
        AABB aabb = new AABB();
        aabb.Min = new Vector3(c.x - w, c.y - h, 0);
        aabb.Max = new Vector3(c.x + w, c.y + h, 0);
        return aabb;
    }

    // Milliseconds since the Unix epoch (UTC).
    public static long CurrentTimeMS
    {
        get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
    }

    // Display width: ASCII characters count 1, all others (e.g. Chinese) count 2.
    public static int CalculateStringLengthInAscii(string s)
    {
        int len = 0;
        for (int i = 0; i < s.Length; i++)
            len += s[i] < 128 ? 1 : 2;
        return len;
    }

    // The decimal digits of s in order, e.g. "QQ: 123-45" gives "12345".
    public static string ExtractNumbers(string s)
    {
        if (string.IsNullOrEmpty(s))
            return string.Empty;
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] >= '0' && s[i] <= '9')
                sb.Append(s[i]);
        }
        return sb.ToString();
    }

    // Lower-case hex SHA-1; strings are hashed as UTF-8.
    public static string SHA1Encode(string s)
    {
        return SHA1Encode(Encoding.UTF8.GetBytes(s ?? string.Empty));
    }

    public static string SHA1Encode(byte[] data)
    {
        using (SHA1 sha = SHA1.Create())
        {
            byte[] hash = sha.ComputeHash(data);
            StringBuilder sb = new StringBuilder(hash.Length * 2);
            for (int i = 0; i < hash.Length; i++)
                sb.Append(hash[i].ToString("x2"));
            return sb.ToString();
        }
    }
}
