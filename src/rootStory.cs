/*
 * Shows a chapter intro. It loads the actor's scene images into the cache, sets the background,
 * chapter title sprite and subtitle, then starts the canvas animation. Update waits for
 * storyCanvasScript to report the animation finished, then moves on to MainGame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class rootStory : MonoBehaviour
{
    public GameObject _coreCanvas;
    public storyCanvasScript _coreCanvasScript;
    public Sprite[] _capterList;

    public GameObject _background;
    public GameObject _title;
    public GameObject _subTitleText;

    IEnumerator init(string actorName, string sceneText,int animationType)
    {
        //-------------------------------
        // 変数宣言
        //-------------------------------
        _SenarioPlayer SI = _SenarioPlayer.Instance;
        _MyCache MI = _MyCache.Instance;

        viewImageListUnit U = viewImageList.Instance.getSceneImage(actorName, sceneText);
        if (null == U)
        {
            // With no image set for this actor and scene, the coroutine stops before the title,
            // subtitle and animation are set.
            yield break;
        }
        MI.registTextureFromResourceBytesAsync(U.backImage);
        MI.registTextureFromResourceBytesAsync(U.frontImage);
        // Both loads are started first; then the coroutine polls the cache each frame until all
        // its routines are done.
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

        //----------------
        // シナリオ
        //----------------
        SenarioStepInfo SSI = SI.getSenarioStepInfo();
        int CN = SSI.capterNumber;
        // Chapter numbers of 10 and above share sprite 10, so _capterList needs at least 11
        // entries; chapter 12 uses index 10.
        CN = (10 <= CN) ? 10 : CN;
        Utility.setComponentImage(_title, _capterList[CN]);
        string sSubTitle = SI.getSubtitle();
        // An empty subtitle shows nothing; otherwise it fills the placeholder in the localized
        // template.
        sSubTitle = (sSubTitle.Length <= 0) ? string.Empty : localizeText.SUBTITLE.Replace("[サブタイトル]", sSubTitle);
        Utility.setComponentText(_subTitleText, sSubTitle);
        _coreCanvas.GetComponent<Animator>().SetInteger("Start", animationType);
    }

    void Start()
    {
        int iAnimationType = 1;
        string sSceneText = localizeText.VIEWIMAGELIST_SCENE_START;

        _SenarioPlayer SI = _SenarioPlayer.Instance;
        SenarioStepInfo SSI = SI.getSenarioStepInfo();
        string sActorName = SSI.actorName;
        string sSenarioFlg = SI.getSenarioFlg();
        if (-1 != sSenarioFlg.IndexOf("prologue"))
        {
            // プロローグシナリオ
            sActorName = localizeText.VIEWIMAGELIST_NO_SELECT;
            sSceneText = localizeText.VIEWIMAGELIST_PROLOGUE_START;
        }
        // Ending flags are checked after the prologue flag, so they decide the scene text, while
        // the actor stays as set above.
        if (-1 != sSenarioFlg.IndexOf("happyEnd") || -1 != sSenarioFlg.IndexOf("normalEnd"))
        {
            sSceneText = localizeText.VIEWIMAGELIST_LAST_SCENE;
        }
        StartCoroutine(init(sActorName, sSceneText, iAnimationType));
    }


    /////////////////////////////////////////////////////////////////////////////
    //	ユーザー操作
    //////////////////////////////////////////////////////////////////////////////
    void Update()
    {
        if (_coreCanvasScript.isFinishAnim())
        {
            // Resetting to -1 makes isFinishAnim false again, so the scene change is requested
            // once.
            _coreCanvasScript.resetEndStep();
            PotalScript.Instance.changeScene("MainGame");
        }
    }
}
