/*
 * Start begins the texture load and wires the button; Update spins Actor and polls the cache until
 * the image is applied.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Runtime.Serialization.Formatters.Binary;

public class TestRootGame : MonoBehaviour
{
    /// <summary>
    /// Stays true until the image is applied.
    /// </summary>
    bool chk = true;
    void Start()
    {
        _MyCache.Instance.registTextureFromResourceBytesAsync("cafe_bg002_01.jpg");
        Utility.setChildComponentButtonListener(null, "Button", () =>
        {
            Utility.LOG("ボタン押した");
            PotalScript.Instance.changeScene("Test");
        });
    }

    private void Update()
    {
        // Turns one degree per frame, so the speed follows the frame rate.
        GameObject.Find("Actor").transform.Rotate(0, 0, 1);
        if (chk && _MyCache.Instance.checkFinishAllRoutine())
        {
            if(_MyCache.Instance.setChildImageRange(
                null,
                "Actor",
                "test",
                true,
                1334.0f,
                750.0f))
            {
                // A false return leaves chk set, so the next frame retries.
                chk = false;

            }
        }
    }
}
