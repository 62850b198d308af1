/*
 * Downloads textures by URL, caches them, and gives each caller either the original or a copy
 * multiplied by the m_AlphaMask texture. The single instance is set in Awake, so one must exist in
 * a scene; any later duplicate destroys itself. Callers waiting on a URL are kept in two lists,
 * one for plain and one for masked textures, and a single download coroutine per URL serves both.
 * The masked copy is built once, the first time it is asked for, and is stored next to the
 * original in the cache.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class RemoteTextureManager : MonoBehaviour
{
	/// <summary>
	/// Cache entry holding the downloaded texture and its masked copy. The masked copy stays null
	/// until it is first asked for.
	/// </summary>
	class TexValue
	{
		public Texture2D texOriginal;
		public Texture2D texAlphaMasked;
	}

	private Dictionary<string, TexValue> textureCache = new Dictionary<string, TexValue>();
	private Dictionary<string, List<Delegates.ObjectCallback<Texture2D>>> pendingCallbacks = new Dictionary<string, List<Delegates.ObjectCallback<Texture2D>>>();
	private Dictionary<string, List<Delegates.ObjectCallback<Texture2D>>> pendingAlphaMaskCallbacks = new Dictionary<string, List<Delegates.ObjectCallback<Texture2D>>>();
	
	public Texture2D m_AlphaMask;
	
	public static RemoteTextureManager Inst;

	void Awake () 
	{
		if(Inst != null)
		{
			Destroy(gameObject);
			return;
		}
		
		Inst = this;
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// On error nothing is cached and the waiters for this URL are dropped uncalled, so a later
	/// request downloads it again.
	/// </summary>
	IEnumerator DownloadTexture(string url)
    {
        using(WWW www = new WWW(url))
        {
	        yield return www;
			
			if(www.error == null)
			{
				Texture2D tex = www.texture;
				TexValue val = new TexValue(){ texOriginal = tex };

				textureCache.Add(url, val);

				// The masked copy is generated only when masked waiters exist for this URL.
				InvokePending(url, pendingCallbacks, val, false);
				InvokePending(url, pendingAlphaMaskCallbacks, val, true);
			}
			else
			{
				Debug.LogError("Download texture error. "+www.error);
				pendingCallbacks.Remove(url);
				pendingAlphaMaskCallbacks.Remove(url);
			}
        }
    }

	void InvokePending(string key, Dictionary<string, List<Delegates.ObjectCallback<Texture2D>>> dict, TexValue val, bool useAlphaMask)
	{
		List<Delegates.ObjectCallback<Texture2D>> callbacks = null;
		if(dict.TryGetValue(key, out callbacks))
		{
			if(useAlphaMask && val.texAlphaMasked == null)
				val.texAlphaMasked = GenerateAlphaMaksedTexture(val.texOriginal);
				
			var tex = useAlphaMask ? val.texAlphaMasked : val.texOriginal;

			for (int i = 0; i < callbacks.Count; i++)
			{
				callbacks[i].Invoke(tex);
			}

			// The emptied list stays in the dictionary. Later Acquire calls find the URL in the
			// cache first, so this list is never used again.
			callbacks.Clear();
		}
	}

	Texture2D GetTexture(string url, bool useAlphaMask)
	{
		if(!textureCache.ContainsKey(url))
			return null;

		TexValue val = textureCache[url];

		if(useAlphaMask && val.texAlphaMasked == null)
			val.texAlphaMasked = GenerateAlphaMaksedTexture(val.texOriginal);
			
		return useAlphaMask ? val.texAlphaMasked : val.texOriginal;
	}
	
	/// <summary>
	/// Multiplies every channel of each pixel by the mask sampled at the same relative position, so
	/// the mask can be any size. For example, a mask alpha of 0.5 halves the pixel's alpha.
	/// </summary>
	Texture2D GenerateAlphaMaksedTexture(Texture2D tex)
	{
		Texture2D tex2d = new Texture2D(tex.width, tex.height, TextureFormat.RGBA32, false);
		Color[] pixelList = tex.GetPixels();

		for (int i = 0; i < tex.width; i++) 
		{
			for (int j = 0; j < tex.height; j++) 
			{
				Color samplePixel = m_AlphaMask.GetPixelBilinear((float)i / (float)tex.width,
				                                           (float)j / (float)tex.height);
                // GetPixels stores rows one after another, starting from the bottom, so pixel (i,
                // j) is at index j * width + i. In a texture 4 pixels wide, (1, 2) is index 9.
                pixelList[(j * tex.width) + i] = pixelList[(j * tex.width) + i] * samplePixel;
			}
		}
			
		tex2d.SetPixels(pixelList);
		// Uploads the texture without mipmaps and marks it no longer readable, which frees its
		// CPU-side copy.
		tex2d.Apply(false, true);

		return tex2d;
	}

	public void Acquire(string url, bool useAlphaMask, Delegates.ObjectCallback<Texture2D> cb)
    {
		// For a masked request this call may build the masked copy right away, if the original is
		// already cached.
		Texture2D tex = GetTexture(url, useAlphaMask);
		if(tex != null)
		{
			cb.Invoke(tex);
		}
		else 
		{
			var dic = useAlphaMask ? pendingAlphaMaskCallbacks : pendingCallbacks;
			if(dic.ContainsKey(url))
			{
				dic[url].Add(cb);
			}
			else 
			{
				var list = new List<Delegates.ObjectCallback<Texture2D>>();
				list.Add(cb);
				dic.Add(url, list);

				// One download serves the plain and the masked waiters.
				if (!(useAlphaMask ? pendingCallbacks : pendingAlphaMaskCallbacks).ContainsKey(url))
					StartCoroutine(DownloadTexture(url));
			}
		}

    }
}
