/*
 * Runs the loading screen between scenes. setNextScene stores the target scene and splits its
 * parameter. Update waits for the fade to finish, then opens a banner ad, optionally restarts the
 * scenario, waits for the scenario and cache loads, and sends a log. The close button becomes
 * tappable after at least five seconds, and gotoNext moves on to the stored scene. Every frame,
 * Update also eases a panel and message in or out around the ad's size and advances a timed
 * progress bar.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class rootLoading : MonoBehaviour
{
    static private string _nextScene = "top";
    static private string _nextParam = string.Empty;
    static private string _loadingParam = string.Empty;
    private int _step;
    private float _timer;

    static public void setNextScene(string nextScene, Color fadeColor, string nextParam)
    {
        _nextScene = nextScene;
        // Only the first two pieces are used: a:loadSenario gives next parameter a and loading
        // parameter loadSenario, and a parameter without a colon is passed on whole.
        string[] split = nextParam.Split(':');

        if (split.Length <= 1)
        {
            _nextParam = nextParam;
            _loadingParam = string.Empty;
        }
        else
        {
            _nextParam = split[0];
            _loadingParam = split[1];
        }
    }

    private float _S = 0f;
    public GameObject _panel = null;
    public GameObject _loadingMessage = null;
    public GameObject _LoadingGauge = null;
    public GameObject _closeButton = null;

    void Start()
    {
        _timer = 0f;

        Button closeButton = _closeButton.GetComponent<Button>();
        closeButton.interactable = false;
    }


    private float _AdWidth = 0f;
    private float _AdHeight = 0f;

    private void Update()
    {
        float maximum = 5.0f;

        //	画面真っ暗になるまで待つ
        float alpha = PotalScript.Instance.getFadeAlpha();

        _timer += Time.deltaTime;

        // Steps are plain ifs checked in order, so several can advance in one frame; nothing
        // advances while the fade is still visible.
        if (alpha <= 0.0f)
        {
            if (_step == 0)
            {
                _step = 10;

                _AdSelectManager.Instance.openBanner(this.gameObject);


                if (_loadingParam.Equals("loadSenario"))
                {
                    _Global GLI = _Global.Instance;
                    _SenarioPlayer SI = _SenarioPlayer.Instance;
                    string actorName = GLI.CURRENT_ACTOR_NAME;

                    //	シナリオの進行状態の全てをリセットしちゃうよ
                    SI.initSenarioNumber(actorName, GLI.GET_CAPTER(actorName), GLI.GET_SCRIPT_NUMBER(actorName));

                    //	セレクト指定
                    SI.initForceSenarioNumber(_nextParam);

                    SenarioStepInfo steps = SI.getSenarioStepInfo();

                    // A script number of 0 with a happyEnd or normalEnd flag moves the actor on to
                    // chapter 10 for a happy ending or 11 for a normal one, starting at script 0.
                    if (0 == steps.scriptNumber)
                    {
                        string flg = SI.getSenarioFlg();
                        if (-1 != flg.IndexOf("happyEnd") ||
                            -1 != flg.IndexOf("normalEnd"))
                        {
                            //	キャラクターパート進める
                            bool isHappy = (localizeText.KOUKANDO_Threshold <= GLI.GET_KOUKANDO(actorName));
                            SI.initSenarioNumber(actorName, isHappy ? 10 : 11, 0);
                        }
                    }

                    //	スタート
                    _SenarioPlayer.Instance.senarioStart();
                }
            }



            if (_step == 10)
            {
                if (false == _SenarioPlayer.Instance.isLoading())
                {
                    _step = 20;
                }
            }

            if (_step == 20)
            {
                if (_MyCache.Instance.checkFinishAllRoutine()) //直前のCanvasの画像がロードできるまでまつ（真っ黒UIが見える事を防ぐ）
                    { _step = 30; }
            }

            if (_step == 30)
            {
                SendLog.Instance.Upload(30);
                _step = 40;
            }

            if (_step == 40)
            {
                Button closeButton = _closeButton.GetComponent<Button>();

                //	最低でもXX秒待つ。完全にロード終わってなくてもタップ出来るようにする
                if ((closeButton.interactable == false) && (maximum <= _timer))
                {
                    _loadingMessage.GetComponent<Animator>().SetBool("tapToNext", true);
                    closeButton.interactable = true;
                }
            }
        }

        // hidePanel is true while the ad size is unknown or a fade is running, and then the panel
        // fades out.
        bool hidePanel = false;
        float adWidth = _AdSelectManager.Instance.getCurrentWidth();
        float adHeight = _AdSelectManager.Instance.getCurrentHeight();

        //	背景画像を広告サイズからちょっと大きくしたサイズにすると共に
        hidePanel |= adWidth <= 0;
        hidePanel |= adHeight <= 0;
        //	アドエラー時もダメ

        //	フェード時にもダメ
        hidePanel |= 0.0f < alpha;

        // _S moves 20% of the way toward 1 or 0 each frame: from 0 it goes 0.2, 0.36, 0.488.
        _S += ((hidePanel ? 0: 1) - _S) * 0.2f;



        RectTransform rtPanel = _panel.GetComponent<RectTransform>();
        RectTransform rtMessage = _loadingMessage.GetComponent<RectTransform>();
        Image panelImage = _panel.GetComponent<Image>();

        Color panelColor = panelImage.color;
        panelColor.a = _S;
        panelImage.color = panelColor;

        //ローディングの表示は、ロードの開始時から立ち上がって欲しい
        rtMessage.localScale = new Vector3(_S, _S, _S);

        // Keeps the largest ad size seen so far, so the panel never shrinks back when the ad
        // reports zero.
        _AdWidth = _AdWidth < adWidth ? adWidth : _AdWidth;
        _AdHeight = _AdHeight < adHeight ? adHeight : _AdHeight;
        rtPanel.sizeDelta = new Vector3(_AdWidth + 150, _AdHeight + 150, 0);
        rtPanel.anchoredPosition = new Vector3(12, -12, 0);//	枠外の左上

        //	枠内にくる要素について
        float height = rtPanel.sizeDelta.y;
        float elementHeight = rtMessage.sizeDelta.y;

        //	初期位置
        float posY = (-height / 2.0f) + (elementHeight / 2.0f);

        //	表示位置調整
        posY += 15.0f;
        posY += 3.0f;

        rtMessage.anchoredPosition = new Vector3(0.0f, posY, 0.0f);

        //	ローディング文字列のデフォルトで立ち上がってしまう理由を絶つ
        _loadingMessage.GetComponent<Image>().SetNativeSize();




        //	ロード中プログレスバー
        float progress = _timer / maximum;
        progress = (progress < 0) ? 0 : progress;
        progress = (1 < progress) ? 1 : progress;
        Slider slider = _LoadingGauge.GetComponent<Slider>();
        slider.value = progress;
    }


    public void gotoNext()
    {
        _AdSelectManager.Instance.forceClose();
        PotalScript.Instance.changeScene(_nextScene, Color.black, _nextParam);
    }

}
