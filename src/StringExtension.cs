using UnityEngine;

/// <summary>
/// String helpers used as extension methods.
/// </summary>
public static class StringExtension
{
    // Reads JSON text into a new T by JsonUtility's rules; missing keys keep T's initial values.
    public static T ParseJson<T>(this string json)
    {
        return JsonUtility.FromJson<T>(json);
    }
}
