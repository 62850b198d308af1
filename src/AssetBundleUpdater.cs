/*
 * On Start, a coroutine reads the local bundle list and fetches an XML version file, then handles
 * the entry whose name matches the app's bundle identifier. It flags a local build that is newer
 * than the server's and lets AndroidUpdater end the flow. It then fetches the server's JSON list,
 * downloads bundles whose hash differs into persistent storage, and loads every listed bundle
 * through Unity's cache. _localDescList, _downloadError, _confirmed and _download_ratio carry
 * state between these steps, and progress is one 0–1 value split between downloading and loading.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using System.Security;
using Mono.Xml;

[Serializable]
public class AssetBundleDesc
{
    public string name;
    public int size;
    public string hash;
}

[Serializable]
public class AssetBundleDescList
{
    public AssetBundleDesc[] bundles;

    /// <summary>
    /// Linear search by name; a name missing from the list returns null, which CompareList treats
    /// as a changed bundle.
    /// </summary>
    public string GetHash(string name)
    {
        foreach(AssetBundleDesc desc in bundles)
        {
            if(desc.name == name)
            {
                return desc.hash;
            }
        }
        return null;
    }
}
    
public class AssetBundleUpdater : MonoBehaviour
{
    public string m_VersionURL;
    /// <summary>
    /// 5 × 1024 × 1024 = 5,242,880 bytes. A change set larger than this asks for confirmation, and
    /// zero or less turns the prompt off.
    /// </summary>
    public int m_DownloadConfirmSize = 1024 * 1024 * 5;
    /// <summary>
    /// When true, the prompt is shown on any connection; otherwise it is shown only on carrier
    /// data.
    /// </summary>
    public bool m_DownloadConfirmInWifi;
    public Delegates.FloatCallback OnProgress;
    public Delegates.VoidCallback OnComplete;
    public Delegates.IntCallback OnDownloadConfirm;
    public Delegates.ObjectCallback2<int, int> OnDownloadProgress;
    public Delegates.ObjectCallback<string> OnError;
    bool _isLatest;
    public bool isLatest
    {
        get { return _isLatest; }
    }
    /// <summary>
    /// A build not ahead of the published version is a formal (release) build; it is isLatest.
    /// </summary>
    public bool m_IsFormalVersion
    {
        get { return _isLatest; }
    }
    /// <summary>
    /// Set by ConfirmDownload, or at once by InvokeDownloadConfirm when no listener is attached;
    /// the wait loop in CheckAssetBundles polls it every frame.
    /// </summary>
    bool _confirmed;
    string _downloadError;
    /// <summary>
    /// Share of the progress bar given to downloading: 0.9 when any bundle must be fetched, else 0,
    /// so loading fills the rest.
    /// </summary>
    float _download_ratio;
    /// <summary>
    /// Starts as the installed list and is replaced by the server list once downloads succeed; it
    /// is null when the local list can't be read or parsed.
    /// </summary>
    AssetBundleDescList _localDescList;

    void Start()
    {
        InvokeProgress(0.0f);
        // Stays true unless the installed build turns out newer than the server's version.
        _isLatest = true;
        StartCoroutine(CheckVersionAndUpdate());
    }

    /// <summary>
    /// Check the version and update the AssetBundles if needed.
    /// </summary>
	IEnumerator CheckVersionAndUpdate()
    {
        #region check AssetBundle
        // load the latest list of the current app
        string path = GetLocalWWWPath("/AssetBundles/bundles");
        // Uses the persistent copy if an earlier update saved one, otherwise the list shipped in
        // streaming assets.
        WWW www = new WWW(path);
        yield return www;
        _localDescList = ParseAssetBundleDescList(www);
        #endregion

        #region read the version info from Server.
        www = new WWW(m_VersionURL);
        yield return www;
        // parse the versions and compare them with the current app.
        if (string.IsNullOrEmpty(www.error))
        {
            SecurityParser xmlParser = new SecurityParser();
            xmlParser.LoadXml(www.text);
            var xmlRoot = xmlParser.ToXml();
            // Only the first child whose name attribute equals the bundle identifier is handled;
            // if none matches, the installed bundles are loaded without any download.
            foreach (SecurityElement item in xmlRoot.Children)
            {
                string packageName = item.Attribute("name");
                if (packageName == Application.bundleIdentifier)
                {
                    string versionServer = GetXMLChildValue(item, "version");

                    if (IsLocalVersionNewerThan(versionServer))
                    {
                        _isLatest = false;
                    }

                    #region Auto Update
                    // GetXMLChildValue returns an empty string for a missing tag, and int.Parse
                    // throws on it, which ends the coroutine.
                    int bundleVersionCode = int.Parse(GetXMLChildValue(item, "bundleVersionCode"));
                    string updateURL = GetXMLChildValue(item, "updateURL");
                    // A true result ends the coroutine here, so no bundles are loaded and
                    // OnComplete is not raised.
                    if (AndroidUpdater.Check(bundleVersionCode, updateURL))//auto update
                    {
                        yield break;
                    }
                    #endregion

                    #region checck asset bundle
                    string assetBundlesURL = GetXMLChildValue(item, "assetBundlesURL");
                    yield return CheckAssetBundles(assetBundlesURL);
                    // After a failed download, OnError fires and loading is skipped for this run.
                    if (_downloadError != null)
                    {
                        InvokeError(_downloadError);
                        yield break;
                    }
                    #endregion

                    break;
                }
            }
            // Reached after the matching entry is handled or when none matched; the server-error
            // branch below raises only OnError, never OnComplete.
            yield return LoadBundles();
        }
        else
        {
            InvokeError(www.error);
        }
        #endregion
    }

    IEnumerator CheckAssetBundles(string serverBundlesURL)
    {
        // check the latest bundle hash from server
        WWW www = new WWW(serverBundlesURL);
        yield return www;
        AssetBundleDescList serverDescList = ParseAssetBundleDescList(www);
        // A failed or unparsable server list leaves _localDescList and _downloadError as they are,
        // so the installed bundles are loaded.
        if(serverDescList != null)
        {
            string serverDir;
            string localFilePath;
            // For "a/b/bundles", serverDir is "a/b" and localFilePath is "bundles", the name under
            // which the list is saved.
            SplitURL(serverBundlesURL, out serverDir, out localFilePath);
            AssetBundleDescList diffList = CompareList(_localDescList, serverDescList);
            int downloadTotalSize = GetTotalBundleSize(diffList);
            if (m_DownloadConfirmSize > 0 && downloadTotalSize > m_DownloadConfirmSize&&
                (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork || m_DownloadConfirmInWifi))
            {
                InvokeDownloadConfirm(downloadTotalSize);
                // Suspends the update frame by frame until ConfirmDownload is called, with no
                // timeout.
                while (!_confirmed)
                {
                    yield return new WaitForEndOfFrame();
                }
            }
            yield return DownloadBundles(serverDir, diffList);
            if (_downloadError != null)
            {
                yield break;
            }
            // With no differences the stored list file is left untouched.
            if (diffList.bundles.Length > 0)
            {
                SaveToPersistent(localFilePath, www.bytes);
            }
            // Loading now follows the server list; names downloaded above resolve to their
            // persistent copies, others to streaming assets.
            _localDescList = serverDescList;
        }
    }

    IEnumerator DownloadBundles(string serverDir, AssetBundleDescList diffList)
    {
        _download_ratio = diffList.bundles.Length > 0 ? 0.9f : 0.0f;
        int totalSize = GetTotalBundleSize(diffList);
        // download the bundles that different from local.
        int loadSize = 0;
        foreach (AssetBundleDesc item in diffList.bundles)
        {
            string bundleURL = serverDir + "/" + item.name;
            WWW www = new WWW(bundleURL);
            while (!www.isDone)
            {
                // Example: with totalSize 1000 and 400 already done, a 200-byte bundle at progress
                // 0.5 gives size 500, p 0.5 and overall progress 0.9 × 0.5 = 0.45.
                int size = loadSize + (int)(www.progress * item.size);
                float p = (float)size / (float)totalSize;
                InvokeProgress(_download_ratio * p);
                InvokeDownloadProgress(size, totalSize);
                yield return new WaitForEndOfFrame();
            }
            // A failed download saves neither the bundle nor the new list, so the next try
            // downloads it again.
            if (!string.IsNullOrEmpty(www.error))
            {
                _downloadError = www.error;
                yield break;
            }
            // Progress counts the sizes the list declares, not the bytes actually received.
            loadSize += item.size;

            InvokeDownloadProgress(loadSize, totalSize);
            // Each bundle is written as soon as it arrives, before the next request starts.
            SaveToPersistent(item.name, www.bytes);
        }
    }
    public void ConfirmDownload()
    {
        _confirmed = true;
    }

    AssetBundleDescList CompareList(AssetBundleDescList local, AssetBundleDescList remote)
    {
        if(local == null)// can't find local list.
        {
            return remote;
        }
        else
        {
            AssetBundleDescList diffList = new AssetBundleDescList();
            List<AssetBundleDesc> list = new List<AssetBundleDesc>();
            // Example: local {a:h1, b:h2} and remote {a:h1, b:h3, c:h4} give {b, c}; bundles that
            // appear only in the local list are left out.
            foreach(AssetBundleDesc desc in remote.bundles)
            {
                if(local.GetHash(desc.name) != desc.hash)
                {
                    list.Add(desc);
                }
            }
            diffList.bundles = list.ToArray();
            return diffList;
        }
    }

    IEnumerator LoadBundles()
    {
        if(_localDescList != null)
        {
            int totalSize = GetTotalBundleSize(_localDescList);
            int loadSize = 0;
            foreach (AssetBundleDesc desc in _localDescList.bundles)
            {
                string localPath = GetLocalWWWPath("/AssetBundles/" + desc.name);
                // Unity caches by URL and hash, so an unchanged hash reuses the cached bundle
                // instead of reading the file again.
                WWW www = WWW.LoadFromCacheOrDownload(localPath, Hash128.Parse(desc.hash));
                while (!www.isDone)
                {
                    int size = loadSize + (int)(www.progress * desc.size);
                    float p = (float)size / (float)totalSize;
                    // Loading fills the rest of the bar: with _download_ratio 0.9 and p 0.5 this
                    // reports 0.95; with nothing downloaded it reports p directly.
                    InvokeProgress(_download_ratio + (1.0f - _download_ratio) * p);
                    yield return new WaitForEndOfFrame();
                }
                loadSize += desc.size;
                AssetBundle bundle = www.assetBundle;
                if (bundle != null)
                {
                    // Only these two names go to an initializer; other bundles are loaded and
                    // logged.
                    if(desc.name == "resources")
                    {
                        DynamicResources.Initialize(bundle);
                    }
                    else if(desc.name == "tables")
                    {
                        DynamicTextAsset.Initialize(bundle);
                    }
                    Debug.Log("Load AssetBundle:" + localPath);
                }
            }
        }
        // Runs even when no local list exists, so OnProgress(1) and OnComplete still fire.
        InvokeComplete();
    }

    AssetBundleDescList ParseAssetBundleDescList(WWW www)
    {
        // Returns null on a request error or a JSON parse exception; only the exception is logged
        // here.
        if (string.IsNullOrEmpty(www.error))
        {
            try
            {
                return JsonUtility.FromJson<AssetBundleDescList>(www.text);
            }
            catch (Exception e)
            {
                Debug.LogWarning(www.url + ":" + e.Message);
            }
        }
        return null;
    }

    string GetXMLChildValue(SecurityElement self, string label)
    {
        SecurityElement bundleVersionCodeElem = self.SearchForChildByTag(label);
        return bundleVersionCodeElem != null ? bundleVersionCodeElem.Text : string.Empty;
    }

    int GetTotalBundleSize(AssetBundleDescList list)
    {
        int totalsize = 0;
        foreach(AssetBundleDesc desc in list.bundles)
        {
            totalsize += desc.size;
        }
        return totalsize;
    }

    void SaveToPersistent(string fileName, byte[] bytes)
    {
        string directory = Application.persistentDataPath + "/" + "AssetBundles";
        string path = directory + "/" + fileName;
        // The trailing separator stops a sibling directory such as "AssetBundlesX" from passing
        // the prefix test.
        string fullDirectory = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        // A name that resolves outside the AssetBundles directory, such as "../x", is logged and
        // not written.
        if (!Path.GetFullPath(path).StartsWith(fullDirectory, StringComparison.Ordinal))
        {
            Debug.LogWarning("SaveToPersistent: invalid file name " + fileName);
            return;
        }
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        File.WriteAllBytes(path, bytes);
        Debug.Log("SaveToPersistent:" + path);
    }

    void InvokeProgress(float ratio)
    {
        if(OnProgress != null)
        {
            OnProgress(ratio);
        }
    }

    void InvokeError(string msg)
    {
        if(OnError != null)
        {
            OnError(msg);
        }
        Debug.LogWarning(msg);
    }

    void InvokeComplete()
    {
        InvokeProgress(1.0f);
        if (OnComplete != null)
        {
            OnComplete();
        }
    }

    void InvokeDownloadProgress(int current,int size)
    {
        if(OnDownloadProgress != null)
        {
            OnDownloadProgress(current, size);
        }
    }

    void InvokeDownloadConfirm(int size)
    {
        // With no listener the download is confirmed at once, so the wait loop never blocks.
        if(OnDownloadConfirm != null)
        {
            OnDownloadConfirm(size);
        }
        else
        {
            _confirmed = true;
        }
    }

    bool IsLocalVersionNewerThan(string version)
    {
        // System.Version needs two to four numeric parts, so an empty or malformed string throws.
        // App "1.3.0" against server "1.2.5" returns true; "1.2" ranks below "1.2.0" because a
        // missing part counts as -1.
        Version v1 = new Version(version);
        Version v2 = new Version(Application.version);
        return v2.CompareTo(v1) > 0;
    }

    void SplitURL(string url, out string root, out string filePath)
    {
        // The url must contain '/'; the text before the last '/' becomes root and the text after
        // it becomes the file name.
        int index = url.LastIndexOf('/');
        root = url.Substring(0, index);
        filePath = url.Substring(index + 1);
    }

    string GetLocalWWWPath(string relativePath)
    {
        if(File.Exists(Application.persistentDataPath + relativePath))
        {
            return "file:///" + Application.persistentDataPath + relativePath;
        }
        else
        {
            // On Android, streamingAssetsPath is already a URL inside the package, so no file
            // scheme is added.
            if (Application.platform == RuntimePlatform.Android)
            {
                return  Application.streamingAssetsPath + relativePath;
            }
            else
            {
                return "file:///" + Application.streamingAssetsPath + relativePath;
            }
        }
    }
}
