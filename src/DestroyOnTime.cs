using UnityEngine;

public class DestroyOnTime : MonoBehaviour {
    /// <summary>
    /// Delay in seconds, counted from Start, before the GameObject is destroyed.
    /// </summary>
    public float m_Time = 1.0f;

	void Start () {
        Destroy(gameObject, m_Time);
	}
}
