/*
 * Renders the main camera into a render texture sized from a target DPI, so the scene can be drawn
 * at a lower resolution than the screen. A second camera then draws that texture to the screen
 * through ScreenQuad. The texture is rebuilt at the new size whenever the graphics quality setting
 * changes.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ScreenRenderTexture : MonoBehaviour 
{
	public int m_Antialiasing = 1;
	public float m_HighQualityDPI = 260;
	public float m_LowQualityDPI = 180;

	RenderTexture mRenderTexture;

	Camera dummyCam;
	Camera mainCam;
	ScreenQuad quad;

	void Awake()
	{
		mainCam = GetComponent<Camera>();
		var go = new GameObject("DummyCamera");
		dummyCam = go.AddComponent<Camera>();
		dummyCam.CopyFrom(mainCam);
		dummyCam.clearFlags = CameraClearFlags.Depth;
		dummyCam.depth = mainCam.depth + 1;
		// A culling mask of 0 draws no objects. With a depth-only clear and a depth one higher,
		// this camera runs after the main camera, and ScreenQuad blits the texture at that point.
		dummyCam.cullingMask = 0;
		go.hideFlags = HideFlags.HideAndDontSave;

		quad = go.AddComponent<ScreenQuad>();


		UpdateRenderTexture();

		if(GameSettings.Inst != null)
		{
			GameSettings.Inst.OnGraphicsQualityChanged += UpdateRenderTexture;
		}
	}

	void OnDestroy()
	{		
		if(GameSettings.Inst != null)
		{
			GameSettings.Inst.OnGraphicsQualityChanged -= UpdateRenderTexture;
		}

		if(dummyCam != null)
		{
			// The helper camera's object is hidden and never saved, so it has to be removed here.
			DestroyImmediate(dummyCam.gameObject);
		}

		Destroy(mRenderTexture);
	}

	void UpdateRenderTexture()
	{
		float dpi = (GameSettings.Inst != null && GameSettings.Inst.GraphicsQuality) ? m_HighQualityDPI : m_LowQualityDPI;
		// The factor stays between 0.2 and 1. For example, a 260 DPI target on a 400 DPI screen
		// gives 0.65, so a 1920x1080 native screen renders at 1248x702.
		float normalizedDPI = Mathf.Clamp(dpi/ScreenResolution.dpi, 0.2f, 1);
		int tw = (int)(normalizedDPI * ScreenResolution.width);
		int th = (int)(normalizedDPI * ScreenResolution.height);


		// The texture made for the earlier quality goes before its replacement.
		if(mRenderTexture != null)
		{
			Destroy(mRenderTexture);
		}
		mRenderTexture = new RenderTexture(tw, th, 16);
		mRenderTexture.antiAliasing = m_Antialiasing;

		mainCam.targetTexture = mRenderTexture;

		quad.m_Texture = mRenderTexture;	
	}
}
