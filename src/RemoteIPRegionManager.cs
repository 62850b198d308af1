/*
 * Turns IP addresses into a "country region" string through a web lookup, for callers that pass a
 * callback to Acquire. A singleton that persists across scenes keeps a cache of finished lookups
 * and, per IP, a list of callbacks waiting on one download coroutine, so concurrent requests for
 * the same IP share one request. The country and region names in each reply are replaced by local
 * names from LocalResources.RegionMap when their ids are found there. Callbacks run synchronously
 * inside Acquire on a cache hit, otherwise later from the coroutine.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

//http://ip.taobao.com/instructions.php
//api
//http://ip.taobao.com/service/getIpInfo.php?ip=ip地址
//返回格式：
//JSON
[Serializable]
public class RegionInfo
{
	/// <summary>
	/// Field names match the keys of the reply's data object, because JsonUtility maps JSON by
	/// field name.
	/// </summary>
	public string country;
	public string region;
	public string country_id;
	public string region_id;
}

[Serializable]
public class RegionInfoResponse
{
	public RegionInfo data;
	/// <summary>
	/// DownloadRegion treats only 0 as success, so this default is a failure value.
	/// </summary>
	public int code = -1;
}

public class RemoteIPRegionManager : MonoBehaviour
{
	private const string ApiPath = "http://ip.taobao.com/service/getIpInfo.php?ip=";
	private Dictionary<string, string> regionCache = new Dictionary<string, string>();
	private Dictionary<string, List<Delegates.ObjectCallback<string>>> pendingCallbacks = new Dictionary<string, List<Delegates.ObjectCallback<string>>>();

	private Dictionary<string, string> mapCountry;
	private Dictionary<string, string> mapRegion;

	private bool isMapInited = false;

	private static RemoteIPRegionManager m_Inst;
	/// <summary>
	/// RegionMap entry types: 1 holds country names and 2 holds region names. Entries of any other
	/// type are ignored.
	/// </summary>
	private const int MapCountry = 1;
	private const int MapRegion = 2;
	private const int RegionTry = 3;

	public static RemoteIPRegionManager Inst
	{
		get
		{
			// Created on first access, so no scene setup is needed, and the object survives scene
			// loads.
			if(m_Inst == null)
			{
				var go = new GameObject("RemoteIPRegionManager");
				DontDestroyOnLoad(go);
				m_Inst = go.AddComponent<RemoteIPRegionManager>();
			}

			return m_Inst;
		}
	}

	void InitRegionMap()
	{
		if(isMapInited)
			return;

		mapCountry = new Dictionary<string, string>();
		mapRegion = new Dictionary<string, string>();

		// Each entry goes into one of two id-to-name tables, chosen by its Type.
		foreach(RegionMapInfo item in LocalResources.RegionMap) 
		{
			if(item.Type == MapCountry)
				mapCountry.Add(item.Id, item.Name);
			else if(item.Type == MapRegion)
				mapRegion.Add(item.Id, item.Name);
		}

		isMapInited = true;
	}

	RegionInfo FilterRegionInfo(RegionInfo info)
	{
		if(!isMapInited)
			InitRegionMap();

		if(mapCountry.ContainsKey(info.country_id)) 
		{
			info.country = mapCountry[info.country_id];
		}

		if(mapRegion.ContainsKey(info.region_id)) 
		{
			info.region = mapRegion[info.region_id];
		}

		return info;
	}

	/// <summary>
	/// Makes at most RegionTry (3) requests. A network error, a body that does not parse or a
	/// nonzero code counts as a failed try. After three failures the callbacks are dropped, so a
	/// later Acquire for this IP tries again.
	/// </summary>
	IEnumerator DownloadRegion(string ip)
	{
		string url = ApiPath + ip;

		int i = 0;
		while(i < RegionTry)
		{

        	WWW www = new WWW(url);
			yield return www;

			if(string.IsNullOrEmpty(www.error))
			{
				string json = www.text;
				RegionInfoResponse res = null;
				try
				{
					res = JsonUtility.FromJson<RegionInfoResponse>(json);
				}
				catch(Exception)
				{
					// A body that does not parse counts as a failed try.
				}
				if(res != null && res.code == 0)
				{
					RegionInfo info = res.data;
					info = FilterRegionInfo(info);

					// For example, country "A" and region "B" give "A B".
					string regionStr = info.country+" "+info.region;
					// Acquire starts a download only when the IP is neither cached nor pending, so
					// the IP is not yet in the cache here.
					regionCache.Add(ip, regionStr);

					var list = pendingCallbacks[ip];
					// Removing the entry before the callbacks run leaves nothing pending for an IP
					// that is now cached.
					pendingCallbacks.Remove(ip);

					for (int j = 0; j < list.Count; j++)
					{
						list[j].Invoke(regionStr);
					}
					break;
				}
			}

			i++;
		}

		// After a success the entry is already gone, so this line only matters when every try has
		// failed.
		pendingCallbacks.Remove(ip);
	}

	public void Acquire(string ip, Delegates.ObjectCallback<string> cb)
	{
		// There are three cases. A cached result is passed back at once; a request for an IP whose
		// download is running joins its queue; any other request starts a new queue and the one
		// download for that IP.
		if(regionCache.ContainsKey(ip))
		{
			cb.Invoke(regionCache[ip]);
		}
		else if(pendingCallbacks.ContainsKey(ip))
		{
			pendingCallbacks[ip].Add(cb);
		}
		else
		{
			var list = new List<Delegates.ObjectCallback<string>>();
			list.Add(cb);
			pendingCallbacks.Add(ip, list);

			StartCoroutine(DownloadRegion(ip));
		}
	}

}
