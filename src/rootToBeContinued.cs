/*
 * Shows the actor's end-scene background, then after two seconds returns to the top scene through
 * the loading path. The prologue uses the no-select actor instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class rootToBeContinued : MonoBehaviour {
    float timer = 0.0f;
    bool end = false;

    public GameObject _background;

    IEnumerator init(string actorName)
    {
        //-------------------------------
        // 変数宣言
        //-------------------------------
        _MyCache MI = _MyCache.Instance;

        viewImageListUnit U = viewImageList.Instance.getSceneImage(actorName, localizeText.VIEWIMAGELIST_SCENE_END);
        if (null == U)
        {
            // With no image set for this actor, the background stays as the scene left it.
            yield break;
        }
        MI.registTextureFromResourceBytesAsync(U.backImage);
        MI.registTextureFromResourceBytesAsync(U.frontImage);
        // Both images load into the cache before the background is set.
        while (!MI.checkFinishAllRoutine())
        {
            yield return null;
        }
        // An empty back image name hides the background.
        if (0 < U.backImage.Length)
        {
            _background.SetActive(true);
            MI.setImage(_background, U.backImage);
        }
        else
        {
            _background.SetActive(false);
        }
    }

    private void Start()
    {
        _SenarioPlayer SI = _SenarioPlayer.Instance;
        SenarioStepInfo SSI = SI.getSenarioStepInfo();
        string sSenarioFlg = SI.getSenarioFlg();
        string sActorName = SSI.actorName;
        if (-1 != sSenarioFlg.IndexOf("prologue"))
        {
            // プロローグシナリオ
            sActorName = localizeText.VIEWIMAGELIST_NO_SELECT;
        }
        StartCoroutine(init(sActorName));
    }

    void Update () {
        //-------------------------------
        // 描画
        //-------------------------------
        if (!end)
        {
            // The timer runs from the first frame, apart from the image loading, so loading may
            // still be running when it expires.
            timer += Time.deltaTime;
            if (2.0f <= timer)
            {
                // end is set first so the change is requested only once.
                end = true;
                PotalScript.Instance.setViaLoading(true);
                PotalScript.Instance.changeScene("top");
            }
        }
    }
}
