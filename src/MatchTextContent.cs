using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class MatchTextContent : MonoBehaviour
{

	public Text m_TaretText;
	Text m_Text;

	// Use this for initialization
	void Awake ()
	{
		m_Text = GetComponent<Text>();
	}
	
	// Update is called once per frame
	void LateUpdate ()
	{
		// A one-way copy every frame; edits made to this Text are overwritten.
		m_Text.text = m_TaretText.text;
	}
}
