/*
 * Sends HTTP requests with UnityWebRequest and reports the outcome through callbacks, either of
 * which may be null. send makes a GET or a JSON POST, and sendFormPost uploads a file as a
 * multipart form. Both hand the request to start, which runs sendRoutine as a coroutine.
 * sendRoutine waits for the reply, calls onError or onSuccess, and then disposes the request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// 和主機溝通用的 HTTP request (ConnManager 使用)
/// </summary>
public static class MyHttpRequest
{
    /// <summary>
    /// 送出 request: postData 為 null 時用 GET, 否則 POST 該 json 字串
    /// onSuccess 收到回應的內容, onError 收到錯誤訊息
    /// </summary>
    public static void send(string url, string postData, Action<string> onSuccess, Action<string> onError)
    {
        UnityWebRequest req;
        // Only null selects GET; an empty string still goes out as a POST with an empty body.
        if (postData == null) {
            req = UnityWebRequest.Get(url);
        } else {
            req = new UnityWebRequest(url, "POST");
            req.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData));
            // The (url, method) constructor leaves the request without a download handler, so
            // without this line sendRoutine could not read downloadHandler.text.
            req.downloadHandler = new DownloadHandlerBuffer();
            req.SetRequestHeader("Content-Type", "application/json");
        }
        start(req, onSuccess, onError);
    }

    /// <summary>
    /// 以 multipart form 上傳檔案 (欄位 "file") 及 paramDic 的欄位
    /// </summary>
    public static void sendFormPost(string url, string filePath, Dictionary<string, string> paramDic, Action<string> onSuccess, Action<string> onError)
    {
        WWWForm form = new WWWForm();
        if (paramDic != null) {
            foreach (KeyValuePair<string, string> pair in paramDic) {
                form.AddField(pair.Key, pair.Value);
            }
        }
        // A missing file discards the form built so far: onError gets the path at once, before any
        // frame passes, and nothing is sent.
        if (!File.Exists(filePath)) {
            if (onError != null) {
                onError("cannot find the file: " + filePath);
            }
            return;
        }
        form.AddBinaryData("file", File.ReadAllBytes(filePath), Path.GetFileName(filePath), "image/png");
        start(UnityWebRequest.Post(url, form), onSuccess, onError);
    }

    // the request runs on GameManager, which stays across scenes
    private static void start(UnityWebRequest req, Action<string> onSuccess, Action<string> onError)
    {
        Singleton<GameManager>.Instance.StartCoroutine(sendRoutine(req, onSuccess, onError));
    }

    private static IEnumerator sendRoutine(UnityWebRequest req, Action<string> onSuccess, Action<string> onError)
    {
        yield return req.SendWebRequest();

        // Any result but Success, including an HTTP error status, goes to onError with only the
        // error text; the response body is not passed on.
        if (req.result != UnityWebRequest.Result.Success) {
            string error = req.error;
            MyUtils.logWarning("http request failed! url: " + req.url + ", error: " + error);
            if (onError != null) {
                onError(error);
            }
        } else if (onSuccess != null) {
            onSuccess(req.downloadHandler.text);
        }
        req.Dispose();
    }
}
