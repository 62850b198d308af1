/*
 * Picks one nonempty line at random from the tips asset and shows it in the attached Text when the
 * component starts.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class RandomTips : MonoBehaviour 
{
	public DynamicTextAsset m_TipsText;

	void Start () 
	{
		string[] strs = m_TipsText.Serialized.Split(new char[]{'\n'}, System.StringSplitOptions.RemoveEmptyEntries);
		GetComponent<Text>().text = strs[Random.Range(0, strs.Length)];
	}
}
