using UnityEngine;

/// <summary>
/// Keeps the world rotation at the Euler angles in m_Rotation. It is applied in LateUpdate unless
/// m_UpdateEveryFrame is false.
/// </summary>
public class FixedRotation : MonoBehaviour {

    public Vector3 m_Rotation;
    public bool m_UpdateEveryFrame = true;

	private void Start()
	{
		SetRotation();
	}
	
	private void LateUpdate()
	{
		if(m_UpdateEveryFrame)
		{
			SetRotation ();
		}
	}
	
	private void SetRotation()
	{
		transform.rotation = Quaternion.Euler(m_Rotation);
	}
}
