/*
 * Gives a public method that deactivates this component's own GameObject when called.
 */
using UnityEngine;

public class SelfDeActivate : MonoBehaviour 
{
	public void DeActivate()
	{
		gameObject.SetActive(false);		
	}
}
