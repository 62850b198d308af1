using UnityEngine;

/// <summary>
/// Draw-order helpers for UI children (later siblings draw on top).
/// </summary>
public static class SiblingOrder
{
    public static void SetAsLastSibling(Transform t)
    {
        Transform parent = t.parent;
        if (parent != null)
            t.SetSiblingIndex(parent.childCount - 1);
    }
}
