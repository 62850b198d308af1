/*
 * Fills the attached Text with a region string for an IP address, looked up asynchronously through
 * RemoteIPRegionManager. SetRegion clears the text and starts the lookup, and OnComplete writes
 * the result when it arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class RemoteIPRegion : MonoBehaviour 
{
	string ip;
	Text dataText;

	void Start () 
	{
		SetRegion(ip);
	}

	public void SetRegion(string param)
	{
		ip = param;
		dataText = GetComponent<Text>();

		if(String.IsNullOrEmpty(param))
		{
			dataText.text = string.Empty;
		}
		else
		{		
			dataText.text = string.Empty;
			// When the region is already cached, OnComplete runs inside this call, before the line
			// below runs.
			RemoteIPRegionManager.Inst.Acquire(ip, OnComplete);

		}

		dataText.enabled = dataText.text != null;
	}

	public string GetRegion()
	{
		dataText = GetComponent<Text>();
		if(dataText != null) 
		{
			return dataText.text;
		}
		return string.Empty;
	}

	void OnComplete(string param)
	{

		if(dataText != null)
		{
			dataText.text = param;
			dataText.enabled = true;
		}
	}
}
