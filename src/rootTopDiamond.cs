/*
 * Manages diamonds on the top screen. Every frame it refills free diamonds to five on a new day
 * and draws the five icons, the purchased count and the remaining daily videos. It also decides
 * whether the recover button, a countdown or the lucky gift item shows. openPopupUI picks a popup
 * from progress and stock and records the choice in _consumeFlg, which comsumeDiamond reads when
 * rootTop starts the game. A rewarded video or a lucky share ends in openDiamondRecoverSuccessUI,
 * and shares reuse rootTop's black panel and message popup.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using Dict = localizeText;

public class rootTopDiamond : MonoBehaviour
{

	public static int DIAMOND_ADD_MESSAGE = 0;

	public rootTop _rootTop;
	public AppLovinWrapper _applovin;

	public GameObject _frame1;
	public GameObject _frame2;

	public GameObject _frame1Button;
	public GameObject _frame1Text;

	public Sprite _onDiamond;
	public Sprite _offDiamond;

	public Sprite _normalDiamondButton;
	public Sprite _grayDiamondButton;

	public GameObject _PopupUIType1;
	public GameObject _PopupUIType2;
	public GameObject _PopupUIType3;
	public GameObject _PopupUIType4;


	public GameObject _MovieCountUI;
	public Sprite[] _movieCount;

	public GameObject _PopupDiamondRecover;
	public GameObject _PopupDiamondRecoverSuccess;

	public GameObject _PopupLuckyDiamond;
	public GameObject _luckyDiamondActorBody;
	public GameObject _luckyDiamondActorFace;
	public GameObject _luckyDiamondMesBoxText;
	public GameObject _luckyDiamondMesBox;
	public GameObject _luckyDiamondItem;

	int _checkSwResult = 0;
	string _SwServiceType;
	SWorker.SocialWorkerResult _SwResult;
	float _SwTimer;

	/// <summary>
	/// Set by openPopupUI to 0 for a free replay, 1 for a normal diamond, 2 for a purchased
	/// diamond, or -1 when neither is available. It starts at -1, so comsumeDiamond refuses until
	/// openPopupUI has run.
	/// </summary>
	int _consumeFlg = -1;

    public GameObject _videoButton;
    public GameObject _PopupUIType3VideoButton;

	void UI(GameObject obj, bool flg)
	{
		Animator ani = obj.GetComponent<Animator>();
		ani.SetBool("open", flg);
	}

	/// <summary>
	/// Closes all seven popups; closePopupUI and closeDiamondRevocerUI only call this.
	/// </summary>
	void closeUI()
	{
		UI(_PopupUIType1, false);
		UI(_PopupUIType2, false);
		UI(_PopupUIType3, false);
		UI(_PopupUIType4, false);
		UI(_PopupDiamondRecover, false);
		UI(_PopupDiamondRecoverSuccess, false);
		UI(_PopupLuckyDiamond, false);
	}

	public void closePopupUI()
	{
		closeUI();
	}

	public void closeDiamondRevocerUI()
	{
		closeUI();
	}

	/// <summary>
	/// Both close calls end in closeUI, so every popup is closed before exactly one is opened
	/// below.
	/// </summary>
	public void openPopupUI()
	{
		closePopupUI();
		closeDiamondRevocerUI();

		CommonSoundPlayer.Instance.playSE("button", string.Empty);
		_Global global = _Global.Instance;
		string actorName = global.CURRENT_ACTOR_NAME;

		int chapter = global.GET_CAPTER(actorName);
		int stepNo = global.GET_SCRIPT_NUMBER(actorName);
		int reachChapter = global.GET_REACH_CAPTER(actorName);
		int reachStepNo = global.GET_REACH_SCRIPT_NUMBER(actorName);

		// A position at or before the furthest one reached is free. With reach at chapter 3 step
		// 5, chapter 3 step 4 is free, as is any chapter below 3, or no actor at all.
		bool isBeforeReachChapter = chapter < reachChapter;
		bool isWithinReachStep = chapter == reachChapter && stepNo <= reachStepNo;
		bool isNoActor = actorName.Length <= 0;
		bool isFreePlay = isBeforeReachChapter || isWithinReachStep || isNoActor;

		if (isFreePlay) {
			UI(_PopupUIType4, true);

			//メッセージの充て
			GameObject popupWindow = _PopupUIType4.transform.Find("UIroot").Find("Window").gameObject;
			Utility.setChildComponentText(popupWindow, "Text1", _SenarioPlayer.Instance.getSenarioInfo());
			_consumeFlg = 0;
			return;
		}

		// Normal diamonds are offered before purchased ones. With neither, popup type 3 opens and
		// the flag stays -1, so comsumeDiamond returns false.
		int normalDia = global.GET_NORMAL_DIAMOND();
		int purchaseDia = global.GET_PURCHASE_DIAMOND();

		if (0 < normalDia) {
			UI(_PopupUIType1, true);
			GameObject popupWindow = _PopupUIType1.transform.Find("UIroot").Find("Window").gameObject;
			Utility.setChildComponentText(popupWindow, "Text1", _SenarioPlayer.Instance.getSenarioInfo());
			_consumeFlg = 1;
			return;
		}
		else if (0 < purchaseDia) {
			UI(_PopupUIType2, true);
			GameObject popupWindow = _PopupUIType2.transform.Find("UIroot").Find("Window").gameObject;
			Utility.setChildComponentText(popupWindow, "Text1", _SenarioPlayer.Instance.getSenarioInfo());
			_consumeFlg = 2;
			return;
		}

		UI(_PopupUIType3, true);
		_consumeFlg = -1;
	}

	public void openDiamondRecoverUI()
	{
		closePopupUI();
		UI(_PopupDiamondRecover, true);
	}

	/// <summary>
	/// Adds exactly one free diamond per call. A rewarded video success and a successful lucky
	/// share both lead here.
	/// </summary>
	public void openDiamondRecoverSuccessUI()
	{
		closePopupUI();
		UI(_PopupDiamondRecoverSuccess, true);
		
		_Global global = _Global.Instance;
		int diamond = global.GET_NORMAL_DIAMOND();
		global.SET_NORMAL_DIAMOND(diamond+1);
	}

	/// <summary>
	/// Opens the lucky popup with its actor body, face and message objects hidden.
	/// </summary>
	public void openShaerUI()
	{
		closePopupUI();
		UI(_PopupLuckyDiamond, true);


		_luckyDiamondActorBody.SetActive(false);
		_luckyDiamondActorFace.SetActive(false);
		_luckyDiamondMesBoxText.SetActive(false);
		_luckyDiamondMesBox.SetActive(false);

	}

	public void luckyShare(string serviceType)
	{
		closePopupUI();
		string[] arr = Utility.LOAD_LINE(__localizeCommon.FILENAME_xlsx_lucky_share, 0);
		string str = Utility.LIST_ITEM(arr, 1);
		str = str.Replace("[R]", "\n");
		_rootTop._blackPanel.SetActive(true);

		PotalScript.Instance.shareWithScreenShot(serviceType, str, __localizeCommonAd.storeURL, string.Empty, (SWorker.SocialWorkerResult result)=>{
			_checkSwResult = 7;
			_SwTimer = 0;
			_SwServiceType = serviceType;
			_SwResult = result;
		});
	}

	/// <summary>
	/// Does not subtract here. It only queues one diamond, which rootMainGameStep2 deducts. A free
	/// replay queues none.
	/// </summary>
	public bool comsumeDiamond()
	{
		_Global global = _Global.Instance;
		switch (_consumeFlg) {
		case 0:
			return true;
		case 1:
			int diamond = global.GET_NORMAL_DIAMOND();
			if (1 <= diamond) {
				rootMainGameStep2.USE_NORMAL_DIAMOND = 1;
				return true;
			}
			return false;

		case 2:
			int diamond2 = global.GET_PURCHASE_DIAMOND();
			if (1 <= diamond2) {
				rootMainGameStep2.USE_PURCHASE_DIAMOND = 1;
				return true;
			}
			return false;
		}

		return false;
	}

	/// <summary>
	/// On success it records the video time and daily count, which recoverDiamondButtonUpdate uses
	/// for the cooldown and the three-per-day limit, then grants a diamond. overCallback shows the
	/// incentive error. Both hide the black panel raised before the ad opens.
	/// </summary>
	public void callPlayVideo()
	{
		UnityAction successCallback = ()=>{
			_rootTop._blackPanel.SetActive(false);
			_Global global = _Global.Instance;
			global._lastMovieTimer = Utility.currentTimeSeconds();
			global._moviePlayCountInDay ++;
			openDiamondRecoverSuccessUI();
		};

		UnityAction overCallback = ()=>{
			_rootTop._blackPanel.SetActive(false);
			_rootTop.openPopupMessage(localizeText.INSENTIVE_ERROR);
		};
		_rootTop._blackPanel.SetActive(true);

		_AdSelectManager.Instance.openReward(this.gameObject, successCallback, overCallback);

	}

	/// <summary>
	/// Compares day indices (seconds divided by DAYSEC), not elapsed time. Once today's index
	/// exceeds that of the last refill, free diamonds are set to 5 rather than added, and the daily
	/// video and lucky counters reset.
	/// </summary>
	void updateDiamod()
	{
		_Global global = _Global.Instance;
		long now = Utility.currentTimeSeconds();
		long nowDay = now / Utility.DAYSEC;
		long old = global._normalDiamodTimer;
		long oldDay = old / Utility.DAYSEC;

		if (oldDay < nowDay) {
			global.SET_NORMAL_DIAMOND(5);
			global._normalDiamodTimer = now;
			global._moviePlayCountInDay = 0;
			global._luckyCount = 0;
		}

		int normalDiamond = global.GET_NORMAL_DIAMOND();
		
		// Icon ii is lit when ii is at most the normal count; for example, 3 diamonds light icons
		// 1 to 3 and dim 4 and 5.
		for (int ii=1; ii<=5; ii++) {
			string key = "frame1Icon" + ii;
			Sprite sprite = ii <= normalDiamond ? _onDiamond : _offDiamond;
			Utility.setChildComponentImage(_frame1, key, sprite);
		}

		int purchaseDiamond = global.GET_PURCHASE_DIAMOND();
		Utility.setChildComponentText(_frame2, "frame2Text", purchaseDiamond.ToString());

		// Clamping the play count to 0 to 3 keeps movieLeft within 0 to 3 as an index into
		// _movieCount, so four sprites are needed. For example, one play shows sprite 2; the
		// counter hides when none are left.
		int cnt = _Global.Instance._moviePlayCountInDay;
		cnt = cnt <= 0 ? 0 : cnt;
		cnt = 3 <= cnt ? 3 : cnt;
		int movieLeft = 3 - cnt;
		Sprite sp = _movieCount[movieLeft];
		Utility.setComponentImage(_MovieCountUI, sp);
		_MovieCountUI.SetActive(1 <= movieLeft);

		recoverDiamondButtonUpdate();
	}

	/// <summary>
	/// Returns 1 (grey button, empty listener) at five or more free diamonds or after three videos
	/// today. It returns 3 (countdown) while CURE_SEC has not passed since the last video, and 2
	/// otherwise. The checks run in that order, so a full stock or the daily limit hides the
	/// countdown. Only state 2 wires the button to the recover popup and enables the type-3 video
	/// button.
	/// </summary>
	int recoverDiamondButtonUpdate()
	{

		_Global global = _Global.Instance;

		int diamond = global.GET_NORMAL_DIAMOND();

		int res = 0;

		long now = Utility.currentTimeSeconds();
		long sub = now - global._lastMovieTimer;
		long counter = Utility.CURE_SEC - sub;

		bool chkcountflg = counter > 0;
		bool chkVideoFlg = 3 <= global._moviePlayCountInDay;

		if (5 <= diamond) {
			res = 1;
		}
		else if (chkVideoFlg) {
			res = 1;
		}
		else if (chkcountflg) {
			res = 3;
		}
		else {
			res = 2;
		}

		if (res == 1) {
			_frame1Button.SetActive(true);
			_frame1Text.SetActive(false);
			Utility.setComponentImage(_frame1Button, _grayDiamondButton);
			Utility.setComponentButtonListener( _frame1Button , ()=>{
			});
			Utility.getChildComponent<Image>(_PopupUIType3VideoButton, "CureText1").enabled = false;
			Utility.getChildComponent<Image>(_PopupUIType3VideoButton, "CureText2").enabled = true;
			_PopupUIType3VideoButton.GetComponent<Button>().interactable = false;

		}
		if (res == 2) {
			_frame1Button.SetActive(true);
			_frame1Text.SetActive(false);
			Utility.setComponentImage(_frame1Button, _normalDiamondButton);
			Utility.setComponentButtonListener( _frame1Button , ()=>{
				openDiamondRecoverUI();
			});
			Utility.getChildComponent<Image>(_PopupUIType3VideoButton, "CureText1").enabled = false;
			Utility.getChildComponent<Image>(_PopupUIType3VideoButton, "CureText2").enabled = false;
			_PopupUIType3VideoButton.GetComponent<Button>().interactable = true;
		}
		if (res == 3) {
			_frame1Button.SetActive(false);
			_frame1Text.SetActive(true);
			// Splits the remaining seconds into hours, minutes and seconds, with hours wrapping at
			// 24; 3725 gives 1, 2, 5. Dict.text[0] supplies the format.
			long hour = (counter/(60*60)) % 24;
			long min  = (counter/60)      % 60;
			long sec  = (counter)         % 60;
			string txt = string.Format(Dict.text[0], hour, min, sec);
			Utility.setComponentText(_frame1Text, txt);
			Utility.getChildComponent<Image>(_PopupUIType3VideoButton, "CureText1").enabled = true;
			Utility.getChildComponent<Image>(_PopupUIType3VideoButton, "CureText2").enabled = false;
			_PopupUIType3VideoButton.GetComponent<Button>().interactable = false;
		}


		return res;
	}

	/// <summary>
	/// Shows the gift if the current actor's clear1 lucky step is 1 with at most 4 free diamonds.
	/// It also shows if all of these hold: LUCKY_SEC has passed since the last lucky share, at most
	/// one lucky share today, at most 2 free diamonds, and the recover button not in its available
	/// state 2.
	/// </summary>
	void luckyDiamondItemUpdate()
	{
		int recoverFlg = recoverDiamondButtonUpdate();

		_Global global = _Global.Instance;
		long now = Utility.currentTimeSeconds();
		long sub = now - global._lastLuckyTimer;
		long cnt = Utility.LUCKY_SEC - sub;

		bool cond1 = cnt < 0;
		bool cond2 = global._luckyCount <= 1;
		bool cond3 = global.GET_NORMAL_DIAMOND() <= 2;
		bool cond4 = !(recoverFlg==2);

		//일정기간 게이머의 상황에 해당하면, 기증품으로 출현 시킨다.
		bool e1 = global.GET_NORMAL_DIAMOND() <= 4;
		int res = 1;

		if (e1) {
			//clear1용
			if (global.GET_CLEAR1_LUCKY_STEP(global.CURRENT_ACTOR_NAME) == 1) {
				res = 2;
			}
		}

		//적합조건에 겹치면 다이아나 바구니 안에 표시하다
		if (cond1 && cond2 && cond3 && cond4) {
			res = 2;
		}

		if (res == 1) {
			_luckyDiamondItem.SetActive(false);
		}
		if (res == 2) {
			_luckyDiamondItem.SetActive(true);
		}
	}

	void Awake()
	{
	}

	/// <summary>
	/// The checkStart parameter opens the play popup right away, after the counts are drawn.
	/// </summary>
	void Start()
	{
		updateDiamod();

		if (PotalScript.Instance.getParam().IndexOf("checkStart") != -1) {
			openPopupUI();
		}
	}

	/// <summary>
	/// Runs every frame, so day rollover, cooldowns and gift visibility update without any other
	/// trigger.
	/// </summary>
	void Update()
	{
		updateDiamod();


		//다이아갯수에 따라서 선물상자의 표시를 제어하고 싶다.
		luckyDiamondItemUpdate();
		if (_checkSwResult == 7) {
			_SwTimer += Time.deltaTime;
			if (2f < _SwTimer) {
				_rootTop._blackPanel.SetActive(false);
				_checkSwResult = 0;

				// A successful share records the lucky timer and counts toward the daily limit. It
				// clears a pending clear1 lucky step for the scenario's actor and grants a
				// diamond. Cancel and failure go to rootTop's error popup.
				if (_SwResult == SWorker.SocialWorkerResult.Success) {
					_Global.Instance._lastLuckyTimer = Utility.currentTimeSeconds();
					_Global.Instance._luckyCount ++;
					string actorName = _SenarioPlayer.Instance.getSenarioStepInfo().actorName;
					if (_Global.Instance.GET_CLEAR1_LUCKY_STEP(actorName) == 1) {
						_Global.Instance.SET_CLEAR1_LUCKY_STEP(actorName, -1);
					}
					openDiamondRecoverSuccessUI();
				} else if (_SwResult == SWorker.SocialWorkerResult.Cancel) {
					_rootTop.openPopupErrorMessage(_SwServiceType, 1);
				} else {
					_rootTop.openPopupErrorMessage(_SwServiceType, 0);
				}
			}
		}

	}
}
