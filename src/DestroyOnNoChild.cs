using UnityEngine;

public class DestroyOnNoChild : MonoBehaviour
{
	/// <summary>
	/// Checked every frame, so an object that starts with no children is destroyed on its first
	/// Update.
	/// </summary>
	void Update()
	{
		if(transform.childCount == 0)
			Destroy(gameObject);
	}
}
