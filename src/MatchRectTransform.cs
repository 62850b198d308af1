using UnityEngine;

/// <summary>
/// Copies the target's offsetMin and offsetMax onto this RectTransform.
/// </summary>
public class MatchRectTransform : MonoBehaviour
{
	public RectTransform m_Target;
	RectTransform m_RectTransform;

	void Awake ()
	{
		m_RectTransform = GetComponent<RectTransform>();
	}
	
	void LateUpdate ()
	{
		Match();
	}

	void Match()
	{
		// This component never clears hasChanged, so once the flag is set the copy runs every
		// frame until other code resets it.
		if (m_Target.hasChanged)
		{
			m_RectTransform.offsetMin = m_Target.offsetMin;
			m_RectTransform.offsetMax = m_Target.offsetMax;
		}
	}
}
