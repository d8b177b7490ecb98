/*
 * Uploads the purchase log held by _Global to a log server. Upload takes the log, clears it, and
 * starts a coroutine that compresses the text and posts it with the send time and a key hashed
 * from both. If the result lacks "[success]", the uncompressed log is written back so a later call
 * can retry. The component is created on first access to Instance and survives scene loads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;

public class SendLog : MonoBehaviour
{
    private const uint HASH1 = 3878913441;
    private const uint HASH2 = 34246181;

    /// <summary>
    /// 32-bit multiply-then-XOR hash over the UTF-8 bytes, with each product masked to 32 bits; an
    /// empty string returns HASH1.
    /// </summary>
    private uint hash(string data)
    {
        byte[] buf = System.Text.Encoding.UTF8.GetBytes(data);
        long rt = HASH1;
        foreach (byte c in buf)
        {
            rt = ((rt * HASH2) & 0xffffffff) ^ c;
            rt &= 0xffffffff;
        }
        return (uint)rt;
    }

    /// <summary>
    /// ログサーバーのURL（設定）。ホスト側で差し替えられる。
    /// </summary>
    public static string serverURL = "http://203.0.113.10:8123";

    private static SendLog _instance = null;
    public static SendLog Instance
    {
        get
        {
            if (null == _instance)
            {
                GameObject go = Utility.GameobjectFindOrNew("SendLog");
                _instance = Utility.ComponentFindOrNew<SendLog>(go);
                DontDestroyOnLoad(go);
            }
            return _instance;
        }
    }

    /// <summary>
    /// Invokes callback exactly once with a status string. Data shorter than 5 characters is not
    /// sent, and an exception while preparing the request skips sending and reports an error.
    /// </summary>
    IEnumerator _Upload(string data, int timeout, Action<string> callback)
    {
        Debug.Log("start-Upload  " + data.Length);

        UnityWebRequest www = null;

        string result = string.Empty;

        try
        {
            if (data.Length < 5)
            {
                result = "SendLog:no data";
            }
            else
            {
                string data_comp = _Global.Instance.ZIP_STRING(data);

                string url = serverURL;

                data = data_comp;

                // キーシード
                string keySendTime = DateTime.Now.ToString("yyyyMMddHHmmss");

                // サーバーへのHashの位置を決めるシード
                uint b = hash(keySendTime);

                int dataLength = data.Length;

                // The time-string hash modulo the compressed length gives an insert position from
                // 0 to length minus 1; a zero length throws, and the catch turns that into an
                // error result.
                int writeStrPos = (int)((long)b % dataLength);
                string writeStr = "HASH_SALT_PLACEHOLDER"; // HASH用の文字

                // The key is the hash of the compressed data with the fixed marker inserted at
                // that position; the time string sent alongside determines the position.
                string key2S = data.Insert(writeStrPos, writeStr);
                string key2 = hash(key2S).ToString();

                List<IMultipartFormSection> formData = new List<IMultipartFormSection>();
                formData.Add(new MultipartFormDataSection(
                    "time=" + keySendTime
                    + "&data=" + data_comp
                    + "&key=" + key2));

                //サーバーにフォームデータを送る
                www = UnityWebRequest.Post(url, formData);
                www.timeout = timeout;
            }
        }
        catch (Exception ex)
        {
            result = "SendLog:[error] exception " + ex.ToString();
        }

        // webのダウンロードが終わるまで待つ
        if (null != www)
        {
            // Only isNetworkError counts as failure, so an HTTP error status still yields
            // "[success]".
            yield return www.Send();

            if (www.isNetworkError)
            {
                result = "SendLog:[error] " + www.error;
            }
            else
            {
                result = "SendLog:[success]";
            }
        }

        Debug.Log("end-Upload");

        callback(result);
    }

    /// <summary>
    /// The log is cleared before the upload finishes and restored from the local copy on any
    /// non-success result.
    /// </summary>
    public void Upload(int timeout)
    {
        string data = _Global.Instance.GET_PURCHASE_LOG();

        _Global.Instance.CLEAR_PURCHASE_LOG();

        StartCoroutine(_Upload(data, timeout, (string r) =>
        {
            Debug.Log(r);
            if (r.Contains("[success]"))
            {
            }
            else
            {
                _Global.Instance.SET_PURCHASE_LOG(data);
            }
        }));
    }
}
