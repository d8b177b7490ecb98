/*
 * Runs a settings screen with switchable pages, three scrolling text panels, sound toggle buttons,
 * mail sending and name entry. Awake fills the text panels and Start opens page 2. Each openPage
 * call restarts a short window in which Update resizes the text cells and resets the name input.
 * The mail callback only records the result and sets a flag. Update then waits two seconds before
 * hiding the black panel and showing the result popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class rootSetting : MonoBehaviour
{
    public GameObject[] _page = null;
    public GameObject _textFAQ;
    public GameObject _textKIYAKU;
    public GameObject _textASOBIKATA;
    public GameObject _scrollViewFAQ;
    public GameObject _scrollViewKIYAKU;
    public GameObject _scrollViewASOBIKATA;
    public GameObject _bgmOnButton, _bgmOffButton;
    public GameObject _blackPanel, _mailPopup;
    public Text _mailPopupText;

    /// <summary>
    /// Set to 7 by the mail callback; Update polls for that value and resets it to 0 once the
    /// result is handled.
    /// </summary>
    int _checkSwResult;
    SWorker.SocialWorkerResult _SwResult;
    /// <summary>
    /// Seconds since the mail callback fired; Update compares it against 2.
    /// </summary>
    float _SwTimer;

    public Sprite _bgmON_yes;
    public Sprite _bgmON_no;
    public Sprite _bgmOFF_yes;
    public Sprite _bgmOFF_no;

    /// <summary>
    /// Counter for the relayout window: openPage sets it to 0.8, so Update keeps working for about
    /// 0.2 seconds until it passes 1.
    /// </summary>
    float _chkTimer;

    void calc(GameObject textbox, GameObject scrollView)
    {
        // Sizes the text's grid cell to 1000 wide and as tall as the text's preferred height, so
        // the scrolled content matches the text length.
        Text txt = textbox.GetComponent<Text>();
        Transform prt = textbox.transform.parent;
        GridLayoutGroup grid =  prt.GetComponent<GridLayoutGroup>();
        grid.cellSize = new Vector2(1000f, txt.preferredHeight);

        ScrollRect scroll = scrollView.GetComponent<ScrollRect>();
        // SCROLL_VALUE_TOP = 1f, SCROLL_VALUE_BOTTOM = 0f
        scroll.verticalNormalizedPosition = 1f; // 一番上にスクロールします
    }

    void closeAll()
    {
        foreach(GameObject obj in _page)
        {
            // Null slots in _page are skipped, so the array may contain gaps.
            if(null == obj)
            {
                continue;
            }
            obj.SetActive(false);
        }
    }

    void UI(GameObject obj, bool flg)
    {
        // The object needs an Animator with an "open" bool parameter.
        Animator a = obj.GetComponent<Animator>();
        a.SetBool("open", flg);
    }

    // Use this for initialization
    void Awake()
    {
        closeAll();
        // All commas are removed first, and only then are -*-COMMA-*- markers turned into commas;
        // in the other order the restored commas would be stripped too.
        Utility.setComponentText(_textFAQ, Utility.LOAD(__localizeCommon.FILENAME_xlsx_FAQ).Replace(",", string.Empty).Replace("-*-COMMA-*-", ","));
        Utility.setComponentText(_textKIYAKU, Utility.LOAD(__localizeCommon.FILENAME_xlsx_KIYAKU).Replace(",", string.Empty).Replace("-*-COMMA-*-", ","));
        Utility.setComponentText(_textASOBIKATA, Utility.LOAD(__localizeCommon.FILENAME_xlsx_HOWTO).Replace(",", string.Empty).Replace("-*-COMMA-*-", ","));
    }
    void Start()
    {
        openPage(2);
        updateButtonState();
    }

    void Update()
    {
        // The resize runs on every frame inside the window, not just once.
        if (_chkTimer <= 1f)
        {
            _chkTimer += Time.deltaTime;
            calc(_textFAQ, _scrollViewFAQ);
            calc(_textKIYAKU, _scrollViewKIYAKU);
            calc(_textASOBIKATA, _scrollViewASOBIKATA);
            GetComponent<NameInputCore>().resetInputField();    // なぜか最下層のページだと、入力欄が生成されないまま表示されるため苦肉の策。
        }

        // 0x03 + 0x04 equals 7, the value the mail callback ORs in.
        if (_checkSwResult == (0x03 + 0x04))
        {
            _SwTimer += Time.deltaTime;
            // The result stays hidden for two seconds after the callback, with the black panel
            // showing until then.
            if (2f <= _SwTimer)
            {
                _blackPanel.SetActive(false);
                _checkSwResult = 0;
                if (_SwResult == SWorker.SocialWorkerResult.Error)
                {
                    _mailPopupText.text = localizeText.MAIL_SEND_FAILED;
                    UI(_mailPopup, true);
                }
                if (_SwResult == SWorker.SocialWorkerResult.NotAvailable)
                {
                    _mailPopupText.text = localizeText.MAIL_SEND_FAILED;
                    UI(_mailPopup, true);
                }
                // A result other than Error, NotAvailable or 0 hides the panel without opening any
                // popup.
                if ((int)_SwResult == 0)
                {
                    // "[R]" markers in the success text become line breaks.
                    _mailPopupText.text = localizeText.MAIL_SEND_SUCCESS.Replace("[R]", '\n'.ToString());
                    UI(_mailPopup, true);
                }
            }
        }
    }

    void updateButtonState()
    {
        // Any volume above zero counts as on; the "yes" sprite goes on whichever button matches
        // the current state.
        bool isOn = 0f < _Global.Instance.getBgmVolume();
        Utility.setComponentImage(_bgmOnButton, (isOn ? _bgmON_yes : _bgmON_no));
        Utility.setComponentImage(_bgmOffButton, (isOn ? _bgmOFF_no : _bgmOFF_yes));
    }

    public void bgmOn()
    {
        // One toggle sets both the BGM and the sound-effect volume.
        _Global.Instance.setBgmVolume(100f);
        _Global.Instance.setSeVolume(100f);
        updateButtonState();
    }

    public void bgmOff()
    {
        _Global.Instance.setBgmVolume(0f);
        _Global.Instance.setSeVolume(0f);
        updateButtonState();
    }

    public void openPage(int page)
    {
        closeAll();
        // page must be a valid index into _page with a non-null entry, or this throws.
        _page[page].SetActive(true);
        _chkTimer = 0.8f;
    }

    public void mailSend()
    {
        // The panel stays visible until Update hides it two seconds after the callback.
        _blackPanel.SetActive(true);
       // メール送信実行
        PotalScript.Instance.mailSend(string.Empty, (SWorker.SocialWorkerResult result) => {
            // ORing in 1+2+4 turns 0 into 7, the value Update waits for.
            _checkSwResult |= (0x01 + 0x02 + 0x04);
            _SwResult = result;
            _SwTimer = 0f;
        });
    }

    public void nameDecide()
    {
        GetComponent<NameInputCore>().decideName();
        GetComponent<NameInputCore>().closeSuccessPopup();
    }

    public void closeCanvasMailPopup()
    {
        UI(_mailPopup, false);
    }
}
