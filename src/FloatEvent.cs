using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A concrete subclass so that Unity can serialize a float-argument event and show it in the
/// inspector.
/// </summary>
[System.Serializable]
public class FloatEvent : UnityEvent<float>
{
}
