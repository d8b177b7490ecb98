/*
 * Waits two seconds after the scene starts, then asks PotalScript to load the title scene once.
 */
using UnityEngine;

public class rootStart : MonoBehaviour {
    public float _timer = 0.0f;
    public bool _flg = false;

    void Start () {
        _timer = 0.0f;
    }

    /////////////////////////////////////////////////////////////////////////////
    //	ユーザー操作
    //////////////////////////////////////////////////////////////////////////////
    void Update () {
        //-------------------------------
        //	処理
        //-------------------------------
        if (_flg)
        {
            return;
        }
        _timer += Time.deltaTime;
        if (2.0f <= _timer)
        {
            PotalScript.Instance.changeScene("title");
            // Setting _flg stops Update for good, so the change is requested only once.
            _flg = true;
        }
    }
}
