using UnityEngine;

public class DestroyCallback : MonoBehaviour
{
    /// <summary>
    /// Destroys the GameObject this component is on at the end of the frame.
    /// </summary>
    public void DestroyThis()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Destroys the GameObject at once, within the current call.
    /// </summary>
    public void DestroyThisImmediate()
    {
        DestroyImmediate(gameObject);
    }
}
