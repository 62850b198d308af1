/*
 * Draws a preview snake on demand into a texture the caller supplies. It sets the skin, aims the
 * camera at the texture with a matching aspect, and renders one frame.
 */
using UnityEngine;

public class SkinPreview : MonoBehaviour
{
	public Camera			m_Camera;
	public SlitherPreview	m_SlitherPreview;

	public static SkinPreview	Inst;

	private void Awake()
	{
		Inst = this;
	}

	public void Render(RenderTexture rt, int skinIndex)
	{
		m_SlitherPreview.SetSkinID(skinIndex);

		m_Camera.targetTexture = rt;
		m_Camera.aspect = (float)rt.width / (float)rt.height;
		m_Camera.Render();
	}

	public void SetAnimating(bool value)
	{
		m_SlitherPreview.SetAnimating(value);
	}
}
