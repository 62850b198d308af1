/*
 * Sets the application's target frame rate to m_FPS when the object awakes.
 */
using UnityEngine;

public class SetFPS : MonoBehaviour 
{
	public int m_FPS = 60;
	void Awake () 
	{
		Application.targetFrameRate = m_FPS;
	}
}
