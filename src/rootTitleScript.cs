/*
 * Title screen. Start prepares shared singletons and sizes the message image, and normalStart
 * sends the player to name entry on first play or to the top scene otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class rootTitleScript : MonoBehaviour {
    public string firstScene = "nameInput";
    public string commonScene = "top";

    void Update()
    {
    }
    /////////////////////////////////////////////////////////////////////////////
    //	ユーザー操作
    //////////////////////////////////////////////////////////////////////////////
    void Start () {
        // The instance is read and discarded, only for the getter's side effect.
        _ = CommonSoundPlayer.Instance;
        Utility.LOG("start:" + _AdSelectManager.Instance.ToString());
        // Throws if no active object named "Message" exists or if it has no Image.
        Graphic gp = GameObject.Find("Message").GetComponent<Image>();
        gp.SetNativeSize();
    }
    /////////////////////////////////////////////////////////////////////////////
    //	遷移（通常）
    //////////////////////////////////////////////////////////////////////////////
    public void normalStart() {
        //----------------
        // 効果音
        //----------------
        CommonSoundPlayer.Instance.playSE("button",string.Empty);
        //----------------
        // 遷移
        //----------------
        _Global gp = _Global.Instance;
        // Scene names come from the inspector fields above, which default to "nameInput" and
        // "top".
        bool isFirstPlay = gp._firstPlay;
        if(isFirstPlay)
        {
            // 初回のニックネーム登録
            PotalScript.Instance.changeScene(firstScene);
        }
        else
        {
            // 通常遷移
            PotalScript.Instance.changeScene(commonScene, Color.black, "NO_AD", false);
        }
    }
}
