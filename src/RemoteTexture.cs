/*
 * Shows a texture downloaded from a URL in the attached RawImage. A default texture is shown while
 * the download runs or when there is no URL. Downloads go through RemoteTextureManager, which can
 * return an alpha-masked copy instead.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[RequireComponent(typeof(RawImage))]
public class RemoteTexture : MonoBehaviour 
{
	public string m_URL;
	public bool m_UseAlphaMask = true;
	public Texture m_Default;

	RawImage dataImage;
	
	void Start () 
	{
		SetTexture(m_URL);
	}

	public void SetTexture(string param, Texture def = null)
	{
		m_URL = param;
		dataImage = GetComponent<RawImage>();

		if(String.IsNullOrEmpty(param))
		{
			dataImage.texture = def != null ? def : m_Default;
		}
		else
		{		
			dataImage.texture = def != null ? def : m_Default;
			// A texture that arrives after the URL changed is not shown.
			RemoteTextureManager.Inst.Acquire(m_URL, m_UseAlphaMask, tex => { if (m_URL == param) OnComplete(tex); });

		}

		// The image stays hidden only when there is no default and nothing has loaded yet.
		// OnComplete turns it on once a texture arrives.
		dataImage.enabled = dataImage.texture != null;
	}

	public Texture GetTexture()
	{
		dataImage = GetComponent<RawImage>();
		if(dataImage != null) 
		{
			return dataImage.texture;
		}
		return null;
	}

	void OnComplete(Texture2D tex)
	{

		if(dataImage != null)
		{
			dataImage.texture = tex;
			dataImage.enabled = true;
		}
	}
}
