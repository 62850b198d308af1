/*
 * Persistent singleton that uploads a byte array as a multipart POST and reports the outcome
 * through a callback object it hands back at once. Upload starts a coroutine and returns the
 * callback, so the caller fills in onSuccess and onFailure after the call, and the coroutine reads
 * them only later. The coroutine builds the form from operation fields, a SHA1 of the data and the
 * file itself. It sends the given sign as the Authorization header and reads a JSON reply whose
 * code must be 0. Failures go to a lobby message box that carries onFailure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Experimental.Networking;

public class GameUploadManager : MonoBehaviour
{
    public UIWait m_Waiting;
    public static GameUploadManager Inst;
    /// <summary>
    /// The first instance becomes Inst and survives scene loads; any later copy destroys its own
    /// GameObject.
    /// </summary>
    void Awake()
    {
        if (Inst != null)
        {
            Destroy(gameObject);
        }
        else
        {
            Inst = this;
            DontDestroyOnLoad(gameObject);
        }
    }
    /// <summary>
    /// Returns before any network work starts; the request runs as a coroutine on this object, so
    /// destroying the object stops the upload.
    /// </summary>
    public GameMessages.HttpAsyncCallback Upload(string url, string sign, byte[] data)
    {
        GameMessages.HttpAsyncCallback cb = new GameMessages.HttpAsyncCallback();
        StartCoroutine(TencentUpload(url, sign, data, cb));
        return cb;
    }

    IEnumerator TencentUpload(string url, string sign, byte[] data, GameMessages.HttpAsyncCallback cb)
    {
        if (string.IsNullOrEmpty(sign))
        {
            // A frame first, so the caller has set cb.onFailure (Upload returns cb before it is read).
            yield return null;
            ShowError(string.Format(Localization.MsgBoxHttpError, Localization.ErrorNoSign), cb.onFailure);
        }
        else
        {
            // The wait indicator stays up for the whole request and is hidden before either
            // outcome is handled.
            UIWait.Show(m_Waiting);
            Dictionary<string, string> formData = new Dictionary<string, string>();
            formData.Add("op", "upload");
            formData.Add("insertOnly", "0");
            formData.Add("sha", MathUtility.SHA1Encode(data));
            // do upload
            string boundary = "---------------" + DateTime.Now.Ticks.ToString("x");
            // The same boundary string must also go into the Content-Type header below, or the
            // server can't split the parts.
            byte[] formBytes = SerializeMultipartForm(boundary, formData, data);
            UnityWebRequest request = new UnityWebRequest(url, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(formBytes));
            // With this off, the request doesn't wait for a 100 Continue reply before sending the
            // body.
            request.useHttpContinue = false;
            request.SetRequestHeader("Authorization", sign);
            request.SetRequestHeader("Content-Type", "multipart/form-data; boundary=" + boundary);
            yield return request.Send();
            UIWait.Hide();
            if (!string.IsNullOrEmpty(request.error))
            {
                ShowError(string.Format(Localization.MsgBoxHttpError, request.error), cb.onFailure);
                Debug.LogWarning(string.Format("TencentUpload:{0}", request.error));
            }
            else
            {
                string json = request.downloadHandler.text;
                Response json_result = ParseJson(json);
                // A reply that fails to parse gives null and a generic message. Success is silent
                // unless the caller set onSuccess.
                if (json_result == null || json_result.code != 0)
                {
                    string message = json_result == null ? Localization.ErrorUnknown : json_result.message;
                    Debug.LogWarning(string.Format("TencentUpload:{0}", message));
                    ShowError(string.Format(Localization.MsgBoxHttpError, message), cb.onFailure);
                }
                else if (cb.onSuccess != null)
                    cb.onSuccess();
            }
        }
    }

    /// <summary>
    /// With no current lobby, nothing is shown and onConfirm is dropped, so the failure callback is
    /// never reached.
    /// </summary>
    void ShowError(string error, Delegates.VoidCallback onConfirm)
    {
        if (UILobby.Current != null)
        {
            UILobby.Current.ShowMessageBoxOK(
                error,
                Localization.MsgBoxOK,
                Localization.MsgBoxTitle,
                onConfirm
            );
        }
    }

    /// <summary>
    /// Swallows any parse exception and returns null, so bad JSON is handled like a failed reply.
    /// </summary>
    Response ParseJson(string json)
    {
        try
        {
            Response res = JsonUtility.FromJson(json, typeof(Response)) as Response;
            return res;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Lays out the body in order: first the text fields, each opened by CRLF, two dashes and the
    /// boundary; then one file part named fileContent with octet-stream type; then the closing
    /// boundary with trailing dashes. Field text is UTF-8 and the boundaries are ASCII.
    /// </summary>
    static byte[] SerializeMultipartForm(string boundary, Dictionary<string, string> formData, byte[] content)
    {
        MemoryStream stream = new MemoryStream();
        byte[] beginBoundary = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
        byte[] endBoundary = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
        // build head form data
        StringBuilder sb = new StringBuilder();
        foreach (string key in formData.Keys)
        {
            sb.Append("\r\n--" + boundary + "\r\n");
            sb.Append("Content-Disposition: form-data; name=\"" + key + "\"\r\n\r\n");
            sb.Append(formData[key].ToString());
        }
        byte[] headData = Encoding.GetEncoding("utf-8").GetBytes(sb.ToString());
        stream.Write(headData, 0, headData.Length);
        // boundary
        stream.Write(beginBoundary, 0, beginBoundary.Length);
        // image header
        string fileName = "fileContent.dat";
        string imageHeader = string.Format("Content-Disposition: form-data; name=\"fileContent\"; filename=\"{0}\"\r\nContent-Type: application/octet-stream\r\n\r\n", fileName);
        byte[] imageHeaderBytes = Encoding.UTF8.GetBytes(imageHeader);
        stream.Write(imageHeaderBytes, 0, imageHeaderBytes.Length);
        // image data
        stream.Write(content, 0, content.Length);
        // ending boundary
        stream.Write(endBoundary, 0, endBoundary.Length);
        // convert stream to byte[]
        stream.Position = 0;
        // The stream was rewound just before this, so the whole written body is copied into the
        // returned array.
        byte[] buffer = new byte[stream.Length];
        stream.Read(buffer, 0, buffer.Length);
        stream.Close();
        return buffer;
    }

    [Serializable]
    class Response
    {
        /// <summary>
        /// Starts at -1, so a reply without a code is treated as a failure.
        /// </summary>
        public int code = -1;
        public string message;
    }
}
