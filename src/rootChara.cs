/*
 * Drives the character screen for the actor picked on the list. Awake loads that actor's
 * background, full name and restart prompt text, and Start picks the Button3 sprite by whether
 * this actor is the one currently in progress. Button3 opens one of two confirm dialogs through
 * their Animators. gotoYARINAOSU resets the actor's progress to chapter 1, while gotoKOISURU keeps
 * it unless the chapter is zero or less. Both then move to top with the checkStart parameter.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Spine.Unity;
using Spine.Unity.Modules;

public class rootChara : MonoBehaviour
{
    private bool _sameFlg = false;

    public GameObject _canvasConforomYARINAOSU = null;
    public GameObject _canvasConforomYARINAOSU_Text = null;
    public GameObject _canvasConforomHAJIMEKARA = null;
    public GameObject _canvasConforomHAJIMEKARA_Text = null;

    private string _currentActorFullName = string.Empty;
    private string _actorName;

    public Sprite _koisuru = null;
    public Sprite _yarinaosu = null;

    public GameObject background = null;
    public GameObject _homeButton = null;

    public GameObject _button1 = null;
    public GameObject _button2 = null;



    /// <summary>
    /// Each dialog needs an Animator with an open bool; true opens it and false closes it.
    /// </summary>
    private void UI(GameObject obj, bool flg)
    {
        obj.GetComponent<Animator>().SetBool("open", flg);
    }



    private void Awake()
    {
        //初回起動なら、ボタンを消しておく
        if (_Global.Instance._firstPlay)
        {
            _homeButton.SetActive(false);
            _button1.SetActive(false);
            _button2.SetActive(false);
        }

        _actorName = _Global.Instance._tempActorName;

        //	キャラリストに対応する行を取得
        string[] row = Utility.LOAD_LINE_WITH_KEY(__localizeCommon.FILENAME_xlsx_TOPLEVEL, 0, _actorName);

        //	背景画像のpath
        string backgroundFileName = Utility.LIST_ITEM(row, 3);


        //	配置アセットロード
        _MyCache.Instance.registTextureFromResourceBytesAsync(backgroundFileName);
        // The texture is requested asynchronously and then set straight away: the cache finishes
        // the pending load when the image is set.
        _MyCache.Instance.setImage(background, backgroundFileName);


        //	アクター名
        string[] actor = Utility.LOAD_LINE_WITH_KEY(__localizeCommon.FILENAME_xlsx_chara, 0, _actorName);
        string currentActorFullName = Utility.LIST_ITEM(actor, 1);
        _currentActorFullName = currentActorFullName;

        //	誇張文字列
        string kochouMSG_base = Utility.LOAD(__localizeCommon.FILENAME_xlsx_CHARA_RE);
        // Only the first comma-separated field is used, with each [R] turned into a line break
        // before KINSOKU.chk lays it out for the text object.
        string kochouMSG_base2 = kochouMSG_base.Split(',')[0].Replace("[R]", "\n");
        string kochouMSG_base3 = KINSOKU.chk(kochouMSG_base2, _canvasConforomYARINAOSU_Text);
        Utility.setComponentText(_canvasConforomYARINAOSU_Text, kochouMSG_base3);
    }



    private void Start()
    {
        // True when the actor being viewed is the one whose story is already underway.
        _sameFlg = _actorName.Equals(_Global.Instance.CURRENT_ACTOR_NAME);

        Utility.setChildComponentImage(null, "Button3", _sameFlg ? _yarinaosu : _koisuru);
    }

    public void clickButton3()
    {
        CommonSoundPlayer.Instance.playSE("button", string.Empty);

        if (_sameFlg)
        {
            UI(_canvasConforomYARINAOSU, true);
        }
        else
        {
            UI(_canvasConforomHAJIMEKARA, true);

            string kochouMSG_base = localizeText.KOI_START;
            // The [N] marker in KOI_START is replaced by the actor's full name read in Awake.
            string kochouMSG_base2 = kochouMSG_base.Replace("[N]", _currentActorFullName);
            Utility.setComponentText(_canvasConforomHAJIMEKARA_Text, kochouMSG_base2);
        }
    }

    public void closeCanvasConfrom()
    {
        UI(_canvasConforomYARINAOSU, false);
        UI(_canvasConforomHAJIMEKARA, false);
    }

    public void gotoYARINAOSU()
    {
        //	キャラクター開始情報の初期化
        _Global GLI = _Global.Instance;
        string actorName = _actorName;

        //	アクターの進行情報を作る
        GLI.CURRENT_ACTOR_NAME = actorName;
        // Every progress value is cleared, including KOUKANDO and CLEAR1_LUCKY_STEP, and the
        // scenario starts at chapter 1, script 0.
        GLI.SET_CAPTER(actorName, 1);
        GLI.SET_CLEAR1_LUCKY_STEP(actorName, 0);
        GLI.SET_KOUKANDO(actorName, 0);
        GLI.SET_REACH_CAPTER(actorName, 0);
        GLI.SET_REACH_SCRIPT_NUMBER(actorName, 0);
        GLI.SET_SCRIPT_NUMBER(actorName, 0);
        //	アクターの進行情報を作る

        //	シナリオの進行情報を作る
        _SenarioPlayer.Instance.initSenarioNumber(actorName, 1, 0);
        //	シナリオの進行情報を作る

        PotalScript.Instance.changeScene("top", Color.black, "checkStart");
    }

    public void gotoKOISURU()
    {
        //	キャラクター開始情報の初期化
        _Global GLI = _Global.Instance;
        string actorName = _actorName;

        //	アクターの進行情報を作る
        GLI.CURRENT_ACTOR_NAME = actorName;

        // A chapter of zero or less means no story is underway, as after the ending screen zeroes
        // it. Otherwise the existing progress is kept, and KOUKANDO is never reset here. An empty
        // name skips the setup.
        if ((0 < actorName.Length) && GLI.GET_CAPTER(actorName) <= 0)
        {
            GLI.SET_CAPTER(actorName, 1);
            GLI.SET_SCRIPT_NUMBER(actorName, 0);
            GLI.SET_REACH_CAPTER(actorName, 0);
            GLI.SET_REACH_SCRIPT_NUMBER(actorName, 0);

        }
        //	アクターの進行情報を作る


        //	シナリオの進行情報を作る
        _SenarioPlayer.Instance.initSenarioNumber(actorName, GLI.GET_CAPTER(actorName), GLI.GET_SCRIPT_NUMBER(actorName));
        //	シナリオの進行情報を作る

        PotalScript.Instance.changeScene("top", Color.black, "checkStart");
    }

    public void gotoPorolgue()
    {
        PotalScript.Instance.changeScene("MainGameStep1", Color.black, "forceSenario=prologue,0,0");
    }
}
