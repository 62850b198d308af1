/*
 * Helpers for lists and arrays: an in-place shuffle, add and remove operations that swap a ref
 * array for a resized copy, a null-tolerant search, and filled-array factories.
 */
using System.Collections.Generic;
using System;

public static class ArrayUtility
{
    static Random rm = new Random();
    public static void Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            // Fisher–Yates: each pass swaps slot n with a random slot in 0..n, which fixes slot
            // n's final value, so every ordering is equally likely.
            n--;
            int k = rm.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    public static void RemoveAt<T>(ref T[] arr, int index)
    {
        // Shifts each later element down one slot. Array.Resize then allocates a shorter array and
        // rewrites the ref, so other references to the old array keep the old contents.
        for (int a = index; a < arr.Length - 1; a++)
        {
            // moving elements downwards, to fill the gap at [index]
            arr[a] = arr[a + 1];
        }
        // finally, let's decrement Array's size by one
        Array.Resize(ref arr, arr.Length - 1);
    }

    public static bool Remove<T>(ref T[] arr, T item)
    {
        for (int i = 0; i < arr.Length; i++)
        {
            // The static object.Equals copes with null items and elements; only the first match is
            // removed.
            if (Equals(arr[i], item))
            {
                RemoveAt(ref arr, i);
                return true;
            }
        }
        return false;
    }

    public static void Add<T>(ref T[] array, T item)
    {
        int length = array.Length;
        Array.Resize(ref array, length + 1);
        array[length] = item;
    }

    public static bool Contains<T>(T[] array, T item)
    {
        if (array == null)
            return false;

        for (int i = 0; i < array.Length; i++)
        {
            if (array[i].Equals(item))
            {
                return true;
            }
        }
        return false;
    }
    public static T[] Create<T>(int size, T value)
    {
        // For a reference type every slot holds the same instance; the overload below builds a
        // fresh T for each slot.
        T[] array = (T[])Array.CreateInstance(typeof(T), size);

        for (int i = 0; i < array.Length; i++)
        {
            array[i] = value;
        }
        return array;
    }

    public static T[] Create<T>(int size) where T : new()
    {
        T[] array = (T[])Array.CreateInstance(typeof(T), size);

        for (int i = 0; i < array.Length; i++)
        {
            array[i] = new T();
        }
        return array;
    }
}
