/*
 * After its camera renders, draws m_Texture to the screen with Graphics.Blit.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ScreenQuad : MonoBehaviour 
{
	public Texture m_Texture;
	void OnPostRender()
	{
		Graphics.Blit(m_Texture, null);
	}

}
