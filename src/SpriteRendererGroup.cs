/*
 * Multiplies the alpha of each child SpriteRenderer, inactive ones included, by m_Alpha every
 * LateUpdate. Each renderer's alpha at collection time is stored as its base, so repeated frames
 * do not compound the fade.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpriteRendererGroup : MonoBehaviour
{
	private List<SpriteRenderer> m_SpriteRenderers = new List<SpriteRenderer>();

	public float m_Alpha = 1.0f;
	private float[] m_AlphaArray;

	private void InitializeSpriteRenderers()
	{
		this.GetComponentsInChildren<SpriteRenderer>(true, m_SpriteRenderers);
		var num = m_SpriteRenderers.Count;
		if (num > 0)
		{
			m_AlphaArray = new float[num];

			for (int i = 0; i < num; i++)
			{
				m_AlphaArray[i] = m_SpriteRenderers[i].color.a;
			}
		}
	}

	private void LateUpdate()
	{
		// With no child renderers m_AlphaArray stays null, so collection repeats every frame.
		if (m_SpriteRenderers == null || m_AlphaArray == null || m_SpriteRenderers.Count != m_AlphaArray.Length)
		{
			this.InitializeSpriteRenderers();
		}

		for (int i = 0; i < m_SpriteRenderers.Count; i++)
		{
			// Renderers destroyed after collection are skipped.
			if (m_SpriteRenderers[i] != null)
			{
				var color = m_SpriteRenderers[i].color;
				color.a = m_AlphaArray[i] * m_Alpha;
				m_SpriteRenderers[i].color = color;
			}
		}
	}
}
