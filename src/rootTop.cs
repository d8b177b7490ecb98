/*
 * Runs the top screen. On Start it loads a face background and a randomly picked actor line from a
 * comma-separated table. It shows the prologue or continue sprite on the second button and opens
 * at most one review or how-to popup; when none opens, it counts the visit toward an interstitial.
 * Starting play waits for rootTopDiamond.comsumeDiamond before the scene change. Share callbacks
 * only store their result; Update handles it two seconds later, and every popup opens or closes
 * through an Animator bool named "open".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

public class rootTop : MonoBehaviour
{
	/// <summary>
	/// Static, so the count carries across every visit to this screen. Start increments it only
	/// when no popup opened and NO_AD is absent, and an interstitial opens on even counts: 2, 4, 6
	/// and so on.
	/// </summary>
	public static int _AdCount = 0;

	public rootTopDiamond _rootTopDiamond;

	public GameObject _button2;

	public Sprite _prologue;
	public Sprite _continue;

	public GameObject _actorBody;
	public GameObject _actorFace;
	public GameObject _mesBoxText;
	public GameObject _mesBox;

	public GameObject[] _facePanel;

	public GameObject _PopupReviewOne;
	public GameObject _PopupReviewAll;
	public GameObject _PopupHowToPlay;

	public GameObject _blackPanel;

	public GameObject _popupMessage;
	public Text _popupMessageText;

	/// <summary>
	/// The share callback sets this to 7 and Update polls for that value, so the callback itself
	/// never touches the UI. Update resets it to 0 once the two-second delay has passed.
	/// </summary>
	int _checkSwResult = 0;
	string _SwServiceType;
	SWorker.SocialWorkerResult _SwResult;
	/// <summary>
	/// Seconds accumulated in Update since the share callback, which resets it to 0.
	/// </summary>
	float _SwTimer;


	/// <summary>
	/// Requires an Animator on obj; open and closed are driven only by its "open" bool, so obj
	/// itself is not deactivated here.
	/// </summary>
	void UI(GameObject obj, bool flg)
	{
		Animator ani = obj.GetComponent<Animator>();
		ani.SetBool("open", flg);
	}

	/// <summary>
	/// All three flags are read before any is changed. Every popup is then closed, and only the
	/// first pending one opens, in priority order: all-clear review, first-clear review,
	/// how-to-play. The chosen flag becomes -1 so it won't show again, while lower-priority flags
	/// still at 1 wait for a later visit. A true return tells Start to skip the interstitial.
	/// </summary>
	public bool chkOpenReviewUI()
	{
		bool firstStepReview = _Global.Instance._clear1ReviewStep == 1;
		bool clearReview = _Global.Instance._clearAllReviewStep == 1;
		bool howToPlay = _Global.Instance._clearFirst == 1;

		closeReviewUI();
		if (clearReview) {
			_PopupReviewAll.SetActive(true);
			UI(_PopupReviewAll, true);
			_Global.Instance._clearAllReviewStep = -1;
			return true;
		}

		if (firstStepReview) {
			UI(_PopupReviewOne, true);
			_Global.Instance._clear1ReviewStep = -1;
			return true;
		}

		if (howToPlay) {
			UI(_PopupHowToPlay, true);
			_Global.Instance._clearFirst = -1;
			return true;
		}

		return false;
	}
	public void closeReviewUI()
	{
		UI(_PopupReviewOne, false);
		UI(_PopupReviewAll, false);
		UI(_PopupHowToPlay, false);
	}



	public void gotoShop()
	{
		PotalScript.Instance.changeScene("shop");
	}

	public void gotoGame()
	{
		// Approval depends on which popup openPopupUI last chose. On false nothing happens, not
		// even the button sound.
		if( !_rootTopDiamond.comsumeDiamond() ){
			return;
		}
		PotalScript.Instance.changeScene ("MainGameStep1");
		CommonSoundPlayer.Instance.playSE ("button", string.Empty);
	}


	/// <summary>
	/// Prologue shows when no actor is set or the actor is at chapter 0, script 0; for example,
	/// chapter 0 script 3 shows continue.
	/// </summary>
	void updateButton2()
	{
		string actorName = _Global.Instance.CURRENT_ACTOR_NAME;
		int currentChapter  = _Global.Instance.GET_CAPTER        (actorName);
		int currentScriptNo = _Global.Instance.GET_SCRIPT_NUMBER (actorName);

		bool isFirstCondition = actorName.Equals(string.Empty) || (currentChapter==0 && 0==currentScriptNo);
		Utility.setComponentImage(_button2, isFirstCondition ? _prologue : _continue);
	}

	/// <summary>
	/// Waits until every pending cache routine finishes, not only this texture, then applies the
	/// same back image to every face panel.
	/// </summary>
	IEnumerator loadFace()
	{
		string actorName = _Global.Instance.CURRENT_ACTOR_NAME;
		viewImageListUnit U = viewImageList.Instance.getSceneImage(actorName, localizeText.VIEWIMAGELIST_DIAMOND_CURE);

		_MyCache.Instance.registTextureFromResourceBytesAsync(U.backImage);
		while(!_MyCache.Instance.checkFinishAllRoutine()){
			yield return null;
		}


		foreach(GameObject obj in _facePanel){
			_MyCache.Instance.setImage(obj, U.backImage);
		}
		yield return null;
	}



	/// <summary>
	/// Actor and message objects are hidden first so nothing stale shows during loading. They
	/// reappear only when setTopActor reports isResult true; otherwise they stay hidden.
	/// </summary>
	void loadTopActor()
	{
		_actorBody.SetActive(false);
		_actorFace.SetActive(false);
		_mesBoxText.SetActive(false);
		_mesBox.SetActive(false);

		StartCoroutine(setTopActor(__localizeCommon.FILENAME_xlsx_top, (F)=>{

			if (!F.isResult) return;

			_actorBody.SetActive(true);
			_actorFace.SetActive(true);
			_mesBoxText.SetActive(true);
			_mesBox.SetActive(true);

			_MyCache.Instance.setImageNativeSize(_actorBody, F.image1);
			_MyCache.Instance.setImageNativeSize(_actorFace, F.image2);

			// The displayed text is KINSOKU.chk's output, computed against _mesBoxText, not the
			// raw body text.
			string t = KINSOKU.chk(F.bodyText, _mesBoxText);
			Utility.setComponentText(_mesBoxText, t);
		}));
	}


	/// <summary>
	/// Every Awake runs before any Start, so the scenario player is positioned at the actor's saved
	/// chapter and script before rootTopDiamond.Start may build popup text from getSenarioInfo.
	/// </summary>
	void Awake()
	{
		_Global global = _Global.Instance;
		string actorName = global.CURRENT_ACTOR_NAME;
		_SenarioPlayer.Instance.initSenarioNumber( actorName, global.GET_CAPTER( actorName ), global.GET_SCRIPT_NUMBER( actorName ) );


	}

	void Start()
	{
		_Global.Instance._firstPlay = false;

		StartCoroutine(loadFace());

		loadTopActor();
		updateButton2();

		bool ret = chkOpenReviewUI();

		//No Ad Rule
		bool noad = PotalScript.Instance.getParam().IndexOf("NO_AD") != -1;

		// An interstitial is considered only when no popup opened and the scene parameter lacks
		// NO_AD.
		if (ret || noad)
		{
		}
		else {
			_AdCount++;
			if (_AdCount % 2 == 0)
				_AdSelectManager.Instance.openInterstitial(this.gameObject);
		}
	}

	/// <summary>
	/// Finishes a share started by reviewShare: two seconds after the result was stored, the black
	/// panel hides. Cancel maps to error type 1, any other non-success result to type 0, and
	/// success shows nothing.
	/// </summary>
	void Update()
	{
		if (_checkSwResult == 7) {
			_SwTimer += Time.deltaTime;
			if (2f <= _SwTimer) {
				_blackPanel.SetActive(false);
				_checkSwResult = 0;

				if (_SwResult == SWorker.SocialWorkerResult.Success) {
				} else if (_SwResult == SWorker.SocialWorkerResult.Cancel) {
					openPopupErrorMessage(_SwServiceType, 1);
				} else {
					openPopupErrorMessage(_SwServiceType, 0);
				}
			}
		}
	}

	public void reviewShare(string serviceType)
	{
		closeReviewUI();

		string[] reviewTextItems = Utility.LOAD_LINE(__localizeCommon.FILENAME_xlsx_xlsx_clear_share, 0);
		string reviewText = Utility.LIST_ITEM(reviewTextItems, 1);

		_blackPanel.SetActive(true);

		PotalScript.Instance.shareWithScreenShot(serviceType, reviewText, __localizeCommonAd.storeURL, string.Empty, (SWorker.SocialWorkerResult result)=>{
			_checkSwResult = 7;
			_SwTimer = 0;
			_SwServiceType = serviceType;
			_SwResult = result;
		});
	}

	public void reviewOpenURL()
	{
		closeReviewUI();
		PotalScript.Instance.openStoreURL();
	}

	/// <summary>
	/// Keeps lines, with "[R]" markers stripped, whose second comma field equals the current actor,
	/// or equals KOTONE_NAME when no actor is set; lines with fewer than two fields are skipped.
	/// With no candidates it reports a default flowData at once. Otherwise one random row's images
	/// are queued in the cache, and the callback runs only after all cache routines finish.
	/// </summary>
	public IEnumerator setTopActor( string filename, UnityAction<flowData> resultCallback)
	{
		string script = Utility.LOAD(filename);
		string actorName = _Global.Instance.CURRENT_ACTOR_NAME;

		string[] data = script.Replace("[R]", string.Empty).Split('\n');
		List<string> cand = new List<string>();
		foreach(string line in data){
			string[] row = line.Split(',');
			if( row.Length <2 ){
				continue;
			}

			string rowActor = row[1];
			if( rowActor.Equals( actorName ) ){
				cand.Add(line);
				continue;
			}

			if( actorName.Equals(string.Empty) && rowActor.Equals( localizeText.KOTONE_NAME ) ){
				cand.Add(line);
				continue;
			}

		}

		if( cand.Count <= 0 ){
			resultCallback( new flowData() );
			yield break;
		}

		// Random.value is 0 to 1 inclusive, so this gives 0 to 99999, and the modulo picks the
		// row; for example, 51234 % 4 = 2.
		int randomPoint = (int)( UnityEngine.Random.value*99999f );
		int idx = randomPoint % cand.Count;


		string[] unit = cand[idx].Split(',');

		// The chosen row is read at indices 1 to 5, so it needs six comma fields. The -*-COMMA-*-
		// placeholder restores commas that the split would otherwise break apart.
		flowData F = new flowData();
		F.isResult   = true;
		F.actorName  = unit[1].Replace( "-*-COMMA-*-" , "," );//１はActorName
		F.bodyText   = unit[2].Replace( "-*-COMMA-*-" , "," );
		F.image1     = unit[3];
		F.image2     = unit[4];
		F.faceIcon   = unit[5];
		_MyCache.Instance.registTextureFromResourceBytesAsync(F.image1);
		_MyCache.Instance.registTextureFromResourceBytesAsync(F.image2);
		_MyCache.Instance.registTextureFromResourceBytesAsync(F.faceIcon);

		while(!_MyCache.Instance.checkFinishAllRoutine()){
			yield return new WaitForEndOfFrame();
		}

		resultCallback( F );

		yield return null;
	}

	/// <summary>
	/// Type 1 shows the cancel text. Any other value shows the share error with [N] replaced by the
	/// service type.
	/// </summary>
	public void openPopupErrorMessage(string serviceType, int type)
	{
		if (type == 1) {
			openPopupMessage(localizeText.SNS_CANCEL);
			return;
		}
		
		string str = localizeText.ERROR_SHARE;
		str = str.Replace("[N]", serviceType);

		openPopupMessage(str);
	}

	public void openPopupMessage(string str)
	{
		_popupMessageText.text = str;
		UI(_popupMessage, true);
	}

	public void closePopupMessage()
	{
		UI(_popupMessage, false);
	}


}
